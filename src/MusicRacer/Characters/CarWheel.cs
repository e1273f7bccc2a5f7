using UnityEngine;
using MathUtilsUnity;
using MusicRacer.Managers;

namespace MusicRacer.Characters
{
    public class CarWheel : MonoBehaviour
    {
        public SplineCar Car { get; set; }
        public float Radius { get; set; }

        [SerializeField]
        private Vector3 rotationAxis;

        //prev
        Vector3d lastPos;

        private void Update()
        {
            if(Car != null)
            {
                // The first frame measures from the origin, so the wheel may jump once at the
                // start.
                Vector3d delta_distance = Car.CoordsGoComponent.PosInCoords - lastPos;
                // Dividing by at least 0.02 s limits the speed that a very short frame can
                // produce.
                Vector3d derivative = delta_distance / Mathf.Max(0.02f, Time.deltaTime);

                // Speed times the frame's time is this frame's distance; over the radius it is the
                // turn in radians, given to AngleAxis in degrees.
                float delta_angle = (float)derivative.Magnitude * Time.deltaTime / Radius * Mathf.Rad2Deg;

                transform.localRotation *= Quaternion.AngleAxis(delta_angle, rotationAxis);
                lastPos = Car.CoordsGoComponent.PosInCoords;
            }
        }
    }
}
