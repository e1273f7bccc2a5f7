// What the Unity scene files and prefabs hold: the first scene with its singletons, the menu scene,
// and the prefabs that the game instantiates. The host and the tests build the game through here.
using MusicRacer.Logic;
using System.Collections.Generic;
using System.Linq;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class GameScenes
    {
        public const string FirstScene = "Main";
        public const string MenuScene = "StartMenu";

        /// <summary>The cars of the gallery, each with its price; the first is free and unlocked from the start.</summary>
        public static readonly PriceItem[] Characters =
        {
            new PriceItem { itemName = "Car_Default", itemAlias = "Default", cost = 0, achievement_id = "ACHIEVEMENT_ID_CAR_DEFAULT" },
            new PriceItem { itemName = "Car_Phantom", itemAlias = "Phantom", cost = 300, achievement_id = "ACHIEVEMENT_ID_CAR_PHANTOM" },
        };

        /// <summary>The car prefabs, in the order of Characters.</summary>
        public static MusicRacer.Characters.SplineCar[] Cars;

        /// <summary>Starts a fresh game: registers the scenes, makes the prefabs and builds the first scene.</summary>
        public static void Boot(string dataFolder, string musicFolder)
        {
            EngineHost.Reset(dataFolder);
            EngineHost.MusicFolder = musicFolder;
            PlayerStorage.CurrData = null;
            EngineHost.RegisterScene(MenuScene, scene => Host.MenuScene.Build());
            var startMenuState = EngineHost.MakePrefab("StartMenuState", go => go.AddComponent<StartMenuState>().sceneName = MenuScene);
            LevelScenes.Register(startMenuState.GetComponent<StartMenuState>());
            Cars = Characters.Select(c => LevelScenes.MakeCarPrefab(c.itemName)).ToArray();
            EngineHost.LoadFirstScene(FirstScene, scene =>
            {
                var loading = new GameObject("LoadingScreen");
                var main = new GameObject("MainManager").AddComponent<MainManager>();
                Wiring.Set(main, "entryState_prefab", startMenuState.GetComponent<StartMenuState>());
                Wiring.Set(main, "loadingScreen", loading);
                new GameObject("EmbeddedSound").AddComponent<EmbeddedSound>();
                new GameObject("FirebaseController").AddComponent<FirebaseController>();
                var store = new GameObject("PlayerStore").AddComponent<PlayerStore>();
                store.defaultCharacters = new List<PriceItem> { Characters[0] };
                var levels = LevelScenes.Levels.Select(level => new PriceItem { itemName = level, itemAlias = level, achievement_id = "ACHIEVEMENT_ID_LEVEL_" + level.ToUpperInvariant() }).ToList();
                store.defaultLevels = levels;
                new GameObject("GPGManager").AddComponent<GPGManager>();
                new GameObject("GPGAutoCloudSaving").AddComponent<GPGAutoCloudSaving>();
                var achievements = new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
                achievements.allCharacters = Characters.ToList();
                achievements.allLevels = levels;
                new GameObject("AppodealAdManager").AddComponent<AppodealAdManager>();
                new GameObject("IAPManager").AddComponent<IAPManager>();
                new GameObject("FFmpegUnityHandler").AddComponent<FFmpegUnityHandler>();
            });
        }

        /// <summary>Points the game's video-site and media-proxy settings at a server (the stand-in).</summary>
        public static void PointAtVideoSite(string root)
        {
            PlayerPrefs.SetString("VideoSiteSearchUrl", root + "results?search_query=");
            PlayerPrefs.SetString("VideoSiteThumbnailUrl", root + "vi/");
            PlayerPrefs.SetString("VideoSiteWatchUrl", root + "watch?v=");
            PlayerPrefs.SetString("MediaProxyUrl", root + "proxy/");
        }
    }
}
