// The start: what the Unity player does. It boots the game, runs frames at a fixed step and reads
// the player's actions from standard input, one per line; after each it prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using SoundUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The whole line-driven game driver; every action either advances frames through EngineHost or
    /// acts on the Unity objects found in the scene at that moment.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The frame length, one thirtieth of a second, that is passed to every EngineHost call
        /// that advances time.
        /// </summary>
        const float Step = 1f / 30f;

        /// <summary>
        /// Returns 2 and stops before booting on an unknown option, else 0 after the action loop
        /// ends.
        /// </summary>
        public static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "musicracer-data");
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            string videoSite = null;
            // Options are read as name-value pairs; a trailing name with no value fails the loop
            // test and is ignored, so for "--data x --music" only --data is applied.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = Path.GetFullPath(args[i + 1]); break;
                    case "--music": music = Path.GetFullPath(args[i + 1]); break;
                    // Trailing slashes are trimmed before one is added, so the value always ends
                    // in exactly one slash.
                    case "--video-site": videoSite = args[i + 1].TrimEnd('/') + "/"; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            Console.WriteLine($"boot: data folder {data}, music folder {music}");
            // Boot comes first because the video site, the scene events and the track count below
            // all read game state it sets up.
            GameScenes.Boot(data, music);
            if (videoSite != null) GameScenes.PointAtVideoSite(videoSite);
            SceneManager.sceneLoaded += (s, m) => Console.WriteLine("scene loaded: " + s.name);
            SceneManager.sceneUnloaded += s => Console.WriteLine("scene unloaded: " + s.name);
            Console.WriteLine($"tracks found: {TrackFinder.TracksData.Length}");
            // One second of frames lets startup work run before the first screen is printed.
            EngineHost.RunSeconds(1f, Step);
            Show();

            string line;
            bool quit = false;
            // The loop ends on "quit" or at end of input, where ReadLine returns null; shutdown
            // runs in both cases.
            while (!quit && (line = Console.ReadLine()) != null)
            {
                // Splits into at most two parts, the action word and the rest, so "type Name some
                // text" keeps its spaces in parts[1]; an empty line gives no parts.
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                // Any exception is reported and the screen is still printed; that includes a
                // missing argument, where parts[1] is out of range, and a bad number.
                try
                {
                    switch (parts[0])
                    {
                        // Invariant culture makes "0.5" parse the same in every locale.
                        case "wait": EngineHost.RunSeconds(float.Parse(parts[1], CultureInfo.InvariantCulture), Step); break;
                        // The continue skips the screen print that other actions get.
                        case "tracks": ListTracks(); continue;
                        // The index is the one that "tracks" prints.
                        case "track": Menu().SelectTrack(TrackFinder.TracksData[int.Parse(parts[1])]); break;
                        case "level": Menu().SelectLevel(LevelScenes.StatePrefabs[parts[1]]); break;
                        // The name gets a prefix, so "mode X" selects "LevelMode_X".
                        case "mode": Menu().SelectMode("LevelMode_" + parts[1]); break;
                        // The index of the character with that itemName picks the car at the same
                        // index, so Cars and Characters are read as parallel arrays.
                        case "car": Menu().SelectCharacter(GameScenes.Cars[Array.FindIndex(GameScenes.Characters, c => c.itemName == parts[1])]); break;
                        case "start": Menu().StartConfiguratedLevel(); EngineHost.RunSeconds(0.5f, Step); break;
                        case "press": Press(parts[1]); EngineHost.RunFrame(Step); break;
                        case "pick": Pick(parts[1]); EngineHost.RunFrame(Step); break;
                        case "type": Type(parts[1]); EngineHost.RunFrame(Step); break;
                        case "set": Set(parts[1]); EngineHost.RunFrame(Step); break;
                        // Any word other than "left" holds the right arrow.
                        case "key": EngineHost.HoldKey(parts[1] == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow, Step); break;
                        case "tilt": EngineHost.Tilt(float.Parse(parts[1], CultureInfo.InvariantCulture)); EngineHost.RunFrame(Step); break;
                        case "drag": Drag(parts[1]); break;
                        case "hold": Hold(parts[1]); break;
                        // Prints "bought" or "refused" and then the screen, where the new coin
                        // count and car list show.
                        case "buy": Console.WriteLine(PlayerStore.Instance.TryBuyCharacter(System.Array.Find(GameScenes.Characters, c => c.itemName == parts[1])) ? "bought" : "refused"); break;
                        case "show": break;
                        case "quit": quit = true; continue;
                        default: Console.WriteLine("unknown action: " + parts[0]); continue;
                    }
                }
                catch (Exception e) { Console.WriteLine("action failed: " + e.Message); Console.Error.WriteLine(e); }
                // Reached after every action except tracks, quit and unknown words, whether the
                // action succeeded or failed.
                Show();
            }
            EngineHost.Shutdown();
            Console.WriteLine("quit");
            return 0;
        }

        /// <summary>
        /// Throws when no StartMenuLogic exists; the loop's catch reports the exception message.
        /// </summary>
        static MusicRacer.Logic.StartMenuLogic Menu() => UnityEngine.Object.FindObjectOfType<MusicRacer.Logic.StartMenuLogic>() ?? throw new InvalidOperationException("the menu is not open");

        /// <summary>Clicks the active button whose name or path ends with the given path.</summary>
        public static void Press(string path)
        {
            // Matches by suffix of the hierarchy path and takes the first match, so "Menu/Play"
            // matches "Canvas/Menu/Play" and "Canvas/SubMenu/Play" alike; onClick is invoked
            // directly, without pointer events.
            var button = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.isActiveAndEnabled && b.interactable && PathOf(b.transform).EndsWith(path))
                ?? throw new InvalidOperationException("no active button " + path);
            button.onClick.Invoke();
        }

        /// <summary>Clicks the row of a list that shows the given text: the nearest button above that text.</summary>
        public static void Pick(string text)
        {
            // The text must match exactly.
            var label = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().FirstOrDefault(t => t.isActiveAndEnabled && t.text == text)
                ?? throw new InvalidOperationException("no active text " + text);
            // Walks from the label itself up through its parents and clicks the first Button met.
            for (var t = label.transform; t != null; t = t.parent)
            {
                var button = t.GetComponent<UnityEngine.UI.Button>();
                if (button != null) { button.onClick.Invoke(); return; }
            }
            throw new InvalidOperationException("no button holds " + text);
        }

        /// <summary>"FIELD TEXT": types into the active input field of that name (an empty TEXT clears it).</summary>
        public static void Type(string args)
        {
            var parts = args.Split(' ', 2);
            var field = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.InputField>().FirstOrDefault(f => f.isActiveAndEnabled && PathOf(f.transform).EndsWith(parts[0]))
                ?? throw new InvalidOperationException("no active field " + parts[0]);
            // Without a second part the field is cleared.
            field.text = parts.Length > 1 ? parts[1] : "";
            // The end-of-edit event fires after the text is set, as when a user finishes typing.
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>"CONTROL VALUE": sets the active toggle (on/off) or drop-down (option text) of that name, as a tap does.</summary>
        public static void Set(string args)
        {
            var parts = args.Split(' ', 2);
            // Toggles are searched first, so a toggle wins over a drop-down whose path has the
            // same ending.
            var toggle = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Toggle>().FirstOrDefault(t => t.isActiveAndEnabled && PathOf(t.transform).EndsWith(parts[0]));
            // Any value other than "on" turns the toggle off.
            if (toggle != null) { toggle.isOn = parts[1] == "on"; return; }
            var dropdown = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Dropdown>().FirstOrDefault(d => d.isActiveAndEnabled && PathOf(d.transform).EndsWith(parts[0]))
                ?? throw new InvalidOperationException("no active control " + parts[0]);
            // Options are matched by exact text; the index found becomes the drop-down value.
            int index = dropdown.options.FindIndex(o => o.text == parts[1]);
            if (index < 0) throw new InvalidOperationException("no option " + parts[1]);
            dropdown.value = index;
        }

        /// <summary>
        /// Drags one pointer across the active panel on top that takes drags: "dx,dy" pixels over half
        /// a second. The last one found comes last in its hierarchy, so it is drawn on top.
        /// </summary>
        public static void Drag(string delta)
        {
            // "dx,dy" parses to two floats, so "120,-40" moves 120 pixels right and 40 down.
            var d = delta.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // EventTriggers count only if they have a Drag entry; Last throws when nothing
            // qualifies, which the loop reports.
            var panel = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Last(m => m.isActiveAndEnabled && m is IDragHandler
                && !(m is EventTrigger trigger && !trigger.triggers.Any(e => e.eventID == EventTriggerType.Drag)));
            EngineHost.Drag(panel, new Vector2(d[0], d[1]), 0.5f, Step);
        }

        /// <summary>"NAME SECONDS": puts the pointer down on the active control of that name, lets the time pass, then lets it go.</summary>
        public static void Hold(string args)
        {
            var parts = args.Split(' ', 2);
            // LastOrDefault takes the last match, as Drag does.
            var control = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().LastOrDefault(m => m.isActiveAndEnabled && m is IPointerDownHandler && PathOf(m.transform).EndsWith(parts[0]))
                ?? throw new InvalidOperationException("no active control " + parts[0]);
            EngineHost.Hold(control, float.Parse(parts[1], CultureInfo.InvariantCulture), Step);
        }

        /// <summary>
        /// Builds the full path recursively, "Canvas/Menu/Play" for a Play object under Menu under
        /// Canvas.
        /// </summary>
        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        static void ListTracks()
        {
            var tracks = TrackFinder.TracksData;
            for (int i = 0; i < tracks.Length; i++)
                Console.WriteLine($"  {i}: {tracks[i].artist} - {tracks[i].title} ({tracks[i].time_ms} ms) {tracks[i].path}");
        }

        /// <summary>Prints what the screen shows.</summary>
        static void Show()
        {
            // "none" stands for a missing state machine or state.
            Console.WriteLine($"screen: time {Time.time:F1}s, active scene {SceneManager.GetActiveScene().name}, state {MainManager.MainStateMachine?.State?.GetType().Name ?? "none"}");
            var data = PlayerStorage.CurrData;
            Console.WriteLine($"  player: {data.coins} coins, cars [{string.Join(", ", data.unlockedCharacters)}], levels [{string.Join(", ", data.unlockedLevels)}], favourites {data.favTracks.Count}, no ads {data.noAds}");
            // GameObject.Find returns only active objects, so the marker shows while the loading
            // screen is active.
            var loading = GameObject.Find("LoadingScreen");
            if (loading != null) Console.WriteLine("  [loading screen]");
            // Empty texts are skipped to keep the print short.
            foreach (var text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
                Console.WriteLine($"  {PathOf(text.transform)}: {text.text}");
            foreach (var toggle in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Toggle>().Where(t => t.isActiveAndEnabled))
                Console.WriteLine($"  {PathOf(toggle.transform)}: {(toggle.isOn ? "[x]" : "[ ]")}");
            // Marks whose state is set print as "on"; the others are left out.
            foreach (var mark in UnityEngine.Object.FindObjectsOfType<UIUtils.ImageColorSetter>().Where(m => m.isActiveAndEnabled && m.state))
                Console.WriteLine($"  {PathOf(mark.transform)}: on");
            // The view line needs both a level whose character is a SplineCar and a virtual
            // camera.
            var car = UnityEngine.Object.FindObjectOfType<MusicRacer.Logic.MusicalLevelLogic>()?.Character as MusicRacer.Characters.SplineCar;
            var vcam = UnityEngine.Object.FindObjectOfType<Cinemachine.CinemachineVirtualCamera>();
            if (car != null && vcam != null)
                Console.WriteLine($"  view: car {Round(car.modelContainer.position)}, camera {Round(vcam.transform.position)} facing {Round(vcam.transform.eulerAngles)}");
        }

        /// <summary>
        /// One decimal in invariant culture, so positions always print with a dot.
        /// </summary>
        static string Round(Vector3 v) => FormattableString.Invariant($"({v.x:F1}, {v.y:F1}, {v.z:F1})");
    }
}
