using UnityEngine;

/// <summary>
/// The game's analytics hook: logs how each level ends. A singleton of the first scene.
/// </summary>
public class FirebaseController : MonoBehaviour
{
    public static FirebaseController instance;

    void Awake()
    {
        instance = this;
    }

    public void Win()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent("level_win");
    }

    public void Fail()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent("level_fail");
    }
}
