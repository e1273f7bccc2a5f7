// Replacement for the game's Android plugin class com.unityplugins.androidplugins.audiohelper.AudioFinder,
// reached through AndroidJavaClass. parseAllAudio lists the device's music as the media store does:
// every mp3, wav and ogg file under the host's music folder, read with TagLibSharp.
// getInternalDataPath returns the app's internal folder: "internal" under the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace com.unityplugins.androidplugins.audiohelper
{
    public static class AudioFinder
    {
        static readonly string[] extensions = { ".mp3", ".wav", ".ogg" };

        public static string getInternalDataPath(AndroidJavaObject activity)
        {
            var path = Path.Combine(EngineHost.DataFolder, "internal");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Four strings per track: path, title, artist, duration in ms.</summary>
        public static string[] parseAllAudio(AndroidJavaObject activity)
        {
            var result = new List<string>();
            if (!Directory.Exists(EngineHost.MusicFolder)) return result.ToArray();
            foreach (var path in Directory.EnumerateFiles(EngineHost.MusicFolder, "*", SearchOption.AllDirectories)
                         .Where(p => extensions.Contains(Path.GetExtension(p).ToLowerInvariant())).OrderBy(p => p, StringComparer.Ordinal))
            {
                string title = null, artist = null;
                long ms = 0;
                try
                {
                    using (var file = TagLib.File.Create(path))
                    {
                        title = file.Tag.Title;
                        // A WAV's INFO artist (IART) comes as the album artist, which the media store gives as its artist.
                        artist = file.Tag.Performers.Length > 0 ? file.Tag.JoinedPerformers : file.Tag.FirstAlbumArtist;
                        ms = (long)file.Properties.Duration.TotalMilliseconds;
                    }
                }
                catch (Exception) { }
                result.Add(path);
                result.Add(string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(path) : title);
                result.Add(artist ?? "");
                result.Add(ms.ToString());
            }
            return result.ToArray();
        }
    }
}
