/*
 * Checks that settings rows write PlayerPrefs and show the same values after a restart, that
 * quality choices switch level decoration through QualityDisabler, and that the consent window
 * appears only until it is answered. Restarts reuse the data folder returned by BootWithTrack, so
 * saved choices are read back from it.
 */
using System.Linq;
using Host;
using MusicRacer;
using MusicRacer.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsRowsStoreTheirControlsValues()
        {
            var data = TestGame.BootWithTrack(10);
            Program.Press("Settings");
            EngineHost.RunSeconds(0.5f);
            Program.Set("CameraShake/dropdown Low");
            Program.Set("Vibration/toggle off");
            Program.Press("CameraDistance/More");
            Program.Set("Language/dropdown Russian");
            // Camera shake Low is stored as "ShakeLow", and vibration off is stored as 0.
            Assert.Equal("ShakeLow", PlayerPrefs.GetString("ShakeCurrent"));
            Assert.Equal(0, PlayerPrefs.GetInt("VibrationOn"));

            // The host is shut down before the second boot on the same data, so every row below
            // shows values read back from storage.
            EngineHost.Shutdown();
            TestGame.BootWithTrack(10, data);
            Program.Press("Settings");
            EngineHost.RunSeconds(0.5f);
            Assert.Equal("Low", GameObject.Find("CameraShake").GetComponentInChildren<Dropdown>().captionText.text);
            Assert.False(GameObject.Find("Vibration").GetComponentInChildren<Toggle>().isOn);
            // A single More press leaves the camera distance label at "1.1".
            Assert.Equal("1.1", GameObject.Find("CameraDistance").GetComponentInChildren<Text>().text);
            Assert.Equal("Russian", GameObject.Find("Language").GetComponentInChildren<Dropdown>().captionText.text);

            // In a level, the hit that would vibrate stays silent.
            var vibrations = new System.Collections.Generic.List<string>();
            // Capture starts before the level, and with vibration off the pillar hit must write no
            // "vibrate" line.
            EngineHost.Output = vibrations.Add;
            var logic = TestGame.StartLevel("Legacy", "Standard");
            logic.Judge.OnDetected(LevelPlayTests.Content<MusicRacer.LevelModules.LevelContents.Pillar>(logic, "pillar_prefab"));
            Assert.DoesNotContain(vibrations, l => l.StartsWith("vibrate"));
        }

        [Fact]
        public void QualityChoiceTurnsTheLevelsDecorationOffAndOn()
        {
            TestGame.BootWithTrack(10);
            Program.Press("Settings");
            EngineHost.RunSeconds(0.5f);
            // High is chosen before the level starts, so the level's QualityDisabler object is
            // active and can be found.
            Program.Set("Quality/dropdown High");
            TestGame.StartLevel("Legacy", "Standard");
            EngineHost.RunSeconds(0.2f);
            var decoration = Object.FindObjectOfType<QualityDisabler>();
            Assert.NotNull(decoration);

            QualityManager.SetQuality("QualityMinimal");
            // QualityMinimal turns the decoration off and is stored as QualityCurrent;
            // QualityMedium turns it back on.
            Assert.False(decoration.gameObject.activeSelf);
            Assert.Equal("QualityMinimal", PlayerPrefs.GetString("QualityCurrent"));
            QualityManager.SetQuality("QualityMedium");
            Assert.True(decoration.gameObject.activeSelf);
        }

        [Fact]
        public void ConsentWindowShowsOnlyUntilItIsAnswered()
        {
            var data = TestGame.BootWithTrack(10);
            Assert.NotNull(GameObject.Find("ConsentWindow"));
            Program.Press("Disagree");
            EngineHost.RunSeconds(1.5f);
            // Answering Disagree closes the window and stores consent as 0; on a reboot with the
            // same data the window stays closed.
            Assert.Null(GameObject.Find("ConsentWindow"));
            Assert.Equal(0, PlayerPrefs.GetInt("GDPR_Consent"));

            TestGame.BootWithTrack(10, data);
            Assert.Null(GameObject.Find("ConsentWindow"));
            Program.Press("Settings");
            EngineHost.RunSeconds(0.5f);
            Program.Set("PersonalizedAds/toggle on");
            // Turning on personalised ads in Settings changes the stored consent to 1.
            Assert.Equal(1, PlayerPrefs.GetInt("GDPR_Consent"));
        }
    }
}
