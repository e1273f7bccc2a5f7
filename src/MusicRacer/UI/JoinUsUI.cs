/*
 * Opens a fixed web page through Application.OpenURL when the button is clicked.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public class JoinUsUI : MonoBehaviour
    {
        public void OnButtonClick()
        {
            Application.OpenURL("https://vk.com/examplegamepage");
        }
    }
}
