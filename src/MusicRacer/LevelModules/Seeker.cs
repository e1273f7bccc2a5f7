/*
 * Each frame eases this object's position and rotation halfway toward the spline point for the
 * current playback time, then tilts two containers about z in proportion to the x coordinate.
 */
using MathUtilsUnity;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class Seeker : MonoBehaviour
    {
        public AudioPlayer audioPlayer;
        public OffsettedSplineBuilder pointsCreator;

        public CoordinatesAnchor.CoordsTr coordsTr;
        public float offset_sec;
        public float tDelta = 0.1f;


        public Transform s_contrainer;
        public Transform l_contrainer;

        public float s_containerRotCoeff;
        public float l_containerRotCoeff;

        void Update()
        {
            // t is playback progress along the spline: at 30 s with offset_sec 0.5 on a 120 s
            // track, t = 30.5 / 120 ≈ 0.254.
            double t = (audioPlayer.Time_sec + offset_sec) / audioPlayer.Length_sec;

            coordsTr.PosInCoords = Vector3d.Lerp(coordsTr.PosInCoords, pointsCreator.GetPoint(t), 0.5);
            var targetRot = Quaternion.LookRotation((Vector3)pointsCreator.GetBitangent(t, 1e-05), (Vector3)pointsCreator.GetNormal(t, 1e-05));


            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, 0.5f);

            s_contrainer.localEulerAngles = new Vector3(0, 0, (float)coordsTr.PosInCoords.x * s_containerRotCoeff);
            l_contrainer.localEulerAngles = new Vector3(0, 0, (float)coordsTr.PosInCoords.x * l_containerRotCoeff);
        }
    }
}
