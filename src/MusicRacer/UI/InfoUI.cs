/*
 * Writes the player's coin count into the label every frame, so rewards and purchases show at
 * once.
 */
using MusicRacer.PlayerInfo;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class InfoUI : MonoBehaviour
    {
        [SerializeField]
        private Text coinsLabel;

        private void Update()
        {
            coinsLabel.text = "" + PlayerStorage.CurrData.coins;
        }

    }
}
