using UnityEngine;
using UnityEngine.UI;

namespace UIUtils
{
    /// <summary>Shows an on or off state by the colour of the Image on its object.</summary>
    public class ImageColorSetter : MonoBehaviour
    {
        public Color onColor = Color.white;
        public Color offColor = new Color(1f, 1f, 1f, 0.3f);

        private bool _state;

        public bool state
        {
            get { return _state; }
            set
            {
                _state = value;
                GetComponent<Image>().color = value ? onColor : offColor;
            }
        }
    }
}
