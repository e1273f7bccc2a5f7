/*
 * Turns horizontal drag movement into torque around Axis on each physics step, and stops adding
 * torque when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace MusicRacer.UI
{
    public class PodiumDrag : MonoBehaviour, IDragHandler, IEndDragHandler {

        public Vector3 Axis;
        public Rigidbody Rigidbody;

        Vector2 delta;

        public void OnDrag(PointerEventData eventData)
        {
            // Keeps the last delta until the next drag event, so torque continues each FixedUpdate
            // even while the pointer is still.
            delta = eventData.delta;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            delta = Vector2.zero;
        }

        void FixedUpdate()
        {
            Rigidbody.AddRelativeTorque(Axis * delta.x);
        }
        
    }
}
