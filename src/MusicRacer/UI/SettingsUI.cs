/*
 * Shows and hides a settings panel by fading its CanvasGroup. Each toggle puts a new MenuState
 * holding the target alpha into a private state machine, and that state moves the alpha toward its
 * target on every frame. A null state means the panel is fully hidden and inactive.
 */
using MusicRacer.Managers;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI
{
    public class SettingsUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup group = default;
        [SerializeField] private float lerpSpeed = default;

        private StateMachine menuStateMachine;

        public void ToggleMenu()
        {
            if (menuStateMachine.State == null)
            {
                ShowMenu();
                return;
            }

            // A MenuState still exists mid-fade, so toggling then reverses the fade from the
            // current alpha.
            var curState = (MenuState)menuStateMachine.State;
            if (curState.targetAlpha == 0f)
            {
                ShowMenu();
            }
            else if (curState.targetAlpha == 1f)
            {
                HideMenu();
            }
        }

        void ShowMenu()
        {
            // The object is activated before the fade-in, since a fade-out leaves it inactive.
            group.gameObject.SetActive(true);
            menuStateMachine.State = new MenuState(group, 1f, lerpSpeed);
        }

        void HideMenu()
        {
            menuStateMachine.State = new MenuState(group, 0f, lerpSpeed);
        }

        private void Awake()
        {
            menuStateMachine = new StateMachine();
        }

        private void Start()
        {
            group.alpha = 0f;
        }

        private void Update()
        {
            menuStateMachine.UpdateMachine();
        }

        private class MenuState : IState
        {
            public CanvasGroup group;
            public float targetAlpha;
            public float lerpSpeed;

            public StateMachine Owner { get; set; }

            public MenuState(CanvasGroup group, float targetAlpha, float lerpSpeed)
            {
                this.group = group;
                this.targetAlpha = targetAlpha;
                this.lerpSpeed = lerpSpeed;
            }

            public void Enter()
            {

            }

            public int Exit()
            {
                return 0;
            }

            public void UpdateState()
            {
                // Moves a fraction lerpSpeed * deltaTime of the remaining gap each frame; with
                // speed 10 at 0.016 s, alpha goes from 0 to 0.16 and then to about 0.29.
                group.alpha = Mathf.Lerp(group.alpha, targetAlpha, lerpSpeed * Time.deltaTime);

                // Near zero the panel is deactivated and the machine cleared, which ToggleMenu
                // reads as hidden.
                if(group.alpha < 0.015f)
                {
                    group.gameObject.SetActive(false);
                    Owner.State = null;
                }
            }
        }
    }
}
