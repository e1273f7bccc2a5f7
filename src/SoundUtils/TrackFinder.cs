/*
 * Holds the list of audio tracks found on the device. FindTracks always takes the Android path: a
 * Java plugin called with the current activity returns a flat string array, read four strings per
 * track into AudioTrackInfo objects and sorted by title. Any exception on the way is logged and
 * leaves an empty list. FindTracks_Windows instead fills 100 entries with random strings and
 * overwrites the first five with fixed local files and tags.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace SoundUtils
{
    public static class TrackFinder
    {
        private static AudioTrackInfo[] _tracksData;

        /// <summary>
        /// Null until one of the Find methods has run.
        /// </summary>
        public static AudioTrackInfo[] TracksData => _tracksData;

        public static void FindTracks()
        {
            FindTracks_Android();
        }

        public static void FindTracks_Windows()
        {
            _tracksData = new AudioTrackInfo[100];
            for (int i = 0; i < _tracksData.Length; i++)
            {
                _tracksData[i] = new AudioTrackInfo(
                                    UnityEngine.Random.value.ToString(),
                                    UnityEngine.Random.value.ToString(),
                                    UnityEngine.Random.value.ToString(),
                                    "100");
            }

            _tracksData[0] = new AudioTrackInfo(
                "E:\\Data\\Music\\Electronic\\Music_electronic_0\\Avicii - Hope There's Someone.mp3",
                "Avicii",
                "Hope There's Someone",
                "215000");
            
             _tracksData[1] = new AudioTrackInfo(
                                "E:\\Data\\Music\\Electronic\\Music_electronic_0\\Infectious - Tobu.mp3",
                                "Tobu",
                                "Infectious",
                                "215000");
                            
             _tracksData[2] = new AudioTrackInfo(
                                "E:\\Data\\Music\\Electronic\\Music_electronic_1\\Marshvll - Find You.mp3",
                                "find",
                                "YOU",
                                "215000");
             
             _tracksData[3] = new AudioTrackInfo(
                "C:\\Users\\User\\Desktop\\input.mp3",
                "TEST",
                "TEST",
                "215000");
             
             _tracksData[4] = new AudioTrackInfo(
                "E:\\Data\\Music\\Electronic\\Music_electronic_3\\TENVEY - Oceans.mp3",
                "TENVEY",
                "Oceans",
                "215000");
        }

        public static void FindTracks_Android()
        {
                try
                {
                    using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    using (AndroidJavaObject currActivityObj = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    using (AndroidJavaClass audioFinder =
                        new AndroidJavaClass("com.unityplugins.androidplugins.audiohelper.AudioFinder"))
                    {
                        string[] finds = audioFinder.CallStatic<string[]>("parseAllAudio", currActivityObj);

                        List<AudioTrackInfo> tracks = new List<AudioTrackInfo>();

                        // Each group of four consecutive strings forms one track; with 10 strings,
                        // i = 8 reads index 11, throws IndexOutOfRangeException and lands in the
                        // catch below.
                        for (int i = 0; i < finds.Length; i += 4)
                        {
                            AudioTrackInfo track = new AudioTrackInfo(finds[i+0], finds[i + 1], finds[i+2], finds[i + 3]);

                            
                            tracks.Add(track);

                        }

                        _tracksData = tracks.ToArray();
                        // string.CompareTo compares by the current culture; a null title throws
                        // and is handled by the catch.
                        Array.Sort<AudioTrackInfo>(_tracksData, (x, y) => x.title.CompareTo(y.title));
                    }
                }catch (Exception e)
                {
                    Debug.LogError(e);
                    // After any failure, including a failed plugin call or a null result, the list
                    // is an empty array rather than null.
                    _tracksData = new AudioTrackInfo[0];
                }
        }
    }
}
