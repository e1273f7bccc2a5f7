using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIUtils
{
    /// <summary>
    /// A panel that keeps the pointers that are down on it, in the order they went down. Each
    /// entry is the event system's live data for that pointer, so its delta follows the drag.
    /// </summary>
    public class DragPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public event Action<PointerEventData> OnPointerDownEvent;

        public List<PointerEventData> Pointers { get; } = new List<PointerEventData>();

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!Pointers.Contains(eventData)) Pointers.Add(eventData);
            OnPointerDownEvent?.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Pointers.Remove(eventData);
        }
    }
}
