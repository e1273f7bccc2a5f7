using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIUtils
{
    /// <summary>
    /// A paged list: as many rows as fit the view's height are made once from the prefab, and the
    /// initializer fills them with the items of the current page. CurrItemIndex is the first item
    /// of that page.
    /// </summary>
    public class PageView : MonoBehaviour
    {
        private readonly List<MonoBehaviour> rows = new List<MonoBehaviour>();
        private Action<MonoBehaviour, int> initializer;
        private int itemsCount;

        public bool IsInitialized { get; private set; }
        public int CurrItemIndex { get; private set; }

        public int ItemsCount
        {
            get { return itemsCount; }
            set
            {
                itemsCount = value;
                MoveTo(CurrItemIndex);
            }
        }

        public void Init(MonoBehaviour prefab, int count, Func<MonoBehaviour> ctor, Action<MonoBehaviour, int> initializer)
        {
            this.initializer = initializer;
            var viewHeight = GetComponent<RectTransform>().sizeDelta.y;
            var rowHeight = prefab.GetComponent<RectTransform>().sizeDelta.y;
            int rowsCount = Mathf.Max(1, Mathf.FloorToInt(viewHeight / rowHeight));
            for (int i = 0; i < rowsCount; i++)
            {
                var row = ctor();
                row.transform.SetParent(transform, false);
                rows.Add(row);
            }
            IsInitialized = true;
            ItemsCount = count;
        }

        /// <summary>Shows the page that holds the item of the given index, clamped to the list.</summary>
        public void MoveTo(int index)
        {
            if (!IsInitialized) return;
            index = Mathf.Clamp(index, 0, Mathf.Max(0, itemsCount - 1));
            CurrItemIndex = index - index % rows.Count;
            for (int i = 0; i < rows.Count; i++)
            {
                int item = CurrItemIndex + i;
                rows[i].gameObject.SetActive(item < itemsCount);
                if (item < itemsCount) initializer(rows[i], item);
            }
        }

        public void MoveNext()
        {
            MoveTo(CurrItemIndex + rows.Count);
        }

        public void MoveBack()
        {
            MoveTo(CurrItemIndex - rows.Count);
        }
    }
}
