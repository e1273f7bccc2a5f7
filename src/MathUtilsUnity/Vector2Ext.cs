/*
 * Per-axis Vector2 helpers: floor each component, or divide one vector by another component by
 * component.
 */
using UnityEngine;

namespace MathUtilsUnity
{
    public static class Vector2Ext
    {
        public static Vector2 Floor(this Vector2 v)
        {
            return new Vector2(Mathf.Floor(v.x), Mathf.Floor(v.y));
        }

        public static Vector2 Divide(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x / b.x, a.y / b.y);
        }
    }
}
