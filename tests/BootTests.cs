/*
 * Boots the game through GameScenes.Boot into fresh folders and steps frames with
 * EngineHost.RunSeconds, then checks the menu scene, the music scan and the state machine's order
 * of Enter, Exit and Update calls. It also checks that ActionQueue hands actions queued on another
 * thread to the caller's thread in batches. The first two tests share the engine host's static
 * state, so each one boots again with its own folders.
 */
using System.IO;
using System.Linq;
using System.Threading;
using ActionTimelines;
using Host;
using MusicRacer.Logic;
using MusicRacer.Managers;
using SoundUtils;
using StateMachines;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void MainManagerBootsIntoTheMenuScene()
        {
            GameScenes.Boot(TestGame.NewFolder("boot"), TestGame.NewFolder("music"));
            // After 0.3 s of frames no state has been entered yet and the loading screen is the
            // only thing that is up.
            EngineHost.RunSeconds(0.3f);
            Assert.Null(MainManager.MainStateMachine.State);
            Assert.NotNull(GameObject.Find("LoadingScreen"));

            // By 0.8 s in all, the menu scene is loaded and active, and the loading screen is
            // gone.
            EngineHost.RunSeconds(0.5f);
            var menu = SceneManager.GetSceneByName(GameScenes.MenuScene);
            Assert.True(menu.isLoaded);
            // Single requires exactly one root object of the menu scene to carry a StartMenuLogic.
            var logic = menu.GetRootGameObjects().Select(g => g.GetComponent<StartMenuLogic>()).Single(l => l != null);
            Assert.Same(MainManager.MainStateMachine.State, logic.state);
            Assert.Equal(menu, SceneManager.GetActiveScene());
            Assert.Null(GameObject.Find("LoadingScreen"));
        }

        [Fact]
        public void TracksInTheMusicFolderAreFoundAndOpened()
        {
            var music = TestGame.NewFolder("music");
            Directory.CreateDirectory(Path.Combine(music, "album"));
            TestGame.Tone(Path.Combine(music, "Zulu.wav"), 1.5);
            TestGame.Tone(Path.Combine(music, "album", "Alpha.wav"), 0.5);
            // Tone returns the path it wrote, so the finished WAV can be reopened to append a
            // chunk.
            using (var w = new BinaryWriter(File.Open(TestGame.Tone(Path.Combine(music, "Bravo.wav"), 0.5), FileMode.Open)))
            {
                // The artist as a tagger writes it in a WAV: a LIST INFO chunk holding IART, then the new RIFF size.
                w.Seek(0, SeekOrigin.End);
                // 24 = 4 for INFO + 4 for IART + 4 for its size + 12 for the ten letters, the zero
                // that ends them (hence 11) and one pad byte to an even length; every character is
                // ASCII, so each char writes one byte.
                w.Write("LIST".ToCharArray()); w.Write(24); w.Write("INFOIART".ToCharArray()); w.Write(11); w.Write("Bravo Band\0\0".ToCharArray());
                // Offset 4 holds the RIFF size: the file length minus the 8 bytes of the "RIFF"
                // tag and this field.
                w.Seek(4, SeekOrigin.Begin); w.Write((int)w.BaseStream.Length - 8);
            }
            // A non-audio file in the folder must not turn into a track.
            File.WriteAllText(Path.Combine(music, "notes.txt"), "not audio");
            GameScenes.Boot(TestGame.NewFolder("boot"), music);

            var tracks = TrackFinder.TracksData;
            // Titles are file names without their extension, in this order, and Alpha from the
            // album subfolder is among them.
            Assert.Equal(new[] { "Alpha", "Bravo", "Zulu" }, tracks.Select(t => t.title));
            // An untagged file gives an empty artist, not null.
            Assert.Equal(new[] { "", "Bravo Band", "" }, tracks.Select(t => t.artist));
            // time_ms is text; Zulu's 1.5 s tone gives "1500".
            Assert.Equal("1500", tracks[2].time_ms);

            FmodManager.CreateSound(tracks[2].path).getLength(out uint ms, FMOD.TIMEUNIT.MS);
            Assert.Equal(1500u, ms);
        }

        /// <summary>
        /// Logs each call under its name; onEnter lets a test change the owning machine's state
        /// from inside Enter.
        /// </summary>
        class Recorder : IState
        {
            public readonly List<string> log;
            readonly string name;
            public System.Action onEnter;
            public Recorder(string name, List<string> log) { this.name = name; this.log = log; }
            public StateMachine Owner { get; set; }
            /// <summary>
            /// Logging whether Owner is set shows that the machine assigns it before calling Enter.
            /// </summary>
            public void Enter() { log.Add(name + ".Enter owner=" + (Owner != null)); onEnter?.Invoke(); }
            public void UpdateState() => log.Add(name + ".Update");
            public int Exit() { log.Add(name + ".Exit"); return 0; }
        }

        [Fact]
        public void StateMachineExitsOldStateBeforeEnteringNewAndKeepsStateSetInEnter()
        {
            var log = new List<string>();
            var machine = new StateMachine();
            var a = new Recorder("a", log);
            var b = new Recorder("b", log);
            var c = new Recorder("c", log);
            machine.State = a;
            b.onEnter = () => b.Owner.State = c;
            machine.State = b;
            machine.UpdateMachine();
            machine.State = null;
            machine.UpdateMachine();

            // Setting b exits a, then enters b. b's Enter switches to c, so b exits at once and c
            // enters. The update reaches only c, null exits c, and the last update logs nothing.
            Assert.Equal(new[] { "a.Enter owner=True", "a.Exit", "b.Enter owner=True", "b.Exit", "c.Enter owner=True", "c.Update", "c.Exit" }, log);
            Assert.Null(machine.State);
        }

        [Fact]
        public void ActionQueueRunsActionsFromOtherThreadsOnTheCallerThreadInOrder()
        {
            // Nothing queued from the worker runs until UpdateActionQueue. Each call then runs at
            // most three actions in queue order: 0–2 first, then 3 and 4.
            var queue = new ActionQueue(3, 1000);
            var ran = new List<(int, int)>();
            var worker = new Thread(() => { for (int i = 0; i < 5; i++) { int n = i; queue.Add(() => ran.Add((n, Thread.CurrentThread.ManagedThreadId))); } });
            worker.Start();
            worker.Join();
            Assert.Empty(ran);

            queue.UpdateActionQueue();
            Assert.Equal(new[] { 0, 1, 2 }, ran.Select(r => r.Item1));
            queue.UpdateActionQueue();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, ran.Select(r => r.Item1));
            // Every action ran on the test thread, not on the worker that queued it.
            Assert.All(ran, r => Assert.Equal(Thread.CurrentThread.ManagedThreadId, r.Item2));
        }
    }
}
