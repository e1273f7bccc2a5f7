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
    }
}
