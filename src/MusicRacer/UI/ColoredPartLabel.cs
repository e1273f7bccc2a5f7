/*
 * World-space label that sits on AnchorTarget and copies the camera's rotation, with an arrow
 * stretched toward ArrowTarget. Show and Hide scale the label through TransformScaler.
 */
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Characters;
using MusicRacer.Effects;

using MusicRacer;
using MusicRacer.PlayerInfo;

namespace MusicRacer.UI
{
    public class ColoredPartLabel : MonoBehaviour
    {
        public Transform AnchorTarget;
        public Transform ArrowTarget;

        [SerializeField]
        Transform arrow;

        TransformScaler scaler;

        Camera cam;

        public void Show()
        {
            scaler.ToMax();
        }
        public void Hide()
        {
            scaler.ToMin();
        }

        private void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            // Uses the parent Canvas's worldCamera, so the label must sit under a Canvas that has
            // one.
            cam = canvas.worldCamera;

            scaler = GetComponent<TransformScaler>();
        }
        // Update is called once per frame
        void Update()
        {
            if (AnchorTarget != null && ArrowTarget != null)
            {
                transform.position = AnchorTarget.position;
                transform.rotation = cam.transform.rotation;

                // The arrow's z scale equals the distance to the target, e.g. a target 4 units
                // away gives z = 4.
                var forward = ArrowTarget.position - arrow.transform.position;
                arrow.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
                var localScale = arrow.localScale;
                localScale.z = forward.magnitude;
                arrow.localScale = localScale;
            }
        }
    }
}
