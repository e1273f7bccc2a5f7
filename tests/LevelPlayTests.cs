/*
 * Drives whole levels through the test host. Each test boots the game through TestGame, starts a
 * level from the menu logic, advances simulated time with EngineHost, then checks scene objects,
 * judge scores, captured host output and saved player data. Output and the log sink are captured
 * by replacing EngineHost delegates, so a capture must be installed before the step whose output
 * is checked. Content objects are copied from the content generator's prefab fields, so tests can
 * feed the judge crystals and pillars without steering the car.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using MusicRacer.Characters;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Logic;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LevelPlayTests
    {
        /// <summary>
        /// Points EngineHost.Output at a new list's Add, so host output written after this call
        /// lands in the returned list until another capture replaces it; earlier output is not in
        /// it.
        /// </summary>
        static List<string> CaptureOutput()
        {
            var lines = new List<string>();
            EngineHost.Output = lines.Add;
            return lines;
        }

        internal static T Content<T>(MusicalLevelLogic logic, string prefabField) where T : LevelContentObj
        {
            // Finds the generator's field named prefabField through Wiring.Fields and instantiates
            // a copy of its prefab. First throws if no field has that name, and the cast throws if
            // the prefab is not a T.
            var obj = (T)Object.Instantiate((LevelContentObj)Wiring.Fields(logic.ContentGenerator.GetType()).First(f => f.Name == prefabField).GetValue(logic.ContentGenerator));
            // The copy gets the running level's Coords before any test hands it to the judge.
            obj.CoordsGoComponent.Coords = logic.Coords;
            return obj;
        }

        /// <summary>
        /// One theory case per name in LevelScenes.Levels, plus a final "ModernRetro" case that the
        /// test maps onto the Retro_2 scene with another content creator.
        /// </summary>
        public static IEnumerable<object[]> Levels => LevelScenes.Levels.Select(l => new object[] { l }).Append(new object[] { "ModernRetro" });

        /// <summary>Each level logic, with its content creator (ModernRetro's in the Retro_2 scene), builds and plays to its end.</summary>
        [Theory, MemberData(nameof(Levels))]
        public void EveryLevelBuildsAndPlaysToItsEnd(string level)
        {
            // The 6 s click track keeps the run short enough that the 9 s of play below can reach
            // the end screen.
            TestGame.BootWithTrack(6);
            var failures = new List<string>();
            // Only exception and error entries are kept; the last assertion needs this list empty,
            // so any error during building or play fails the case.
            EngineHost.LogSink = (kind, message) => { if (kind == "exception" || kind == "error") failures.Add(message.ToString()); };
            if (level == "ModernRetro")
            {
                level = "Retro_2";
                // The scene builder is registered again with ModernRetroContentCreator before
                // StartLevel loads Retro_2, so the same scene gets the other content creator.
                EngineHost.RegisterScene(level, scene => LevelScenes.BuildLevel(level, LevelScenes.UIPrefab, scene, typeof(MusicRacer.LevelModules.ModernRetroContentCreator)));
            }
            var logic = TestGame.StartLevel(level, "Standard");
            // The crystal count is checked before play, so it reflects only what was generated
            // from the track.
            Assert.True(logic.ContentGenerator.MaxCrystalsCount > 0);
            EngineHost.RunSeconds(9f);
            Assert.NotNull(GameObject.Find("EndScreen"));
            Assert.True(logic.ContentManager.ContentObjects.Count > 0);
            Assert.Empty(failures);
        }

        [Fact]
        public void FireworksPlacesCrystalsThroughARunOfDenseBeats()
        {
            // A roll from 3 s to 6 s of clicks 0.15 s apart, each louder than the last: 15 beats,
            // runs of them under 0.2 s apart. A crystal takes a beat 0.2 s or more after the last
            // crystal: 9 crystals.
            var music = TestGame.NewFolder("music");
            TestGame.WriteWav(System.IO.Path.Combine(music, "Roll.wav"), 12, t =>
            {
                // since is the time into the current 0.15 s slot counted from 3 s; sound plays
                // only in the first 0.05 s of each slot.
                double since = (t - 3) % 0.15;
                // Slot n peaks at 0.05 × 1.15^n, so slot 0 starts at 0.05 and slot 5 at about
                // 0.10; within a slot the 70 Hz sine fades by e^(-40·since).
                return t >= 3 && t < 6 && since < 0.05 ? 0.05 * System.Math.Pow(1.15, System.Math.Floor((t - 3) / 0.15)) * System.Math.Exp(-since * 40) * System.Math.Sin(2 * System.Math.PI * 70 * since) : 0;
            });
            // Only the roll is in the music folder, so it is TracksData[0], the track StartLevel
            // picks.
            GameScenes.Boot(TestGame.NewFolder("data"), music);
            // Runs 1 s after boot, as BootWithTrack does, before the menu is used.
            EngineHost.RunSeconds(1f);
            var logic = TestGame.StartLevel("Fireworks", "Standard");
            Assert.Equal(9, logic.ContentGenerator.MaxCrystalsCount);
        }

        [Fact]
        public void ALevelChosenInTheMenuPlaysToTheEndScreenAndPaysCoins()
        {
            // A 10 s track, so the 12 s run below passes its end.
            TestGame.BootWithTrack(10);
            var output = CaptureOutput();
            var logic = TestGame.StartLevel("Legacy", "Standard");
            Assert.Equal("Legacy", SceneManager.GetActiveScene().name);
            Assert.IsType<MusicalLevelState>(MainManager.MainStateMachine.State);
            Assert.NotNull(logic.Character);

            EngineHost.RunSeconds(12f);
            var judge = logic.Judge;
            Assert.True(judge.Scores > 0);
            Assert.NotNull(GameObject.Find("EndScreen"));
            int stars = Object.FindObjectsOfType<Text>().Count(t => t.name.StartsWith("Star"));
            Assert.Equal(judge.GetStarsCount(), stars);
            // The win is seen through the captured host output, which is why capture began before
            // StartLevel.
            Assert.Contains("analytics: level_win", output);

            // Clearing CurrData makes the next read load it again, so the coin check below reads
            // saved data rather than the object already in memory.
            PlayerStorage.CurrData = null;
            // The win is expected to pay scores plus combo in coins.
            Assert.Equal(judge.Scores + judge.Combo, PlayerStorage.CurrData.coins);

            // A passed track segment goes with its mesh.
            var meshes = Object.FindObjectsOfType<MusicRacer.LevelModules.TrackSegment>().Select(s => s.mf.sharedMesh).ToList();
            // The meshes are collected while segments still exist. After 40 more seconds every
            // segment should be gone, and Unity's overloaded == makes a destroyed mesh equal null.
            Assert.NotEmpty(meshes);
            EngineHost.RunSeconds(40f);
            Assert.Empty(Object.FindObjectsOfType<MusicRacer.LevelModules.TrackSegment>());
            Assert.All(meshes, m => Assert.True(m == null));
        }

        [Fact]
        public void JudgeScoresCrystalsPunishesPillarsAndCapsStarsAfterAHit()
        {
            TestGame.BootWithTrack(10);
            var logic = TestGame.StartLevel("Legacy", "Standard");
            var judge = logic.Judge;
            // Pausing keeps play from changing the score, so only the hand-fed content below
            // counts.
            logic.Pause();
            int max = logic.ContentGenerator.MaxCrystalsCount;

            // Each crystal adds 2 to both scores and combo; for example, max 30 gives 60 of each
            // and the full 3 stars.
            for (int i = 0; i < max; i++) judge.OnDetected(Content<Crystal>(logic, "crystal_prefab"));
            Assert.Equal(2 * max, judge.Scores);
            Assert.Equal(2 * max, judge.Combo);
            Assert.Equal(3, judge.GetStarsCount());

            // Capture starts after the crystals, so only output from the pillar hit is checked.
            var vibrations = CaptureOutput();
            judge.OnDetected(Content<Pillar>(logic, "pillar_prefab"));
            Assert.Contains("vibrate: 100 ms", vibrations);
            // A pillar costs 20 points and resets the combo; with max 30 the score falls from 60
            // to 40.
            Assert.Equal(2 * max - 20, judge.Scores);
            Assert.Equal(0, judge.Combo);
            for (int i = 0; i < 10; i++) judge.OnDetected(Content<Crystal>(logic, "crystal_prefab"));
            // Ten more crystals add back 20, yet the stars are held at 2 because a hit was taken.
            Assert.Equal(2 * max, judge.Scores);
            Assert.Equal(2, judge.GetStarsCount());
            // In Standard mode one hit does not end the level.
            Assert.False(judge.IsOutro());

            // A new boot gives the Hard run clean state; capture starts after StartLevel, so only
            // this run's output is checked.
            TestGame.BootWithTrack(10);
            var hard = TestGame.StartLevel("Legacy", "Hard");
            var output = CaptureOutput();
            EngineHost.RunSeconds(0.1f);
            hard.Judge.OnDetected(Content<Pillar>(hard, "pillar_prefab"));
            // In Hard mode a single pillar starts the outro and reports a level failure.
            Assert.True(hard.Judge.IsOutro());
            Assert.Contains("analytics: level_fail", output);
        }

        [Fact]
        public void FreeRunsScoreNothing()
        {
            TestGame.BootWithTrack(10);
            var logic = TestGame.StartLevel("Legacy", "Free");
            logic.Judge.OnDetected(Content<Crystal>(logic, "crystal_prefab"));
            logic.Judge.OnDetected(Content<Pillar>(logic, "pillar_prefab"));
            // In Free mode neither the crystal nor the pillar changes the score, yet content is
            // still generated and the HUD has no score or combo labels.
            Assert.Equal(0, logic.Judge.Scores);
            Assert.True(logic.ContentGenerator.MaxCrystalsCount > 0);
            Assert.DoesNotContain(Object.FindObjectsOfType<Text>(), t => t.name == "scoresLabel" || t.name == "comboLabel");
        }

        [Fact]
        public void PhotoModeCameraTurnsOnDragFliesOnHoldAndCloseRestoresThePose()
        {
            TestGame.BootWithTrack(10);
            TestGame.StartLevel("Legacy", "Standard");
            // Three seconds of play come before Pause, then Photo, which opens photo mode from the
            // pause menu.
            EngineHost.RunSeconds(3f);
            Program.Press("Pause");
            Program.Press("Photo");
            // The Cinemachine virtual camera's starting pose is recorded so the test can check it
            // is restored when photo mode closes.
            var cam = Object.FindObjectOfType<Cinemachine.CinemachineVirtualCamera>().transform;
            Vector3 startPos = cam.position;
            Quaternion startRot = cam.rotation;

            // A drag only turns the camera; its position must stay the same.
            Program.Drag("100,50");
            Assert.True(startRot != cam.rotation);
            Assert.True(startPos == cam.position);
            Program.Hold("Forward 1");
            Vector3 moved = cam.position - startPos;
            Assert.True(moved.magnitude > 1f);
            // A dot product above 0.999 means the motion is within about 2.6 degrees of the
            // camera's forward.
            Assert.True(Vector3.Dot(moved.normalized, cam.forward) > 0.999f);

            // A picture name drawn twice overwrites the older picture and brings the menu back.
            var menu = Object.FindObjectOfType<MusicRacer.UI.Modules.SplineCarModules.ScreenshotMenuUI>();
            var paths = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                // Seeding Random with 3 before each shot makes both shots draw the same picture
                // name, so the second save overwrites the first.
                Random.InitState(3);
                Program.Press("TakePhoto");
                EngineHost.RunSeconds(1.5f);
                paths.Add(menu.lastSavedScreenshotPath);
                // After 1.5 s the menu must be back at full scale after each shot.
                Assert.Equal(Vector3.one, menu.transform.localScale);
            }
            Assert.Equal(paths[0], paths[1]);

            Program.Press("Close");
            Assert.True(startPos == cam.position && startRot == cam.rotation);
        }

        [Fact]
        public void PauseCountsDownThenRestartAndMenuReturnToTheirStates()
        {
            TestGame.BootWithTrack(10);
            var logic = TestGame.StartLevel("Legacy", "Standard");
            EngineHost.RunSeconds(3f);
            Program.Press("Pause");
            // One frame lets the pause take effect before time scale and audio are checked.
            EngineHost.RunFrame(0.05f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(logic.AudioPlayerObj.IsPaused());
            float audioTime = logic.AudioPlayerObj.Time_sec;

            Program.Press("Resume");
            var counts = new HashSet<string>();
            // 60 frames of 1/30 s give 2 s of frames; timerLabel is sampled each frame, and
            // Superset needs each of "3", "2" and "1" seen at least once.
            for (int i = 0; i < 60; i++) { EngineHost.RunFrame(1f / 30f); var t = Object.FindObjectsOfType<Text>().FirstOrDefault(x => x.name == "timerLabel"); if (t != null) counts.Add(t.text); }
            Assert.Superset(new HashSet<string> { "3", "2", "1" }, counts);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(logic.AudioPlayerObj.IsPaused());
            // Audio time must have moved past its paused value, so playback really resumed.
            Assert.True(logic.AudioPlayerObj.Time_sec > audioTime);

            Program.Press("Pause");
            Program.Press("Restart");
            EngineHost.RunSeconds(0.5f);
            var restarted = Object.FindObjectOfType<MusicalLevelLogic>();
            // Restart builds a new logic object, yet it keeps the same State, and the audio starts
            // again from near 0.
            Assert.NotSame(logic, restarted);
            Assert.Same(logic.State, restarted.State);
            Assert.True(restarted.AudioPlayerObj.Time_sec < 0.5f);

            Program.Press("Pause");
            Program.Press("Menu");
            EngineHost.RunSeconds(0.5f);
            Assert.IsType<StartMenuState>(MainManager.MainStateMachine.State);
            // Menu must load the menu scene, unload the level scene and leave time scale at 1, not
            // the paused 0.
            Assert.True(SceneManager.GetSceneByName(GameScenes.MenuScene).isLoaded);
            Assert.False(SceneManager.GetSceneByName("Legacy").isLoaded);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SteeringMovesTheCarAcrossLanes()
        {
            // The data folder is kept so the second boot reads the PlayerPrefs change made below.
            var data = TestGame.BootWithTrack(10);
            var logic = TestGame.StartLevel("Legacy", "Standard");
            var car = (SplineCar)logic.Character;
            EngineHost.RunSeconds(1f);
            // A one-frame tap moves one lane; after 1 s, x must equal slideLen to one decimal
            // place.
            EngineHost.HoldKey(KeyCode.RightArrow, 1f / 30f);
            EngineHost.RunSeconds(1f);
            Assert.Equal(car.slideLen, car.modelContainer.localPosition.x, 1);
            // From the right lane, two left taps cross the middle lane to reach -slideLen.
            EngineHost.HoldKey(KeyCode.LeftArrow, 1f / 30f);
            EngineHost.HoldKey(KeyCode.LeftArrow, 1f / 30f);
            EngineHost.RunSeconds(1f);
            Assert.Equal(-car.slideLen, car.modelContainer.localPosition.x, 1);

            // The tilt control is chosen in PlayerPrefs before the reboot, so the new level reads
            // it.
            PlayerPrefs.SetString("ControlCurrent", "ControlTilt");
            PlayerPrefs.Save();
            TestGame.BootWithTrack(10, data);
            car = (SplineCar)TestGame.StartLevel("Legacy", "Standard").Character;
            EngineHost.Tilt(0.1f);
            EngineHost.RunSeconds(1f);
            // Tilt 0.1 gives 0.4 × slideLen, clamped to slideMin and slideMax; for example,
            // slideLen 2 gives 0.8 when that lies inside the limits.
            Assert.Equal(Mathf.Clamp(0.1f * 4f * car.slideLen, car.slideMin, car.slideMax), car.modelContainer.localPosition.x, 1);
        }
    }
}
