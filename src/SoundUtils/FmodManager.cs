using System;
using UnityEngine;

namespace SoundUtils
{
    /// <summary>
    /// The game's one FMOD system, created on first use.
    /// </summary>
    public static class FmodManager
    {
        public static FMOD.System fmodSystem;

        static FmodManager()
        {
            FMOD.Factory.System_Create(out fmodSystem);
            fmodSystem.init(32, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
        }

        /// <summary>
        /// Opens the file for playback and for reading its PCM data (the analyser reads it before
        /// the level plays it). Returns null when FMOD cannot open it.
        /// </summary>
        public static FMOD.Sound CreateSound(string path)
        {
            FMOD.Sound sound;
            var result = fmodSystem.createSound(path, FMOD.MODE.OPENONLY | FMOD.MODE.ACCURATETIME | FMOD.MODE.LOOP_OFF, out sound);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("FMOD could not open " + path + ": " + result);
            }
            return sound;
        }
    }
}
