/*
 * Keeps a coordinate-anchored transform on a camera. Each frame Update checks the target camera.
 * If it is missing or inactive, it takes the first entry of Camera.allCameras and skips moving, so
 * the move starts on the next frame. Otherwise CoordsTrObj's Tr is placed at the camera's world
 * position.
 */
using MathUtilsUnity;
using UnityEngine;

namespace CoordinatesAnchor
{
    public class CoordsObserverCamFollower : MonoBehaviour
    {
        [SerializeField]
        private CoordsTr _coordsTrObj;
        [SerializeField]
        private Camera _target;

        public CoordsTr CoordsTrObj
        {
            get { return _coordsTrObj; }
            set { _coordsTrObj = value; }
        }

        public Camera Target
        {
            get { return _target; }
            set { _target = value; }
        }

        private void Update()
        {
            if(_target == null || !_target.isActiveAndEnabled)
            {
                FindTarget();
                return;
            }
            MoveToTarget();

        }

        private void FindTarget()
        {
            // Camera.allCameras lists only enabled cameras; when none exist the target stays null
            // and the search repeats every frame.
            if(Camera.allCameras != null && Camera.allCameras.Length != 0)
            {
                if(Camera.allCameras[0] != null)
                {
                    Target = Camera.allCameras[0];
                }
            }
        }

        private void MoveToTarget()
        {
            CoordsTrObj.Tr.position = Target.transform.position;
        }
    }
}
