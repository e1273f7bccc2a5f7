using System;
using UnityEngine;

namespace UIUtils
{
    /// <summary>
    /// A colour picker panel: a row of swatch buttons that call Pick. Show and Hide open and close
    /// the panel. Picking raises OnColorChanged; setting the colour from a hex code does not, since
    /// that only shows a stored colour.
    /// </summary>
    public class ColorPickerSimple : MonoBehaviour
    {
        public event Action<Color> OnColorChanged;

        [SerializeField] private GameObject panel;

        public Color Color { get; private set; } = Color.white;

        public void Show()
        {
            panel.SetActive(true);
        }

        public void Hide()
        {
            panel.SetActive(false);
        }

        /// <summary>Takes an RRGGBB or RRGGBBAA code without '#'.</summary>
        public void SetColorFromHex(string hex)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString("#" + hex, out color)) Color = color;
        }

        /// <summary>A swatch's click: the swatch's code in RRGGBB.</summary>
        public void Pick(string hex)
        {
            SetColorFromHex(hex);
            OnColorChanged?.Invoke(Color);
        }
    }
}
