/*
 * Exercises the start menu: track list paging, search and favourites, buying and selecting a car
 * in the gallery, colour picking, and starting a level from a chosen track and mode. Boot writes
 * six click tracks named Alpha to Foxtrot unless it is given a music folder. It returns that
 * folder, so a second Boot on the same data and music shows what persists across starts. Rows
 * reads only visible track titles, so list checks see just the current page and filter.
 */
using System.IO;
using System.Linq;
using Host;
using MusicRacer.Effects;
using MusicRacer.Logic;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using MusicRacer.UI;
using UIUtils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// A new data folder is made unless one is passed in; passing both folders reproduces an
        /// earlier start.
        /// </summary>
        static string Boot(string data = null, string music = null)
        {
            if (music == null)
            {
                music = TestGame.NewFolder("music");
                foreach (var name in new[] { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot" })
                    TestGame.ClickTrack(Path.Combine(music, name + ".wav"), 10);
            }
            GameScenes.Boot(data ?? TestGame.NewFolder("data"), music);
            EngineHost.RunSeconds(1.5f);
            return music;
        }

        /// <summary>
        /// Only active and enabled "title" texts count, so rows hidden on another page or filtered
        /// out are left out.
        /// </summary>
        static string[] Rows() => Object.FindObjectsOfType<Text>().Where(t => t.name == "title" && t.isActiveAndEnabled).Select(t => t.text).ToArray();

        [Fact]
        public void TrackListPagesSearchesAndKeepsFavourites()
        {
            var data = TestGame.NewFolder("data");
            var music = Boot(data);
            // Six tracks fill pages of five: the first page ends at Echo, and NextPage shows only
            // Foxtrot.
            Assert.Equal(new[] { "Alpha", "Bravo", "Charlie", "Delta", "Echo" }, Rows());
            Program.Press("NextPage");
            Assert.Equal(new[] { "Foxtrot" }, Rows());

            Program.Type("Search ch");
            // Search matches substrings regardless of case: "ch" finds "Charlie" through "Ch" and
            // "Echo" through "ch".
            Assert.Equal(new[] { "Charlie", "Echo" }, Rows());
            var echo = Object.FindObjectsOfType<TrackListElem>().First(e => e.Data.title == "Echo");
            // The Fav button's onClick is invoked directly, and the element's favImg state must
            // turn on.
            echo.GetComponentsInChildren<Button>().First(b => b.name == "Fav").onClick.Invoke();
            Assert.True(echo.favImg.state);
            // An empty search brings back the full first page.
            Program.Type("Search");
            Assert.Equal(new[] { "Alpha", "Bravo", "Charlie", "Delta", "Echo" }, Rows());

            Boot(data, music);
            Program.Press("Favourites");
            // After a reboot, Favourites filters to the one starred track, and pressing it again
            // shows the first page of five.
            Assert.Equal(new[] { "Echo" }, Rows());
            Program.Press("Favourites");
            Assert.Equal(5, Rows().Length);
        }

        [Fact]
        public void GalleryBuysAndSelectsACarThatTheNextStartKeeps()
        {
            var data = TestGame.NewFolder("data");
            var music = Boot(data);
            Program.Press("Next");
            // With no coins, buying the second character fails and the Buy button stays.
            Program.Press("Buy");
            Assert.False(PlayerStore.Instance.CheckCharacter(GameScenes.Characters[1]));
            Assert.NotNull(GameObject.Find("Buy"));

            PlayerStorage.CurrData.coins = 350;
            Program.Press("Buy");
            // 350 coins leave 50 after the purchase, and the Buy button disappears once the car is
            // owned.
            Assert.Equal(50, PlayerStorage.CurrData.coins);
            Assert.Null(GameObject.Find("Buy"));
            Program.Press("Select");

            Boot(data, music);
            // After a reboot, the selected car and the remaining coins are both kept, and a Free
            // start uses Cars[1] as its prefab.
            Assert.Equal("Phantom", GameObject.Find("characterNameLabel").GetComponent<Text>().text);
            Assert.Equal(50, PlayerStorage.CurrData.coins);
            Program.Pick("Alpha");
            Program.Press("Free");
            EngineHost.RunSeconds(0.5f);
            var state = (MusicalLevelState)MainManager.MainStateMachine.State;
            Assert.Same(GameScenes.Cars[1], state.character_prefab);
        }

        [Fact]
        public void PickedColourPaintsTheCarAndComesBackWithIt()
        {
            Boot();
            var car = () => Object.FindObjectOfType<CarColorSetter>();
            Program.Press("BodyColor");
            EngineHost.RunSeconds(0.2f);
            Program.Press("Red");
            // Red is stored as the RGBA hex "FF0000FF" under Car_Default_bodyColor, and the first
            // body's renderer turns red.
            Assert.Equal("FF0000FF", PlayerStorage.CurrData.charactersInfo["Car_Default_bodyColor"]);
            Assert.Equal(Color.red, car().Bodies[0].MeshRendererColorSetter.Color);

            Program.Press("Next");
            EngineHost.RunSeconds(0.5f);
            var picker = Object.FindObjectsOfType<ColorPickerSimple>().First(p => p.name == "bodyPicker");
            // Green is set on the next car's picker; going back to the default car must show its
            // saved red again.
            picker.SetColorFromHex("00FF00FF");
            Program.Press("Prev");
            Assert.Equal(Color.red, picker.Color);
        }

        [Fact]
        public void ChosenTrackAndModeStartAnUnlockedLevelWithThatTrack()
        {
            Boot();
            Program.Pick("Charlie");
            Program.Press("Hard");
            EngineHost.RunSeconds(0.5f);
            var state = (MusicalLevelState)MainManager.MainStateMachine.State;
            Assert.Equal("Charlie", state.trackInfo.title);
            // The mode reaches the level as the LevelArgs entry "LevelMode_Hard", and the level
            // scene must be unlocked and loaded.
            Assert.Equal("LevelMode_Hard", state.LevelArgs["LevelMode"]);
            Assert.Contains(state.sceneName, PlayerStorage.CurrData.unlockedLevels);
            Assert.Same(GameScenes.Cars[0], state.character_prefab);
            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(state.sceneName).isLoaded);
        }
    }
}
