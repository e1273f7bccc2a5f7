/*
 * Exercises the level-building pieces one at a time. It covers beat detection on a click track,
 * spectrum tracking with a colour reaction, spline generation, crystal placement per game mode,
 * the track mesh, the sector grid and the floating origin of CoordsSystem. Most tests first reset
 * the engine host with a fresh data folder. Components whose setup reads wired fields are added to
 * an inactive object, wired, and only then activated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoordinatesAnchor;
using Grids;
using MathUtilsUnity;
using MusicRacer.LevelModules;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Logic;
using SoundUtils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelBuildingTests
    {
        /// <summary>
        /// Subclass that exposes CreateCurves and the beatmap field it fills.
        /// </summary>
        class CurvesProbe : LegacyLevelLogic
        {
            public float[] Beats() { CreateCurves(); return beatmap; }
        }

        /// <summary>
        /// Builds a spline with a fixed linear outro of length 20, so the only thing that varies
        /// between calls is the amplitudes.
        /// </summary>
        static OffsettedSplineBuilder Spline(float[] amplitudes)
        {
            var spline = new GameObject("spline").AddComponent<OffsettedSplineBuilder>();
            spline.outroCurve = AnimationCurve.Linear(0, 0, 1, 1);
            spline.outroLen = 20;
            spline.GeneratePoints(amplitudes);
            return spline;
        }

        /// <summary>
        /// count values in [0.2, 1.2) from a seeded Random; the same seed always gives the same
        /// array.
        /// </summary>
        static float[] Amplitudes(int count, int seed)
        {
            var rnd = new System.Random(seed);
            return Enumerable.Range(0, count).Select(i => 0.2f + (float)rnd.NextDouble()).ToArray();
        }

        [Fact]
        public void TrackAnalysisFindsTheBeatsOfAClickTrack()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            var path = TestGame.ClickTrack(Path.Combine(TestGame.NewFolder("music"), "clicks.wav"), 6, 0.5);
            var player = new GameObject("player").AddComponent<AudioPlayer>();
            player.SetSound(FmodManager.CreateSound(path));
            var probe = new GameObject("logic").AddComponent<CurvesProbe>();
            probe.AudioPlayerObj = player;

            float[] beats = probe.Beats();
            var found = Enumerable.Range(0, beats.Length).Where(i => beats[i] > 0).ToList();
            // Click k falls at k × 0.5 s; at 44100 Hz with 1024-sample windows that is window k ×
            // 21.53…, e.g. 21.5 for the first click.
            var clicks = Enumerable.Range(1, 11).Select(k => k * 0.5 * 44100 / 1024).ToList();
            // Every detected window, shifted by one, must lie within 2 windows of some click, and
            // at most one of the 11 clicks may be missed.
            Assert.All(found, w => Assert.Contains(clicks, c => System.Math.Abs(w + 1 - c) <= 2));
            Assert.True(found.Count >= clicks.Count - 1, $"found {found.Count} beats for {clicks.Count} clicks");
            // The analysis must leave the player at position 0.
            Assert.Equal(0u, player.Time_pcm);
        }

        [Fact]
        public void SpectrumFlowFollowsThePlayingChannel()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            // Silence for the first second, then a 1 kHz tone.
            var path = TestGame.WriteWav(Path.Combine(TestGame.NewFolder("music"), "tone.wav"), 3, t => t < 1 ? 0 : 0.5 * System.Math.Sin(2 * System.Math.PI * 1000 * t));
            var go = new GameObject("player");
            var player = go.AddComponent<AudioPlayer>();
            player.SetSound(FmodManager.CreateSound(path));
            // The object is inactive while SpectrumFlow is added, so its player is wired before
            // the component wakes.
            go.SetActive(false);
            var flow = go.AddComponent<SpectrumFlow>();
            flow.player = player;
            go.SetActive(true);
            flow.Init();
            player.UnPause();

            // At 0.5 s the track is still in its silent first second, so the sum is exactly zero;
            // by 1.5 s the tone is playing.
            UnityEngine.EngineHost.RunSeconds(0.5f);
            Assert.Equal(0f, flow.spectrum_sum);
            UnityEngine.EngineHost.RunSeconds(1f);
            Assert.True(flow.spectrum_sum > 0);
            int peak = System.Array.IndexOf(flow.spectrum_norm, flow.spectrum_norm.Max());
            // A 1 kHz tone lands in bin 1000 × 1024 / 44100 = 23 by integer division (about 43 Hz
            // per bin), so the peak may be bin 22, 23 or 24.
            Assert.InRange(peak, 1000 * 1024 / 44100 - 1, 1000 * 1024 / 44100 + 1);

            // A colour reaction on the shared material tints every renderer that shares it.
            var other = new GameObject("other").AddComponent<MeshRenderer>();
            var reacting = new GameObject("reacting");
            reacting.SetActive(false);
            reacting.AddComponent<MeshRenderer>().sharedMaterial = other.sharedMaterial;
            var reaction = reacting.AddComponent<MusicRacer.Effects.SpectrumColorReaction>();
            reaction.colorName = "_MainCol";
            reaction.gradient = new Gradient();
            reaction.multiplier = 0.5f;
            reaction.useSharedMaterial = true;
            reaction.SpectrumFlowMonoBeh = flow;
            reacting.SetActive(true);
            UnityEngine.EngineHost.RunSeconds(0.1f);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), other.sharedMaterial.GetColor("_MainCol"));
            player.Pause();
            // While paused, Time_sec must not advance over half a second of frames.
            float paused = player.Time_sec;
            UnityEngine.EngineHost.RunSeconds(0.5f);
            Assert.Equal(paused, player.Time_sec);
        }

        [Fact]
        public void SplineIsDeterministicWithUnitFramesAlongZ()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            var amplitudes = Amplitudes(300, 1);
            var a = Spline(amplitudes);
            // The clone gives the second spline its own copy, so equal results can't come from a
            // shared array.
            var b = Spline((float[])amplitudes.Clone());
            Assert.Equal(a.GetSeed(), b.GetSeed());
            Assert.Equal(a.Points.Select(p => (Vector3)p), b.Points.Select(p => (Vector3)p));
            // Amplitudes from another seed must change the spline's seed.
            Assert.NotEqual(a.GetSeed(), Spline(Amplitudes(300, 2)).GetSeed());

            // The interior points move forward or stay level in z, their tangent and normal are
            // unit length, and the tangent is perpendicular to the bitangent.
            for (int i = 1; i < a.Points.Length - 1; i++)
            {
                Assert.True(a.Points[i].z >= a.Points[i - 1].z);
                Assert.Equal(1.0, a.Tangents[i].Magnitude, 6);
                Assert.Equal(1.0, a.Normals[i].Magnitude, 6);
                Assert.Equal(0.0, Vector3.Dot(a.Tangents[i], a.Bitangents[i]), 4);
            }
            Assert.Equal(1.0, a.GetTangent(0.5).Magnitude, 6);
        }

        [Fact]
        public void ContentCreatorPlacesCrystalsByTheBeatMapAndTheModeRules()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            var spline = Spline(Amplitudes(400, 3));
            var beats = new float[400];
            foreach (int i in new[] { 10, 50, 52, 100, 200, 201, 300, 395 }) beats[i] = 1f;
            // 20 s track: beat 52 is 0.1 s after beat 50, 201 follows 200, 10 and 395 lie in the dead zones.
            int Count(string mode, out int pillars)
            {
                var logic = new GameObject("logic").AddComponent<LegacyLevelLogic>();
                logic.GameMode = "LevelMode_" + mode;
                var holder = new GameObject("creator");
                holder.SetActive(false);
                var creator = holder.AddComponent<LegacyContentCreator>();
                // Wiring.Set assigns the named fields that the test can't reach directly.
                Host.Wiring.Set(creator, "pointsCreator", spline);
                Host.Wiring.Set(creator, "_levelLogic", logic);
                Host.Wiring.Set(creator, "lines", new[] { -14f, 0f, 14f });
                // One prefab carrying Pillar and CoordsTr stands for every kind of content, so
                // every spawned piece counts as a Pillar.
                var prefab = UnityEngine.EngineHost.MakePrefab("content", go => Host.Wiring.Set(go.AddComponent<Pillar>(), "coordsGoComponent", go.AddComponent<CoordsTr>()));
                foreach (var f in new[] { "crystal_prefab", "pillar_prefab", "endWall_prefab" }) Host.Wiring.Set(creator, f, prefab.GetComponent<Pillar>());
                creator.ring_prefab = prefab.GetComponent<Pillar>();
                creator.ContentManager = logic.gameObject.AddComponent<LevelContentManager>();
                creator.Coords = new CoordsSystem(2000f);
                creator.BeatMap = beats;
                creator.TrackLengthInSec = 20f;
                holder.SetActive(true);
                creator.PreGenerateContent();
                int before = Object.FindObjectsOfType<Pillar>().Length;
                // Generation advances in steps of 100 until TryCreateNext reports nothing more to
                // create.
                while (creator.TryCreateNext(100f)) { }
                pillars = Object.FindObjectsOfType<Pillar>().Length - before;
                return creator.MaxCrystalsCount;
            }

            // Of the 8 beats, 10 and 395 lie in the dead zones. Of the 6 left, 52 (0.1 s after 50)
            // and 201 (right after 200) get no crystal, which leaves 4.
            Assert.Equal(4, Count("Standard", out _));
            Assert.Equal(0, Count("Cinematic", out int cinematicObjects));
            Assert.Equal(4, Count("Free", out int freeObjects));
            // In Free the content is the crystals, the rings of the loud beats and the end wall: no pillars.
            Assert.Equal(4 + 6 + 1, freeObjects);
            // Cinematic places no crystals, only the 6 rings and the end wall.
            Assert.Equal(6 + 1, cinematicObjects);
        }

        [Fact]
        public void TrackMeshIsARibbonOfTheContourAlongThePoints()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            var creator = new GameObject("mesh").AddComponent<TrackMeshCreator>();
            creator.contour = new[] { new Vector2(-5, 0), new Vector2(0, 1), new Vector2(5, 0) };
            creator.uv_x = new[] { 0f, 0.5f, 1f };
            var points = Enumerable.Range(0, 10).Select(i => new Vector3d(0, 0, i * 2)).ToArray();
            var normals = points.Select(_ => Vector3d.up).ToArray();
            var tangents = points.Select(_ => Vector3d.right).ToArray();

            // Expected counts: 15 vertices (the 3 contour points in each of 5 rings) and 60
            // triangle indices.
            var mesh = creator.CreateMesh(points, normals, tangents, 2, 6);
            Assert.Equal(3 * 5, mesh.vertexCount);
            Assert.Equal(2 * 6 * 5, mesh.triangles.Length);
            Assert.Equal(new Vector3(-5, 0, 0), mesh.vertices[0]);
            // The last vertex is the right contour end at z 8, so the rings run from z 0 to z 8.
            Assert.Equal(new Vector3(5, 0, 8), mesh.vertices[14]);
            // The bounds are x −5..5, y 0..1 and z 0..8, which puts the centre at (0, 0.5, 4).
            Assert.Equal(new Vector3(0, 0.5f, 4), mesh.bounds.center);

            // A scene's empty gizmo list keeps the serialized contour.
            var holder = new GameObject("mesh");
            holder.SetActive(false);
            var serialized = holder.AddComponent<TrackMeshCreator>();
            serialized.contour = creator.contour;
            serialized.uv_x = creator.uv_x;
            serialized.contourGizmo = new Transform[0];
            holder.SetActive(true);
            Assert.Equal(3 * 5, serialized.CreateMesh(points, normals, tangents, 2, 6).vertexCount);
        }

        /// <summary>
        /// Records live sectors in a static list: Init adds one and DestroySector removes it. The
        /// list is cleared at the start of each test that uses it.
        /// </summary>
        class Sector : ISector2d
        {
            public static readonly List<Sector> alive = new List<Sector>();
            public Vector2 Key { get; set; }
            public float LastAliveTime { get; set; }
            public LinkedListNode<ISector2d> Node { get; set; }
            public bool CanBeDestroyed { get; set; }
            public void Init() { alive.Add(this); }
            public void DestroySector() { alive.Remove(this); }
        }

        [Fact]
        public void GridCreatesSectorsAroundTheObserverAndRetiresOldOnes()
        {
            Sector.alive.Clear();
            // A 3 × 2 block of 10 × 10 sectors that expire 1 s after they were last in range.
            var grid = new Grid2d(() => new Sector(), 3, 2, new Vector2(10, 10)) { SectorLifetime = 1f };
            Assert.Empty(Sector.alive);

            grid.UpdateSectors(new Vector2(5, 5), 0f);
            // Around (5, 5) the block spans keys x 0..20 and y 0..10, so (20, 10) is among the 6.
            Assert.Equal(6, Sector.alive.Count);
            Assert.Contains(Sector.alive, s => s.Key == new Vector2(20, 10));

            grid.UpdateSectors(new Vector2(15, 5), 0.5f);
            // Moving one sector along x adds 2 sectors and keeps the old ones, which are not yet
            // expired.
            Assert.Equal(8, Sector.alive.Count);
            Sector.alive[0].CanBeDestroyed = false;
            foreach (var s in Sector.alive.Skip(1)) s.CanBeDestroyed = true;

            // At t = 2 the x = 0 sectors are past their 1 s lifetime. Only the one with
            // CanBeDestroyed true goes, so 8 becomes 7.
            grid.UpdateSectors(new Vector2(15, 5), 2f);
            // The column at x = 0 expired; its sector that is still building stays.
            Assert.Equal(7, Sector.alive.Count);
            Assert.Equal(new Vector2(0, 0), Sector.alive[0].Key);

            grid.DestroySectors();
            Assert.Empty(Sector.alive);
        }

        [Fact]
        public void FloatingOriginShiftsWhenTheObserverGoesFar()
        {
            UnityEngine.EngineHost.Reset(TestGame.NewFolder("data"));
            var coords = new CoordsSystem(100f, true, false, true);
            var observer = new GameObject("observer").transform;
            coords.Observer = observer;
            var obj = new GameObject("obj").AddComponent<CoordsTr>();
            obj.Coords = coords;
            obj.PosInCoords = new Vector3d(30.5, 7, 250.25);

            observer.position = new Vector3(10, 500, 90);
            coords.CheckObserverPos();
            // The observer is 500 up, yet the offset stays zero.
            Assert.Equal(0.0, coords.Offset.Magnitude);

            observer.position = new Vector3(20.5f, 500, 240.75f);
            coords.CheckObserverPos();
            // Moving to x 20.5, z 240.75 shifts the origin by the whole units (−20, 0, −240), and
            // y is not shifted.
            Assert.Equal(new Vector3d(-20, 0, -240).ToString(), coords.Offset.ToString());
            // The object at (30.5, 7, 250.25) plus that offset lands at (10.5, 7, 10.25), both on
            // its transform and through CoordsPosToScene.
            Assert.Equal(new Vector3(10.5f, 7, 10.25f), obj.transform.position);
            Assert.Equal(new Vector3(10.5f, 7, 10.25f), coords.CoordsPosToScene(obj.PosInCoords));
        }
    }
}
