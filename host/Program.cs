// The start: what the Unity player does. It boots the game, runs frames at a fixed step and reads
// the player's actions from standard input, one per line; after each it prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using SoundUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        const float Step = 1f / 30f;

        public static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "musicracer-data");
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = Path.GetFullPath(args[i + 1]); break;
                    case "--music": music = Path.GetFullPath(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            Console.WriteLine($"boot: data folder {data}, music folder {music}");
            GameScenes.Boot(data, music);
            SceneManager.sceneLoaded += (s, m) => Console.WriteLine("scene loaded: " + s.name);
            SceneManager.sceneUnloaded += s => Console.WriteLine("scene unloaded: " + s.name);
            Console.WriteLine($"tracks found: {TrackFinder.TracksData.Length}");
            EngineHost.RunSeconds(1f, Step);
            Show();

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    switch (parts[0])
                    {
                        case "wait": EngineHost.RunSeconds(float.Parse(parts[1], CultureInfo.InvariantCulture), Step); break;
                        case "tracks": ListTracks(); continue;
                        case "buy": Console.WriteLine(PlayerStore.Instance.TryBuyCharacter(System.Array.Find(GameScenes.Characters, c => c.itemName == parts[1])) ? "bought" : "refused"); break;
                        case "show": break;
                        case "quit": EngineHost.QuitRequested = true; continue;
                        default: Console.WriteLine("unknown action: " + parts[0]); continue;
                    }
                }
                catch (Exception e) { Console.WriteLine("action failed: " + e.Message); }
                Show();
            }
            EngineHost.Shutdown();
            Console.WriteLine("quit");
            return 0;
        }

        static void ListTracks()
        {
            var tracks = TrackFinder.TracksData;
            for (int i = 0; i < tracks.Length; i++)
                Console.WriteLine($"  {i}: {tracks[i].artist} - {tracks[i].title} ({tracks[i].time_ms} ms) {tracks[i].path}");
        }

        /// <summary>Prints what the screen shows.</summary>
        static void Show()
        {
            Console.WriteLine($"screen: time {Time.time:F1}s, active scene {SceneManager.GetActiveScene().name}, state {MainManager.MainStateMachine?.State?.GetType().Name ?? "none"}");
            var data = PlayerStorage.CurrData;
            Console.WriteLine($"  player: {data.coins} coins, cars [{string.Join(", ", data.unlockedCharacters)}], levels [{string.Join(", ", data.unlockedLevels)}], favourites {data.favTracks.Count}, no ads {data.noAds}");
            var loading = GameObject.Find("LoadingScreen");
            if (loading != null) Console.WriteLine("  [loading screen]");
        }
    }
}
