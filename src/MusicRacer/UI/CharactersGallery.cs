/*
 * Defines the abstract Show/Hide item base and a gallery that displays one item at a time by
 * index. MoveTo hides the current item, clamps and stores the new index, shows that item, raises
 * OnGalleryMovedEvent and toggles the prev/next buttons. Awake gives every item a back-reference
 * to the gallery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Characters;
using MusicRacer.Effects;

using MusicRacer;
using MusicRacer.PlayerInfo;

namespace MusicRacer.UI
{
    [Serializable]
    public abstract class SimpleGalleryItemBase
    {
        public abstract void Show();
        public abstract void Hide();
        virtual public object Data { get; set; }
    }

    public class CharactersGallery : SimpleGallery
    {
        public int CurrentIndex { get; private set; }
        public Action OnGalleryMovedEvent;

        public List<CharacterGalleryItem> items;
        public Transform podium;
        [SerializeField]
        GameObject prevButton;
        [SerializeField]
        GameObject nextButton;

        public int Length
        {
            get
            {
                return items.Count;
            }
        }

        public void Init()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Gallery = this;
            }
        }

        public void MoveNext()
        {
            MoveTo(CurrentIndex + 1);
        }

        public void MoveBack()
        {
            MoveTo(CurrentIndex - 1);
        }

        public void MoveTo(int index)
        {
            // Clamping example: with 3 items, 5 becomes 2 and -1 becomes 0. The list must not be
            // empty, because items[CurrentIndex] is used next.
            int clampedIndex = Mathf.Clamp(index, 0, Length - 1);

            // Runs even when the index does not change, so the same item is hidden and shown
            // again. On the first move, item 0 has no instance and Hide skips it.
            items[CurrentIndex].Hide();
            CurrentIndex = clampedIndex;
            items[CurrentIndex].Show();

            // Raised after CurrentIndex is updated, so listeners read the new index.
            if (OnGalleryMovedEvent != null)
                OnGalleryMovedEvent();


            prevButton.SetActive(CurrentIndex > 0);
            nextButton.SetActive(CurrentIndex < Length - 1);

        }

        private void Awake()
        {
            Init();
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
