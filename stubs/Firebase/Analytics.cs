// Stand-in for the Firebase Analytics SDK (namespace Firebase.Analytics): each event is printed.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => EngineHost.Print("analytics: " + name);
    }
}
