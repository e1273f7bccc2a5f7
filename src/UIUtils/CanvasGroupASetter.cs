using UnityEngine;

namespace UIUtils
{
    /// <summary>
    /// Fades a CanvasGroup's alpha in while state is on and out while it is off, at speed per
    /// second of real time. A hidden group takes no input.
    /// </summary>
    public class CanvasGroupASetter : MonoBehaviour
    {
        public bool state;
        public float speed = 4f;
        [SerializeField] private CanvasGroup group;

        public void ToMinNow()
        {
            state = false;
            Group().alpha = 0f;
            Apply();
        }

        void Update()
        {
            Group().alpha = Mathf.MoveTowards(group.alpha, state ? 1f : 0f, speed * Time.unscaledDeltaTime);
            Apply();
        }

        void Apply()
        {
            group.interactable = group.blocksRaycasts = state;
        }

        CanvasGroup Group()
        {
            if (group == null) group = GetComponent<CanvasGroup>();
            return group;
        }
    }
}
