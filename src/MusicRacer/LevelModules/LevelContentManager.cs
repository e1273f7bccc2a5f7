/*
 * Holds the level's content objects in one list and links each added object back to this manager.
 */
using MusicRacer.LevelModules.LevelContents;
using SoundUtils;
using System.Collections.Generic;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class LevelContentManager : MonoBehaviour
    {
        public AudioTrackInfo audioTrackInfo;

        public List<LevelContentObj> ContentObjects => contentObjects;
        private List<LevelContentObj> contentObjects = new List<LevelContentObj>();

        public void AddObj(LevelContentObj obj)
        {
            contentObjects.Add(obj);
            // Removal through TryRemoveObj leaves this back-reference in place.
            obj.ContentManager = this;
        }

        public bool TryRemoveObj(LevelContentObj obj)
        {
            return contentObjects.Remove(obj);
        }

    }
}
