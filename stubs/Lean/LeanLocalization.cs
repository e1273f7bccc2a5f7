// Stand-in for the Lean Localization plugin (namespace Lean.Localization): keeps the current language
// in PlayerPrefs, so that it lasts across launches.
namespace Lean.Localization
{
    public class LeanLocalization : UnityEngine.MonoBehaviour
    {
        const string PrefsKey = "LeanLocalization.CurrentLanguage";

        public static string CurrentLanguage
        {
            get => UnityEngine.PlayerPrefs.GetString(PrefsKey, "English");
            set => UnityEngine.PlayerPrefs.SetString(PrefsKey, value);
        }
    }
}
