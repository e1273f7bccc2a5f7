// Stand-in for the Google Play Games plugin (namespace GooglePlayGames): a local player signs in,
// saved games are files under <data folder>/playgames/saves, and achievement progress is kept in
// <data folder>/playgames/achievements.txt. Activate makes it UnityEngine.Social's platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        readonly PlayGamesClientConfiguration config;
        readonly SavedGameClient savedGames = new SavedGameClient();

        PlayGamesPlatform(PlayGamesClientConfiguration config) { this.config = config; }

        public static PlayGamesPlatform Instance { get; private set; }
        public static bool DebugLogEnabled { get; set; }

        internal static string Folder(string name)
        {
            var dir = Path.Combine(EngineHost.DataFolder, "playgames", name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Instance = new PlayGamesPlatform(configuration);

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) InitializeInstance(PlayGamesClientConfiguration.DefaultConfiguration);
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Sign-in here succeeds at once on every call, with no account, consent screen or network,
        /// whereas the plugin's Authenticate can report false.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            EngineHost.Print("Play Games: signed in as the local player");
            callback(true);
        }

        public ISavedGameClient SavedGame => config.savedGames ? savedGames : null;

        static string AchievementsFile => Path.Combine(Folder(""), "achievements.txt");

        static Dictionary<string, double> ReadAchievements() =>
            File.Exists(AchievementsFile)
                ? File.ReadAllLines(AchievementsFile).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))
                : new Dictionary<string, double>();

        /// <summary>
        /// Progress goes to a local tab-separated file and never reaches a server. A value lower
        /// than the one already stored leaves the stored value unchanged.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            var all = ReadAchievements();
            all[achievementID] = Math.Max(progress, all.TryGetValue(achievementID, out var old) ? old : 0);
            File.WriteAllLines(AchievementsFile, all.Select(p => p.Key + "\t" + p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            EngineHost.Print($"Play Games: achievement {achievementID} at {progress}%");
            callback?.Invoke(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback) =>
            callback(ReadAchievements().Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());

        /// <summary>
        /// Prints the stored progress to the log instead of opening the Play Games achievements
        /// screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            EngineHost.Print("Play Games achievements:");
            foreach (var p in ReadAchievements()) EngineHost.Print($"  {p.Key}: {p.Value}%");
        }

        class Achievement : IAchievement
        {
            public Achievement(string id, double percent) { this.id = id; percentCompleted = percent; }
            public string id { get; }
            public double percentCompleted { get; }
            public bool completed => percentCompleted >= 100;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadNetworkOnly }
    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public class PlayGamesClientConfiguration
    {
        internal bool savedGames;
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new PlayGamesClientConfiguration();

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
            public Builder EnableSavedGames() { config.savedGames = true; return this; }
            public PlayGamesClientConfiguration Build() => config;
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1, BadInputError = -4 }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    class SavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata { public string Filename { get; set; } }

        static string PathOf(ISavedGameMetadata m) => Path.Combine(PlayGamesPlatform.Folder("saves"), m.Filename);

        /// <summary>
        /// The data source and conflict strategy are ignored and nothing is fetched. Any non-empty
        /// name without invalid file-name characters succeeds, even when no save of that name
        /// exists yet.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) { callback(SavedGameRequestStatus.BadInputError, null); return; }
            callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) =>
            completedCallback(SavedGameRequestStatus.Success, File.Exists(PathOf(metadata)) ? File.ReadAllBytes(PathOf(metadata)) : new byte[0]);

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            File.WriteAllBytes(PathOf(metadata), updatedBinaryData);
            callback(SavedGameRequestStatus.Success, metadata);
        }
    }
}
