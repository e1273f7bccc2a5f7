/*
 * Each frame, rebuilds the stored coordinate position from the world position minus Coords.Offset.
 */
using MathUtilsUnity;
using UnityEngine;

namespace CoordinatesAnchor
{
    public class CoordsTrInv : CoordsTr
    {
        protected virtual void Update()
        {
            _posInCoords = (Vector3d)(Tr.position) - Coords.Offset;
        }
    }
}
