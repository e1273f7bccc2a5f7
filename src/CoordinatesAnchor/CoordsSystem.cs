/*
 * Keeps a floating origin, where a scene position equals a double-precision coords position plus a
 * shared Offset. CheckObserverPos reads the observer's scene position. When that position leaves a
 * sphere of radius maxDistance, it shifts Offset and raises OnCoordsTranslated so that subscribers
 * can reposition themselves. This class never moves the observer transform itself.
 */
using MathUtilsUnity;
using System;
using UnityEngine;

namespace CoordinatesAnchor {
    public class CoordsSystem {
        public event Action OnCoordsTranslated;

        Transform _Observer;
        Vector3d _Offset;

        /// <summary>
        /// Scene-space radius the observer may reach before the origin shifts. The constructor
        /// replaces non-positive values with 3000.
        /// </summary>
        float maxDistance;

        public Transform Observer {
            get { return _Observer; }
            set { _Observer = value; }
        }

        public Vector3d Offset {
            get {
                return _Offset;
            }
        }


        public bool UseX { get; set; }

        public bool UseY { get; set; }

        public bool UseZ { get; set; }

        public CoordsSystem(float maxDistance, bool useX = true, bool useY = true, bool useZ = true) {
            this.maxDistance = maxDistance;
            if (maxDistance <= 0) {
                this.maxDistance = 3000.0f;
                Debug.LogError("Trying to create Coords with zero distance threshold");
            }

            _Offset = new Vector3d();

            UseX = useX;
            UseY = useY;
            UseZ = useZ;
        }

        public Vector3 CoordsPosToScene(Vector3d posInCoords) {
            return (Vector3)(posInCoords + _Offset);
        }

        public void CheckObserverPos() {
            if (_Observer != null) {
                CheckObserverPos(_Observer.position);
            }
        }

        /// <summary>
        /// Axes whose Use flag is off are zeroed first, so they neither count toward the distance
        /// nor get shifted. Example: with maxDistance 3000, observer at (3500.7, 10.2, 0) and
        /// Offset zero, Offset becomes (-3500, -10, 0). A coords point at (3500.7, 10.2, 0) then
        /// maps to scene (0.7, 0.2, 0).
        /// </summary>
        void CheckObserverPos(Vector3 trPos) {
            if (!UseX) {
                trPos.x = 0.0f;
            }

            if (!UseY) {
                trPos.y = 0.0f;
            }

            if (!UseZ) {
                trPos.z = 0.0f;
            }

            if (trPos.magnitude > maxDistance) {
                Vector3d move = Vector3d.Floor((Vector3d)trPos);
                _Offset -= move;
                OnCoordsTranslated?.Invoke();
            }
        }
    }
}
