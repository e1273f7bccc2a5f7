/*
 * Covers signed-in services: cloud save and load, syncing local data with the cloud, the no-ads
 * purchase and ads. SignedIn boots, waits and requires game-services authentication. Upload pushes
 * a string through GPSCloudSave and asserts on the nullable result, so a save-end callback that
 * reports failure or never fires both fail the test. PlayerStorage.CurrData is shared static
 * state, and tests swap it to stage cloud and local versions.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class OnlineTests
    {
        static void SignedIn()
        {
            TestGame.BootWithTrack(10);
            EngineHost.RunSeconds(1.5f);
            Assert.True(GPGManager.IsAuthenticated);
        }

        static void Upload(string data)
        {
            var save = new GPSCloudSave();
            // Left null unless OnSavingEndEvent fires during SaveToCloud; Assert.True on a null
            // bool? fails.
            bool? saved = null;
            save.OnSavingEndEvent += r => saved = r;
            save.SetDataToSave(data);
            save.SaveToCloud();
            Assert.True(saved);
        }

        [Fact]
        public void CloudSaveAndLoadRoundTripTheSave()
        {
            SignedIn();
            PlayerStorage.CurrData.coins = 77;
            // The fresh account's empty cloud slot leaves the local progress as it is.
            Program.Press("Settings");
            // The fresh account's slot is empty, so Load keeps the local 77 coins and must turn
            // the loader overlay off.
            EngineHost.RunSeconds(0.5f);
            Program.Press("CloudSave/buttons/Load");
            Assert.Equal(77, PlayerStorage.CurrData.coins);
            Assert.False(Object.FindObjectsOfType<UIUtils.CanvasGroupASetter>().Single(s => s.name == "loader").state);
            Upload(PlayerStorage.GetSerializedData());

            // Local coins drop to 5, while loading straight from the cloud must still return the
            // uploaded 77.
            PlayerStorage.CurrData.coins = 5;
            string loaded = null;
            var load = new GPSCloudLoad();
            load.OnLoadingEndEvent += d => loaded = d;
            load.LoadFromCloud();
            Assert.Equal(77, PlayerStorage.GetDeserializedData(loaded).coins);

            // The cloud-save row does the same through its buttons.
            Program.Press("CloudSave/buttons/Load");
            // The Load button then brings the 77 back into the local data.
            Assert.Equal(77, PlayerStorage.CurrData.coins);
        }

        [Fact]
        public void SyncKeepsTheRicherCoinsAndUnitesUnlocks()
        {
            SignedIn();
            var cloud = new PlayerData { coins = 120, noAds = true };
            cloud.unlockedCharacters.Add("Car_Phantom");
            cloud.favTracks.Add("/cloud.mp3", "");
            var local = PlayerStorage.CurrData;
            local.coins = 80;
            local.favTracks.Add("/local.mp3", "");
            // keep is the local object itself; swapping CurrData to the cloud copy lets
            // GetSerializedData upload it, and CurrData is then set back.
            var keep = PlayerStorage.CurrData;
            PlayerStorage.CurrData = cloud;
            Upload(PlayerStorage.GetSerializedData());
            PlayerStorage.CurrData = keep;

            string ended = null;
            System.Action<string> onEnd = s => ended = s;
            // The handler is removed after the sync because OnSyncEnd is static and would
            // otherwise outlive this test.
            GPGAutoCloudSaving.OnSyncEnd += onEnd;
            GPGAutoCloudSaving.SyncWithCloud();
            GPGAutoCloudSaving.OnSyncEnd -= onEnd;
            Assert.NotNull(ended);

            var merged = PlayerStorage.CurrData;
            // Coins take the larger value (120 over 80), unlocked cars are the union, favourites
            // follow the local data only, and noAds comes from the cloud.
            Assert.Equal(120, merged.coins);
            Assert.Contains("Car_Phantom", merged.unlockedCharacters);
            Assert.Contains("Car_Default", merged.unlockedCharacters);
            Assert.True(merged.favTracks.ContainsKey("/local.mp3"));
            Assert.False(merged.favTracks.ContainsKey("/cloud.mp3"));
            Assert.True(merged.noAds);
        }

        [Fact]
        public void NoAdsPurchaseChangesDataOnlyWhenPaid()
        {
            SignedIn();
            IAPManager.instance.BuyNoAds();
            // Without a completed purchase noAds stays false; after CompleteNextPurchase it turns
            // true and survives a reload of CurrData.
            Assert.False(PlayerStorage.CurrData.noAds);

            StoreStandIn.CompleteNextPurchase();
            IAPManager.instance.BuyNoAds();
            Assert.True(PlayerStorage.CurrData.noAds);
            PlayerStorage.CurrData = null;
            Assert.True(PlayerStorage.CurrData.noAds);
        }

        [Fact]
        public void RewardedAdPaysItsRewardOnceAndNoAdsStopsOtherAds()
        {
            SignedIn();
            var output = new List<string>();
            EngineHost.Output = output.Add;
            Program.Press("FreeCoins");
            // One rewarded ad pays 100, and a second finished callback must not pay again.
            Assert.Equal(100, PlayerStorage.CurrData.coins);
            AppodealAdManager.Instance.onRewardedVideoFinished(1, "reward");
            Assert.Equal(100, PlayerStorage.CurrData.coins);

            PlayerStorage.CurrData.noAds = true;
            AppodealAdManager.TryShowRewardedVideo(50);
            AppodealAdManager.TryShowInterstitial();
            Assert.Equal(100, PlayerStorage.CurrData.coins);
            // Exactly one "ads:" line appears over the whole test, so once noAds is set neither
            // the rewarded ad nor the interstitial shows anything.
            Assert.Single(output, l => l.StartsWith("ads:"));
        }
    }
}
