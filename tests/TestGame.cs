using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh data folder and music folder per test, and audio made in code.</summary>
    public static class TestGame
    {
        public static string NewFolder(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "musicracer-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a 16-bit stereo WAV of the given length whose samples come from signal(seconds).</summary>
        public static string WriteWav(string path, double seconds, Func<double, double> signal, int rate = 44100)
        {
            int frames = (int)(seconds * rate);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + frames * 4); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)2);
                w.Write(rate); w.Write(rate * 4); w.Write((short)4); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(frames * 4);
                for (int i = 0; i < frames; i++)
                {
                    short s = (short)(Math.Clamp(signal((double)i / rate), -1, 1) * 30000);
                    w.Write(s); w.Write(s);
                }
            }
            return path;
        }

        public static string Tone(string path, double seconds, double hz = 440) =>
            WriteWav(path, seconds, t => 0.5 * Math.Sin(2 * Math.PI * hz * t));

        /// <summary>A low thump every interval seconds, starting at the first interval, over silence.</summary>
        public static string ClickTrack(string path, double seconds, double interval = 0.5) =>
            WriteWav(path, seconds, t =>
            {
                double since = t % interval;
                double click = t >= interval - 1e-9 && since < 0.08 ? 0.9 * Math.Exp(-since * 40) * Math.Sin(2 * Math.PI * 70 * since) : 0;
                return click;
            });

        /// <summary>Boots the game on a music folder holding one click track and opens the menu.</summary>
        public static string BootWithTrack(double seconds = 12, string data = null)
        {
            var music = NewFolder("music");
            ClickTrack(Path.Combine(music, "Clicks.wav"), seconds);
            data = data ?? NewFolder("data");
            Host.GameScenes.Boot(data, music);
            UnityEngine.Random.InitState(7);
            UnityEngine.EngineHost.RunSeconds(1f);
            return data;
        }

        /// <summary>Chooses the first track, the level, the mode and the first car in the menu, and starts.</summary>
        public static MusicRacer.Logic.MusicalLevelLogic StartLevel(string level, string mode)
        {
            var menu = UnityEngine.Object.FindObjectOfType<MusicRacer.Logic.StartMenuLogic>();
            menu.SelectTrack(SoundUtils.TrackFinder.TracksData[0]);
            menu.SelectLevel(Host.LevelScenes.StatePrefabs[level]);
            menu.SelectMode("LevelMode_" + mode);
            menu.SelectCharacter(Host.GameScenes.Cars[0]);
            menu.StartConfiguratedLevel();
            UnityEngine.EngineHost.RunSeconds(0.2f);
            return UnityEngine.Object.FindObjectOfType<MusicRacer.Logic.MusicalLevelLogic>();
        }
    }
}
