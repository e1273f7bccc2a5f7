/*
 * Checks local persistence and the store's purchase rules. The first test changes PlayerData,
 * saves it, reads the raw file to check that level names do not appear in plain text, reboots on
 * the same folder and expects every field back. It then shows that coins are read from a
 * PlayerPrefs copy. The second test walks TryBuyCharacter through too few coins, enough coins and
 * a repeat purchase.
 */
using System.IO;
using Host;
using MusicRacer.PlayerInfo;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayerDataTests
    {
        [Fact]
        public void SaveLocalAndReloadKeepCoinsUnlocksAndDictionaryEntries()
        {
            var dataFolder = TestGame.NewFolder("data");
            GameScenes.Boot(dataFolder, TestGame.NewFolder("music"));
            var data = PlayerStorage.CurrData;
            data.coins = 250;
            data.unlockedLevels.Add("Horizon");
            data.favTracks.Add("/music/a.mp3", "");
            data.charactersInfo["Car_Default_bodyColor"] = "FF0000";
            data.noAds = true;
            PlayerStorage.SaveLocal();

            var file = File.ReadAllText(Path.Combine(dataFolder, "internal", "playerData.data"));
            // "Horizon" must not appear in the raw saved file, even though a reboot restores it.
            Assert.DoesNotContain("Horizon", file);

            GameScenes.Boot(dataFolder, TestGame.NewFolder("music"));
            var loaded = PlayerStorage.CurrData;
            Assert.Equal(250, loaded.coins);
            Assert.Contains("Horizon", loaded.unlockedLevels);
            Assert.True(loaded.favTracks.ContainsKey("/music/a.mp3"));
            Assert.Equal("FF0000", loaded.charactersInfo["Car_Default_bodyColor"]);
            Assert.True(loaded.noAds);

            // The coins copy in PlayerPrefs overrides the file; without it coins fall back to 0.
            PlayerPrefs.DeleteKey("coins");
            // With the coins key deleted, reloading CurrData gives 0 coins, while the unlocked
            // levels still come from the file.
            PlayerStorage.CurrData = null;
            Assert.Equal(0, PlayerStorage.CurrData.coins);
            Assert.Contains("Horizon", PlayerStorage.CurrData.unlockedLevels);
        }

        [Fact]
        public void PurchaseNeedsALockedItemAndEnoughCoins()
        {
            GameScenes.Boot(TestGame.NewFolder("data"), TestGame.NewFolder("music"));
            EngineHost.RunFrame(0.1f);
            var store = PlayerStore.Instance;
            var free = GameScenes.Characters[0];
            var phantom = GameScenes.Characters[1];
            Assert.True(store.CheckCharacter(free));
            Assert.False(store.CheckCharacter(phantom));

            // One coin short: the purchase is refused, and both the coins and the locked state are
            // unchanged.
            PlayerStorage.CurrData.coins = phantom.cost - 1;
            Assert.False(store.TryBuyCharacter(phantom));
            Assert.Equal(phantom.cost - 1, PlayerStorage.CurrData.coins);
            Assert.False(store.CheckCharacter(phantom));

            // cost + 50 leaves exactly 50 after the purchase; a second purchase of the owned car
            // is refused and costs nothing.
            PlayerStorage.CurrData.coins = phantom.cost + 50;
            Assert.True(store.TryBuyCharacter(phantom));
            Assert.Equal(50, PlayerStorage.CurrData.coins);
            Assert.True(store.CheckCharacter(phantom));
            Assert.False(store.TryBuyCharacter(phantom));
            Assert.Equal(50, PlayerStorage.CurrData.coins);
        }
    }
}
