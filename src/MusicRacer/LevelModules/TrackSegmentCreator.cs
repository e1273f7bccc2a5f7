/*
 * Cuts the track points into segments of maxPointsPerSegment intervals, queues one build per
 * segment on an action timeline and builds them as playback time advances. Each build instantiates
 * a quality-specific prefab at the segment's first point, gives it a mesh from the mesh creator
 * and sets a destroy timer.
 */
using MathUtilsUnity;
using MusicRacer.Managers;
using SoundUtils;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MusicRacer.LevelModules
{
    /// <summary>
    /// Описывает идею, каким должен быть сегмент и как его генерировать.
    /// </summary>
    public class TrackSegmentCreator : MonoBehaviour
    {
        public Action<TrackSegment, Vector3d, Vector3d> OnSegmentCreated;

        public SpectrumFlow spectrumFlow;
        public TrackSegment prefab_high;
        public TrackSegment prefab_medium;
        public TrackSegment prefab_low;
        public TrackSegment prefab_minimal;
        public int maxPointsPerSegment;

        public float delta_sec = 15f;
        public CoordinatesAnchor.CoordsSystem Coords { get; set; }

        public ActionTimelines.ActionTimeline ActionTimelineObj { get; private set; }

        public void PreGenerateSegments(Vector3d[] points, Vector3d[] normals, Vector3d[] tangents, ITrackMeshCreator meshCreator, float trackLenInSec)
        {
            for (int i = 0; i < points.Length; i += maxPointsPerSegment)
            {
                // Copied for the closure, because the for loop's i is one variable shared by every
                // queued lambda.
                var i_local = i;
                // Neighbouring segments share their boundary point so the meshes meet: with 120
                // points and 50 per segment, the ranges are 0..50, 50..100 and 100..119.
                int endIndex = Mathf.Clamp(i + maxPointsPerSegment, 0, points.Length - 1);
                float t_sec = i / (float)points.Length * trackLenInSec;
                // With a 120 s track, 1200 points and 100 per segment, the segment at i = 100 has
                // t_sec 10 and destrTime 20 + 30 = 50, so it lives 40 s after it is built.
                float destrTime = (i + maxPointsPerSegment) / (float)points.Length * trackLenInSec + delta_sec * 2f;

                ActionTimelineObj.Add(() =>
                {
                    var segment = CreateSegment(points, normals, tangents, meshCreator, i_local, endIndex);
                    Destroy(segment.gameObject, destrTime - t_sec);
                    // The mesh is destroyed separately because a runtime mesh isn't freed with its
                    // GameObject.
                    Destroy(segment.mf.sharedMesh, destrTime - t_sec);
                }, t_sec - delta_sec);
            }
        }

        public bool TryCreateNext(float t_sec)
        {
            // Random.Range with ints excludes 4, so on average one call in four goes on to the
            // timeline.
            if (UnityEngine.Random.Range(0, 4) != 0) return false;
            return ActionTimelineObj.TryInvokeNext(t_sec);
        }

        private void Awake()
        {
            ActionTimelineObj = new ActionTimelines.ActionTimeline();
        }

        private TrackSegment CreateSegment(Vector3d[] points, Vector3d[] normals, Vector3d[] tangents, ITrackMeshCreator meshCreator, int startIndex,
            int endIndex)
        {
            TrackSegment prefab = prefab_high;
            var qualityMode = QualityManager.CurrQuality;
            // Any quality name not listed here keeps the high prefab.
            if (qualityMode == "QualityMedium")
                prefab = prefab_medium;
            else if (qualityMode == "QualityLow")
                prefab = prefab_low;
            else if (qualityMode == "QualityMinimal")
                prefab = prefab_minimal;

            var segment = Instantiate(prefab);
            segment.CoordsGoComponent.Coords = Coords;
            segment.CoordsGoComponent.PosInCoords = points[startIndex];
            var mesh = meshCreator.CreateMesh(points, normals, tangents, startIndex, endIndex);
            segment.mf.mesh = mesh;
            segment.SpectrumFlowComponent = spectrumFlow;

            foreach (var spectrumObserver in segment.GetComponentsInChildren<ISpectrumObserver>())
                spectrumObserver.SpectrumFlowMonoBeh = spectrumFlow;

            OnSegmentCreated?.Invoke(segment, points[startIndex], points[endIndex]);
            return segment;
        }
    }
}
