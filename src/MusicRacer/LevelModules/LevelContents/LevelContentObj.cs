/*
 * Base for placeable level content: holds a radius and a coordinate-space transform, and
 * unregisters itself from its ContentManager when destroyed.
 */
using CoordinatesAnchor;
using MathUtilsUnity;
using MusicRacer.Characters;
using UnityEngine;

namespace MusicRacer.LevelModules.LevelContents
{
    public class LevelContentObj : MonoBehaviour
    {
        public float radius;

        [SerializeField]
        protected CoordsTr coordsGoComponent;

        public virtual LevelContentManager ContentManager { get; set; }
        public virtual CoordsTr CoordsGoComponent { get { return coordsGoComponent; } }

        protected virtual void OnDestroy()
        {
            // Skipped when no manager was ever assigned.
            if (ContentManager != null) ContentManager.TryRemoveObj(this);
        }

    }
}
