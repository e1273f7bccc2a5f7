/*
 * On Awake, copies each file listed in Tracks from StreamingAssets/Music into the user's Music
 * folder, skipping missing sources and files already there. It records that folder as MyMusicPath,
 * which BrowseLocalTrackUI opens when no saved folder exists.
 */
using MusicRacer;
using System.IO;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class EmbeddedSound : SingletonMonoBeh<EmbeddedSound>
    {
        public string[] Tracks;
        public string MyMusicPath { get; private set; }
        private string streamingAssetsPath;
        private void Awake()
        {
            streamingAssetsPath = Application.streamingAssetsPath + "/Music";
            MyMusicPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            if (Tracks != null)
                for (int i = 0; i < Tracks.Length; i++)
                {
                    var sourceFilePath = streamingAssetsPath + "/" + Tracks[i];
                    var destFilePath = MyMusicPath + "/" + Tracks[i];
                    // File.Copy without an overwrite flag throws when the target exists, so this
                    // check also keeps existing copies as they are.
                    if (File.Exists(sourceFilePath) && (!File.Exists(destFilePath)))
                    {
                        File.Copy(sourceFilePath, destFilePath);
                    }
                }
        }
    }
}
