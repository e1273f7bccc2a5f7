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
        static int port = 8190;

        static void BootWithVideoSite()
        {
            var videos = TestGame.NewFolder("videos");
            TestGame.ClickTrack(Path.Combine(videos, "Night Drive.wav"), 8);
            TestGame.ClickTrack(Path.Combine(videos, "Xilent Boss.wav"), 3);
            VideoSite.Start(videos, ++port);
            TestGame.BootWithTrack(10);
            GameScenes.PointAtVideoSite($"http://127.0.0.1:{port}/");
        }

        static void RunUntil(Func<bool> done)
        {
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
            search.RequestSearch("nothing like this");
            RunUntil(() => result != null);
            Assert.Empty(result.Items);
        }

        [SkippableFact]
        public void PickedVideoIsDownloadedConvertedAndStartsALevel()
        {
            Skip.If(!File.Exists("/usr/bin/ffmpeg"), "ffmpeg is not installed: apt-get install ffmpeg");
            BootWithVideoSite();
            Program.Type("VideoSearch night");
            RunUntil(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == "Night Drive"));
            Program.Pick("Night Drive");
            RunUntil(() => GameObject.Find("LoadingWindow") == null);

            Program.Press("Standard");
            EngineHost.RunSeconds(0.5f);
            var state = (MusicalLevelState)MainManager.MainStateMachine.State;
            Assert.Equal("Night Drive", state.trackInfo.title);
            Assert.EndsWith("output.wav", state.trackInfo.path);
            Assert.Equal("8000", state.trackInfo.time_ms);
        }
    }
}
