// Stand-in for the Lean Localization plugin (namespace Lean.Localization): keeps the current language.
namespace Lean.Localization
{
    public class LeanLocalization : UnityEngine.MonoBehaviour
    {
        public static string CurrentLanguage { get; set; } = "English";
    }
}
