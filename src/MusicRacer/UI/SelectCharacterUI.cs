/*
 * Character-select screen that connects the gallery to PlayerStore. Each gallery move refreshes
 * the name label, cost label and buy/select buttons. Buying attempts the purchase and refreshes;
 * selecting passes the prefab to uiModule and stores the index in PlayerPrefs. Start subscribes to
 * gallery moves first, then moves to the last selected index.
 */
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Characters;
using MusicRacer.Effects;
using MusicRacer;
using MusicRacer.PlayerInfo;
using MusicRacer.Managers;


namespace MusicRacer.UI
{
    public class SelectCharacterUI : MonoBehaviour
    {

        [SerializeField]
        StartMenuUIModule uiModule;

        [SerializeField]
        CharactersGallery characterGallery;
        public CharactersGallery CharacterGallery
        {
            get { return characterGallery; }
        }

        [SerializeField]
        Text characterNameLabel;
        [SerializeField]
        Text costLabel;
        [SerializeField]
        GameObject buyButton;
        [SerializeField]
        GameObject selectButton;

        public void BuyCurrentCharacter()
        {
            int ind = characterGallery.CurrentIndex;
            var store = PlayerStore.Instance;

            // The result is ignored; the refresh that follows shows either outcome.
            store.TryBuyCharacter(characterGallery.items[ind].PriceItemObj);

            UpdateCharacterStoreInfo();
        }

        public void SelectCurrentCharacter()
        {
            int ind = characterGallery.CurrentIndex;
            uiModule.SelectCharacter(characterGallery.items[ind].Character_prefab);
            // This key is read back by MoveToLastSelectedCharacter.
            PlayerPrefs.SetInt("LastSelectedCharacter", ind);
            PlayerPrefs.Save();
        }

        public void MoveToLastSelectedCharacter()
        {
            // Defaults to 0. A stored index that is out of range is clamped by MoveTo.
            int lastSelectedCharacterInd = PlayerPrefs.GetInt("LastSelectedCharacter", 0);

            characterGallery.MoveTo(lastSelectedCharacterInd);
        }




        void Start()
        {
            // Subscribing before the move lets the first MoveTo fill the labels. The gallery's
            // Awake has already run Init by now.
            characterGallery.OnGalleryMovedEvent += UpdateCharacterStoreInfo;

            MoveToLastSelectedCharacter();

        }

        void UpdateCharacterStoreInfo()
        {
            var gallery = characterGallery;
            var ind = gallery.CurrentIndex;
            var priceItem = gallery.items[ind].PriceItemObj;

            var store = PlayerStore.Instance;

            characterNameLabel.text = priceItem.itemAlias;
            if (store.CheckCharacter(priceItem))
            {
                buyButton.SetActive(false);
                selectButton.SetActive(true);
            }
            else
            {
                // The cost label is updated only for items not yet owned.
                costLabel.text = priceItem.cost.ToString();
                buyButton.SetActive(true);
                selectButton.SetActive(false);
            }
        }
    }
}
