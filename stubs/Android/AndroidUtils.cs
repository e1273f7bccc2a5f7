// Replacements for the game's Android plugin classes in com.unityplugins.androidplugins.androidutilslib,
// reached through AndroidJavaClass: the vibrator prints each vibration, and GetTotalRAM returns
// this machine's memory.
using System;
using UnityEngine;

namespace com.unityplugins.androidplugins.androidutilslib
{
    public static class VibratorUtils
    {
        public static void Init(AndroidJavaObject activity) { }
        public static void Vibrate(int milliseconds) => EngineHost.Output("vibrate: " + milliseconds + " ms");
    }

    public static class AndroidUtilsClass
    {
        public static long GetTotalRAM(AndroidJavaObject activity) => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}
