/*
 * Plans one level in two passes. The beat map pass places crystals on adjacent lanes with
 * occasional pillars. A second pass over the track points lays tunnel segments by accumulated path
 * length. Tunnel prefabs are picked with UnityEngine.Random, and each segment is queued shortly
 * before its point and removed shortly after. The base class's end wall comes last.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class RebornContentCreator : LevelContentGeneratorBase
    {
        /// <summary>
        /// Indexed together with TunnelLengths: TunnelLengths[i] is the path length that prefab i
        /// is taken to cover.
        /// </summary>
        public LevelContentObj[] tunnel_prefabs;

        public double[] TunnelLengths;

        /// <summary>
        /// Path length left empty between two tunnel segments when the next prefab differs from the
        /// previous one.
        /// </summary>
        public float Spacer = 50f;
        
        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            var random = new System.Random(PointsCreator.GetSeed()); // константный для данного уровня рандом

            int currLineIndex = 0;

            float lastT = 0f;
            for (int ie = 0; ie < BeatMap.Length; ie++)
            {
                var t = ie / (float)(BeatMap.Length - 1);
                var t_sec = t * TrackLengthInSec;
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone)
                    continue;

                float minDistToGenerateSec = 0.2f;
                if (BeatMap[ie] > 0)
                {
                    var newLineIndex = currLineIndex;
                    // Both limits are 0.2 s, so every beat that passes gets a freshly drawn lane
                    // next to the current one.
                    if (t_sec - lastT > minDistToGenerateSec)
                    {
                        if (t_sec - lastT > 0.2f)
                        {
                            for (int i = 0; i < 10; i++)
                                newLineIndex = random.Next(0, lines.Length);
                            while (System.Math.Abs(newLineIndex - currLineIndex) > 1)
                                for (int i = 0; i < 10; i++)
                                    newLineIndex = random.Next(0, lines.Length);
                        }

                        CreateCrystal(t, t_sec, lines[newLineIndex]);

                        if (PointsCreator.GetNormal(t) is var normal && normal.z < 0.3f &&
                            random.Next(0, 5) == 0)
                        {
                            int pillarLineIndex = random.Next(0, lines.Length);
                            while (pillarLineIndex == newLineIndex)
                                pillarLineIndex = random.Next(0, lines.Length);
                            
                            CreatePillar(t, t_sec, lines[pillarLineIndex]);
                        }
                    }

                    currLineIndex = newLineIndex;
                    // lastT moves on every positive beat, so tightly packed beats keep pushing the
                    // 0.2 s window forward.
                    lastT = t_sec;
                }
            }
            
            CreateTunnel();
            
            CreateEndWall();
        }

        /// <summary>
        /// Walks consecutive track points summing segment lengths, and places a tunnel each time
        /// the length since the last placement covers the previous prefab's length.
        /// </summary>
        void CreateTunnel()
        {
            var points = PointsCreator.Points;
            var pointsCount = points.Length;
            // The loop adds each segment's length, the first one included.
            double currLen = 0;

            // prevFillLen is the path length at the last placement; both indices start at 0, so
            // the first tunnel is prefab 0, placed once the path reaches TunnelLengths[0].
            var prevFillLen = 0d;
            int prevPrefabIndex = 0;
            int currPrefabIndex = 0;
            
            for (int pointIndex = 1; pointIndex < pointsCount; pointIndex++)
            {
                var t = pointIndex / (float) (pointsCount - 1);
                var t_sec = t * TrackLengthInSec;
                var prevPoint = points[pointIndex - 1];
                var currPoint = points[pointIndex];
                currLen += (currPoint - prevPoint).Magnitude;

                // строим тоннель на текущем интервале (пока построенная длина меньше интервала) длиной с префаб
                if (currLen >= prevFillLen + TunnelLengths[prevPrefabIndex])
                {
                    // The same prefab again is placed back to back, while a different one waits
                    // for Spacer more length; with TunnelLengths[prev] 40, prevFillLen 100 and
                    // Spacer 50, a repeat goes at 140 and a change at 190.
                    if (currPrefabIndex == prevPrefabIndex || currLen >= prevFillLen + TunnelLengths[prevPrefabIndex] + Spacer)
                    {
                        // Copies for the closure: a C# for-loop variable is shared across
                        // iterations, and currPrefabIndex changes right after scheduling.
                        var pointIndex_local = pointIndex;
                        var currPrefabIndex_local = currPrefabIndex;
                        ActionTimelineObj.Add(() =>
                        {
                            var tunnel = Instantiate(tunnel_prefabs[currPrefabIndex_local]);
                            ContentManager.AddObj(tunnel);
                            
                            tunnel.CoordsGoComponent.Coords = Coords;
                            tunnel.CoordsGoComponent.PosInCoords =
                                points[pointIndex_local];

                            // Orientation goes to the transform's world rotation, forward along
                            // the point's bitangent and up along its normal.
                            tunnel.CoordsGoComponent.Tr.rotation =
                                Quaternion.LookRotation((Vector3) PointsCreator.Bitangents[pointIndex_local],
                                    (Vector3) PointsCreator.Normals[pointIndex_local]);
                            foreach (var observer in tunnel.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                                observer.SpectrumFlowMonoBeh = _spectrumFlow;
                            
                            ActionTimelineObj.Add(() =>
                            {
                                // Unity's null check is also true for a destroyed object, so the
                                // delayed removal skips tunnels that are already gone.
                                if (tunnel != null)
                                {
                                    Destroy(tunnel.gameObject);
                                }
                            }, t_sec + 3f);
                        }, t_sec - 5);

                        prevFillLen = currLen;
                        prevPrefabIndex = currPrefabIndex;
                        // The next prefab is drawn after each placement and may equal the current
                        // one, which then follows without a gap.
                        currPrefabIndex = UnityEngine.Random.Range(0, tunnel_prefabs.Length);
                    }
                }
            }
        }
    }
}
