/*
 * Base for content detectors: subclasses find level content and call Invoke_OnDetect, which raises
 * OnDetectEvent; with no subscribers the call does nothing.
 */
using MusicRacer.LevelModules.LevelContents;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class LevelContentDetector : MonoBehaviour
    {
        public event System.Action<LevelContentObj> OnDetectEvent;

        public LevelContentManager ContentManager { get; set; }

        protected void Invoke_OnDetect(LevelContentObj obj)
        {
            OnDetectEvent?.Invoke(obj);
        }

        protected virtual void Awake() { }
        protected virtual void Update() { }
    }
}
