/*
 * Integration tests that boot the game against a local video site serving audio files written for
 * each test, then drive the video search and the pick, download, convert and play path.
 * BootWithVideoSite creates the files, starts the site, boots the game and points its scenes at
 * that site. RunUntil advances the engine clock until a condition holds. Both tests share the
 * static port counter.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using MusicRacer.Logic;
using MusicRacer.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using YouTubeData;

namespace Tests
{
    public class VideoTrackTests
    {
        /// <summary>
        /// Pre-incremented before each site start, so every boot in the same process listens on a
        /// new port: 8191, then 8192.
        /// </summary>
        static int port = 8190;

        static void BootWithVideoSite()
        {
            var videos = TestGame.NewFolder("videos");
            // The 8 here matches what the tests later expect as the length "0:08" and as time_ms
            // "8000".
            TestGame.ClickTrack(Path.Combine(videos, "Night Drive.wav"), 8);
            TestGame.ClickTrack(Path.Combine(videos, "Xilent Boss.wav"), 3);
            // A file whose length can't be read is served as a live stream, with no duration.
            File.WriteAllText(Path.Combine(videos, "Night Air.mp3"), "live");
            VideoSite.Start(videos, ++port);
            TestGame.BootWithTrack(10);
            GameScenes.PointAtVideoSite($"http://127.0.0.1:{port}/");
        }

        static void RunUntil(Func<bool> done)
        {
            // Polls at most 300 steps of 0.1 s (30 engine seconds), then asserts, so a timeout
            // fails the test instead of hanging.
            for (int i = 0; i < 300 && !done(); i++) EngineHost.RunSeconds(0.1f);
            Assert.True(done());
        }

        [Fact]
        public void SearchParsesTheServedPage()
        {
            BootWithVideoSite();
            var search = UnityEngine.Object.FindObjectsOfType<YouTubeSearch>().First();
            YouTubeSearchResult result = null;
            search.OnDataParsed += r => result = r;
            search.RequestSearch("night drive");
            RunUntil(() => result != null);
            var item = Assert.Single(result.Items);
            Assert.Equal("Night Drive", item.Title);
            Assert.Equal("0:08", item.Length);
            Assert.Equal($"http://127.0.0.1:{port}/vi/Night%20Drive.wav/sddefault.jpg", item.ImageURL);

            result = null;
            search.RequestSearch("night");
            RunUntil(() => result != null);
            // "night" matches both Night files but not Xilent Boss. Night Air has an empty length
            // because it is served without a duration.
            Assert.Equal(new[] { "Night Air:", "Night Drive:0:08" }, result.Items.Select(i => i.Title + ":" + i.Length));

            result = null;
            search.RequestSearch("nothing like this");
            RunUntil(() => result != null);
            Assert.Empty(result.Items);

            // The popular page replaces the search page.
            Program.Press("Popular");
            Assert.Null(GameObject.Find("SearchPage"));
            Assert.NotNull(GameObject.Find("PopularPage"));
        }

        [SkippableFact]
        public void PickedVideoIsDownloadedConvertedAndStartsALevel()
        {
            // The test is skipped rather than failed when the ffmpeg binary is absent.
            Skip.If(!File.Exists("/usr/bin/ffmpeg"), "ffmpeg is not installed: apt-get install ffmpeg");
            BootWithVideoSite();
            Program.Type("VideoSearch night");
            RunUntil(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == "Night Drive"));

            // A proxy that can't be reached takes the loading screen down and leaves the menu.
            PlayerPrefs.SetString("MediaProxyUrl", "http://127.0.0.1:1/");
            Program.Pick("Night Drive");
            RunUntil(() => GameObject.Find("LoadingWindow") == null);
            Assert.IsType<StartMenuState>(MainManager.MainStateMachine.State);

            GameScenes.PointAtVideoSite($"http://127.0.0.1:{port}/");
            Program.Pick("Night Drive");
            RunUntil(() => GameObject.Find("LoadingWindow") == null);

            Program.Press("Standard");
            // Half a second of engine time passes before the state is read as a MusicalLevelState.
            EngineHost.RunSeconds(0.5f);
            var state = (MusicalLevelState)MainManager.MainStateMachine.State;
            Assert.Equal("Night Drive", state.trackInfo.title);
            Assert.EndsWith("output.wav", state.trackInfo.path);
            Assert.Equal("8000", state.trackInfo.time_ms);
        }
    }
}
