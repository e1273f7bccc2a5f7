// Replacement for the Java class com.unity3d.player.UnityPlayer, reached through AndroidJavaClass:
// only its currentActivity, the app's activity that the game's plugins take.
namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static readonly UnityPlayerActivity currentActivity = new UnityPlayerActivity();
    }

    public class UnityPlayerActivity { }
}
