/*
 * Sweeps a capsule along the movement of a coordinate-space transform each frame and raises a
 * detect event for each LevelContentObj found on the hit colliders or their parents.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using System.Collections.Generic;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class TrackContentDetector : LevelContentDetector
    {
        private List<LevelContentObj> toInvoke = new List<LevelContentObj>();

        public float radius = 1f;
        public CoordinatesAnchor.CoordsTr coordsTr;
        public LayerMask mask;

        Vector3d lastPos;

        protected override void Update()
        {
            base.Update();

            // Without a linked transform and coordinate system nothing is tested and lastPos is
            // not updated.
            if (coordsTr != null && coordsTr.Coords != null)
            {
                TestCapsulePoint();

                lastPos = coordsTr.PosInCoords;
            }
        }

        private void TestCapsulePoint()
        {
            Vector3d currPos = coordsTr.PosInCoords;


            Vector3 p0 = coordsTr.Coords.CoordsPosToScene(lastPos);
            Vector3 p1 = coordsTr.Coords.CoordsPosToScene(currPos);
            // Both ends are shifted by this detector's offset from the tracked transform, so the
            // sweep follows the detector, not the transform's origin.
            p0 += transform.position - coordsTr.Tr.position;
            p1 += transform.position - coordsTr.Tr.position;

            Vector3 dir = p1 - p0;
            // Extends the capsule one more frame's motion ahead: moving 2 units gives a 4-unit
            // capsule.
            p1 += dir;

            Collider[] n_arr = Physics.OverlapCapsule(p0, p1, radius, mask, QueryTriggerInteraction.Collide);


            foreach (Collider c in n_arr)
            {
                LevelContentObj l = c.GetComponentInParent<LevelContentObj>();
                // Nothing removes duplicates, so an object with several hit colliders is reported
                // once per collider.
                if (l != null)
                {
                    toInvoke.Add(l);
                }
            }

            for (int i = 0; i < toInvoke.Count; i++)
            {
                Invoke_OnDetect(toInvoke[i]);
            }

            // The list is a reused field, cleared so no hit carries into the next frame.
            toInvoke.Clear();
        }


    }
}
