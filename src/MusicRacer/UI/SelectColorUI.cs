/*
 * Lets the player recolor the body and wheel disks of the car currently shown in the character
 * gallery. Two labels follow the car every frame and open one of two color pickers. Each picker
 * change recolors the live car through its CarColorSetter and stores both picker colors in
 * PlayerStorage under keys made from the gallery item's itemName. Moving the gallery reloads both
 * pickers from storage and closes the labels.
 */
using MusicRacer.UI;
using UIUtils;
using MusicRacer.PlayerInfo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MusicRacer.UI
{
    public class SelectColorUI : MonoBehaviour
    {
        [SerializeField]
        private StartMenuUIModule uiModule;
        [SerializeField]
        private ColoredPartLabel bodyLabel;
        [SerializeField]
        private ColoredPartLabel disksLabel;

        [SerializeField]
        private Transform bodyAnchorTarget;
        [SerializeField]
        private Transform disksAnchorTarget;

        [SerializeField]
        private ColorPickerSimple bodyColorPicker;
        [SerializeField]
        private ColorPickerSimple diskColorPicker;

        private bool isShown;
        private CharactersGallery gallery;


        public void ShowLabels()
        {
            bodyLabel.Show();
            disksLabel.Show();
            isShown = true;
        }
        public void HideLabels()
        {
            bodyLabel.Hide();
            disksLabel.Hide();
            HideAllPickers();
            isShown = false;
        }
        public void ToggleLabels()
        {
            if (isShown)
                HideLabels();
            else ShowLabels();
        }
        public void ShowPickerForBody()
        {
            // The other picker closes at once while this one appears 0.1 s later; the stored color
            // is loaded immediately, before the picker shows.
            diskColorPicker.Hide();
            StartCoroutine(ShowPickerForBodyDelayed());

            UpdateBodyPicker();
        }
        public void ShowPickerForDisks()
        {
            bodyColorPicker.Hide();
            StartCoroutine(ShowPickerForDisksDelayed());

            UpdateDisksPicker();
        }
        public void HideAllPickers()
        {
            bodyColorPicker.Hide();
            diskColorPicker.Hide();
        }

        private void SaveColors()
        {
            // Both keys are written on every change, so the picker that wasn't touched also has
            // its current color stored.
            var curr_car = gallery.items[gallery.CurrentIndex];
            var info = PlayerStorage.CurrData.charactersInfo;
            var bodyKey = curr_car.PriceItemObj.itemName + "_bodyColor";
            var disksKey = curr_car.PriceItemObj.itemName + "_diskColor";

            // Updates an existing entry or adds a new one, since Dictionary.Add throws on a key
            // already present. Values are RGBA hex without '#', pure red being FF0000FF, which
            // CarColorSetter reads back by prefixing '#'.
            if (info.ContainsKey(bodyKey))
                info[bodyKey] = ColorUtility.ToHtmlStringRGBA(bodyColorPicker.Color);
            else info.Add(bodyKey, ColorUtility.ToHtmlStringRGBA(bodyColorPicker.Color));
            if (info.ContainsKey(disksKey))
                info[disksKey] = ColorUtility.ToHtmlStringRGBA(diskColorPicker.Color);
            else info.Add(disksKey, ColorUtility.ToHtmlStringRGBA(diskColorPicker.Color));

            PlayerStorage.SaveLocal();
        }

        private IEnumerator ShowPickerForBodyDelayed()
        {
            yield return new WaitForSeconds(0.1f);

            bodyColorPicker.Show();
        }
        private IEnumerator ShowPickerForDisksDelayed()
        {
            yield return new WaitForSeconds(0.1f);

            diskColorPicker.Show();
        }

        private void UpdateBodyPicker()
        {
            var curr_car = gallery.items[gallery.CurrentIndex];

            var key = curr_car.PriceItemObj.itemName + "_bodyColor";
            string hex;
            // With no stored entry the picker keeps the color it already held, such as the
            // previous car's.
            if (PlayerStorage.CurrData.charactersInfo.TryGetValue(key, out hex))
            {
                bodyColorPicker.SetColorFromHex(hex);
            }
        }
        private void UpdateDisksPicker()
        {
            var curr_car = gallery.items[gallery.CurrentIndex];

            var key = curr_car.PriceItemObj.itemName + "_diskColor";
            string hex;
            if (PlayerStorage.CurrData.charactersInfo.TryGetValue(key, out hex))
            {
                diskColorPicker.SetColorFromHex(hex);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Subscriptions are made once here; gallery is also read on every Update through
            // MoveColorLabels, and Start runs before the first Update.
            gallery = uiModule.selectCharacterUI.CharacterGallery;
            gallery.OnGalleryMovedEvent += OnGalleryMoved;
            bodyColorPicker.OnColorChanged += OnBodyColorChanged;
            diskColorPicker.OnColorChanged += OnDiskColorChanged;

            // Loads the current car's saved colors into the pickers before either is shown.
            UpdateBodyPicker();
            UpdateDisksPicker();
        }

        // Update is called once per frame
        void Update()
        {
            MoveColorLabels();
        }

        private void OnBodyColorChanged(Color color)
        {
            int currIndex = gallery.CurrentIndex;
            var curr_car = gallery.items[currIndex];
            // Recolors the car instance on display right away, then saves both colors.
            curr_car.Character_current.GetComponent<Effects.CarColorSetter>().SetBodyColor(color);

            SaveColors();
        }
        private void OnDiskColorChanged(Color color)
        {
            int currIndex = gallery.CurrentIndex;
            var curr_car = gallery.items[currIndex];
            curr_car.Character_current.GetComponent<Effects.CarColorSetter>().SetDisksColor(color);

            SaveColors();
        }
        private void OnGalleryMoved()
        {
            UpdateBodyPicker();
            UpdateDisksPicker();

            // Pickers are refreshed whether or not the labels are open; open labels are closed
            // together with both pickers.
            if (isShown)
                HideLabels();
        }
        private void MoveColorLabels()
        {
            int currIndex = gallery.CurrentIndex;
            var curr_car = gallery.items[currIndex];

            if (curr_car != null)
            {
                var carColorSetter = curr_car.Character_current.GetComponent<Effects.CarColorSetter>();
                if (carColorSetter != null)
                {
                    // Bodies and Disks are read only after the setter's Start has filled them,
                    // which IsInitialized signals; until then the labels keep their previous
                    // targets.
                    if (carColorSetter.IsInitialized)
                    {
                        if (carColorSetter.Bodies != null && carColorSetter.Bodies.Length > 0)
                        {
                            var bodyTarget = carColorSetter.Bodies[0];
                            if (bodyTarget != null)
                            {
                                // The body label hangs from a fixed scene anchor and points its
                                // arrow at the first body part.
                                bodyLabel.AnchorTarget = bodyAnchorTarget;
                                bodyLabel.ArrowTarget = bodyTarget.transform;
                            }
                        }
                        else bodyLabel.Hide();
                        


                        if (carColorSetter.Disks != null && carColorSetter.Disks.Length > 0)
                        {
                            var disksTarget = carColorSetter.Disks[0];
                            if (disksTarget != null)
                            {
                                // The disk anchor is rebuilt each frame beside the first disk: one
                                // unit outward along the model's right axis on the disk's side,
                                // one up vector higher, and one unit toward the car's middle
                                // lengthwise. For a disk at local (0.8, 0, 1.2) both signs are +1,
                                // so the anchor moves right, up and backward. Mathf.Sign gives +1
                                // for 0, so a centred disk counts as right and front.
                                Vector3 local_tr = curr_car.Character_current.modelContainer.transform.InverseTransformPoint(disksTarget.transform.position);
                                disksAnchorTarget.position = disksTarget.transform.position;
                                disksAnchorTarget.position += curr_car.Character_current.modelContainer.transform.right * Mathf.Sign(local_tr.x) * 1f;
                                disksAnchorTarget.position += curr_car.Character_current.modelContainer.up;
                                disksAnchorTarget.position += (-curr_car.Character_current.modelContainer.transform.forward) * Mathf.Sign(local_tr.z) * 1f;

                                disksLabel.AnchorTarget = disksAnchorTarget;
                                disksLabel.ArrowTarget = carColorSetter.Disks[0].transform;
                            }
                        }
                        else disksLabel.Hide();
                    }
                }
                else
                {
                    // A car without a CarColorSetter shows no labels; this check repeats every
                    // frame.
                    bodyLabel.Hide();
                    disksLabel.Hide();
                }
            }

        }
    }
}
