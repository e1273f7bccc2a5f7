using UnityEngine;

namespace UIUtils
{
    /// <summary>
    /// Eases a CanvasGroup's alpha along a curve: towards 1 while state is on, towards 0 while it
    /// is off, over duration seconds of real time.
    /// </summary>
    public class CanvasGroupASetterCurve : MonoBehaviour
    {
        public bool state;
        public float duration = 0.5f;
        public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [SerializeField] private CanvasGroup group;

        private float progress;

        public void ToMinNow()
        {
            state = false;
            progress = 0f;
            Apply();
        }

        void Update()
        {
            float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
            progress = Mathf.Clamp01(progress + (state ? step : -step));
            Apply();
        }

        void Apply()
        {
            if (group == null) group = GetComponent<CanvasGroup>();
            group.alpha = curve.Evaluate(progress);
        }
    }
}
