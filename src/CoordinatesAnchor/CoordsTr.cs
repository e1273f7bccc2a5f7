/*
 * Stores an object's position in a CoordsSystem as doubles and writes the matching scene position
 * to its Transform. It subscribes to the system's translation event. When the origin shifts, it
 * reapplies the stored position so the object keeps its coords place under the new Offset.
 * Rotation passes straight through to the Transform.
 */
using System;
using MathUtilsUnity;
using UnityEngine;

namespace CoordinatesAnchor {
    public class CoordsTr : MonoBehaviour, ICoordsObj {
        
        protected CoordsSystem _coords;

        protected Vector3d _posInCoords;

        Transform _tr;

        #region Properties

        public virtual CoordsSystem Coords {
            get {

                return _coords;
            }
            // Moves the event subscription from the old system to the new one, so the object never
            // listens to two systems at once. Assigning null only unsubscribes.
            set {
                if (_coords != null) {
                    _coords.OnCoordsTranslated -= OnCoordsTranslated;
                }
                _coords = value;
                if (_coords != null) {
                    _coords.OnCoordsTranslated += OnCoordsTranslated;
                }
            }
        }

        public virtual Vector3d PosInCoords {
            get {
                return _posInCoords;
            }
            // Until Awake caches the transform, only the stored value changes. Once Tr exists,
            // Coords must be set, or reading its Offset fails.
            set {
                _posInCoords = value;
                if (Tr != null) {
                    Tr.position = (Vector3)(_posInCoords + Coords.Offset);
                }
            }
        }

        public virtual Quaternion RotationInCoords {
            get {
                if (Tr != null) {
                    return Tr.rotation;
                }
                return Quaternion.identity;
            }
            set {

                if (Tr != null) {
                    Tr.rotation = value;
                }
            }
        }

        #endregion

        public Transform Tr {
            get {
                try {
                    if (_tr != null) {
                        return _tr;
                    }

                    return null;
                }
                catch (Exception e) {
                    Debug.LogError(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Assigning the stored value back to the property recomputes the scene position from the
        /// new Offset.
        /// </summary>
        protected virtual void OnCoordsTranslated() {
            PosInCoords = _posInCoords;
        }

        #region Unity methods

        protected virtual void Awake() {
            _tr = transform;
        }
        
        /// <summary>
        /// Unsubscribes so the system no longer calls back into the destroyed object.
        /// </summary>
        protected virtual void OnDestroy() {
            Coords = null;
        }

        #endregion
    }
}
