/*
 * Holds a car's named part slots, the parts each slot offers and which one is mounted, saves that
 * state per car in PlayerPrefs and spawns mounted parts from Resources prefabs. Start loads saved
 * slot data, binds each slot to its child of elementPositionsHolder by name, then Init mounts
 * every part flagged isSelected and applies stored colors. Menu code steps through parts with
 * NextElement and PreviousElement, which unmount the current part and mount another, and commits
 * with BuyElement or SelectElement, which write isSelected and save. A part counts as mounted when
 * its link holds a spawned transform, while isSelected is the saved choice, so the two can differ
 * until a part is selected.
 */
using System.Collections.Generic;
using System;
using MusicRacer.Managers;
using MusicRacer.Effects;
using UnityEngine.UI;

using UnityEngine;

using MusicRacer.PlayerInfo;

public class CarElementsLoader : MonoBehaviour
{
    /// <summary>
    /// Joined to a part's uniqueName with no separator to form the Resources path, so it keeps its
    /// trailing slash: "UpgradeElements/" plus a part named Rim1 loads "UpgradeElements/Rim1".
    /// </summary>
    [SerializeField]
    private string pathToElementsInResources = "UpgradeElements/";

    /// <summary>
    /// Slot list set up in the Inspector; Load replaces entries by index with saved copies, and
    /// slot names must be unique since every lookup returns the first match.
    /// </summary>
    public List<CarElementsPositionClass> carPositions = new List<CarElementsPositionClass>();

    /// <summary>
    /// Prefix of every PlayerPrefs key Save and Load use, joined to the slot name by a space, so
    /// each car keeps its own saves: car "A" with slot "Wheels" uses key "A Wheels".
    /// </summary>
    public string caruniqueName;

    /// <summary>
    /// Parent whose direct children are looked up by slot name in Start to fill each slot's
    /// positionTransform; a slot with no matching child gets null.
    /// </summary>
    public Transform elementPositionsHolder;

    /// <summary>
    /// Kept in step by ShowGaragePoints and HideGaragePoints.
    /// </summary>
    public bool isGaragePointsActive;

    public Animator garagePoints;

    public int normalsAngle;

    /// <summary>
    /// Raised by InitPosition, NextElement and PreviousElement with the part just mounted, or null
    /// when the slot is left empty; the empty default lambda lets it be invoked with no
    /// subscribers.
    /// </summary>
    public System.Action<CarElementsLoader.CarElementClass> OnElementChanged = (CarElementsLoader.CarElementClass a) => { };

    /// <summary>
    /// One slot. carElements and carLinks are parallel lists where index i of each describes the
    /// same part, and the lookups below loop over one list while indexing the other, so both must
    /// keep the same length and order. canBeNull lets the slot be left empty when cycling.
    /// </summary>
    [Serializable]
    public class CarElementsPositionClass
    {
        public string uniqueName;

        public Transform positionTransform;

        public List<CarElementClass> carElements = new List<CarElementClass>();

        public List<CarObjectLinksClass> carLinks = new List<CarObjectLinksClass>();

        public bool canBeNull;
    }

    /// <summary>
    /// Saved state of one part. colorHashesValue holds hex colors without a leading '#', indexed by
    /// the color slot passed to CarElement.SetColor; a price of 0 makes the part usable without
    /// buying.
    /// </summary>
    [Serializable]
    public class CarElementClass
    {
        public string uniqueName = "";

        public List<string> colorHashesValue = new List<string>();

        public int priceToBuy;

        public bool isPurchased;

        public bool isSelected;
    }

    /// <summary>
    /// Runtime link to a part's spawned object; a non-null initializedElementsTransform is what
    /// marks the part as mounted for the FindActive lookups.
    /// </summary>
    [Serializable]
    public class CarObjectLinksClass
    {
        public Transform initializedElementsTransform;
        public CarElement element;
    }

    /// <summary>
    /// Picks the transform a camera should focus on for a slot. Wheels look under the slot's first
    /// child for FocusPointFIrebase and fall back to that child's second child; other slots use a
    /// FocusPoint child or the slot transform itself. An unknown slot logs an error and returns
    /// null.
    /// </summary>
    public Transform getPresetPrivot(string uniqueName)
    {
        Debug.Log("getPresetPrivot: " + uniqueName);
        for (int j = 0; j < carPositions.Count; j++)
        {
            if (carPositions[j].uniqueName == uniqueName)
            {
                if (uniqueName == "Wheels")
                {
                    Transform result = carPositions[j].positionTransform.GetChild(0).Find("FocusPointFIrebase");
                    if (result == null)
                    {
                        result = carPositions[j].positionTransform.GetChild(0).GetChild(1).transform;
                    }
                    return result;
                }
                else
                {
                    Transform preset = carPositions[j].positionTransform.Find("FocusPoint");
                    if (preset != null) { return preset; }
                    else { return carPositions[j].positionTransform; }
                }
            }
        }
        Debug.LogError("Camera Preset Not Found!");
        return null;
    }


    private void Awake()
    {
    }


    private void Start()
    {
        // Load runs first because it replaces the slot objects; the loop then sets
        // positionTransform on those replaced objects, and Init needs these transforms to parent
        // new parts.
        Load();
        for (int i = 0; i < this.carPositions.Count; i++)
        {
            this.carPositions[i].positionTransform = this.elementPositionsHolder.Find(this.carPositions[i].uniqueName);
        }
        this.Init();
    }


    public void Init()
    {
        // The Car slot's Color entry is never spawned by AddElement; its link is bound here to the
        // first CarElement on this object or its children, and an empty color list is seeded from
        // that object's current colors.
        CarElementsLoader.CarElementClass carElementByUniqueName = this.FindCarElementByUniqueName("Car", "Color");
        CarElementsLoader.CarObjectLinksClass carLinksByUniqueName = this.FindCarLinksByUniqueName("Car", "Color");
        carLinksByUniqueName.element = base.transform.GetComponentInChildren<CarElement>();
        carLinksByUniqueName.initializedElementsTransform = carLinksByUniqueName.element.transform;
        if (carLinksByUniqueName.element != null && (carElementByUniqueName.colorHashesValue == null || carElementByUniqueName.colorHashesValue.Count == 0))
        {
            carElementByUniqueName.colorHashesValue = carLinksByUniqueName.element.GetCurrentColors();
        }

        // Mounts the saved choice per slot: a selected part that is not spawned replaces whatever
        // the slot shows, and in slots that may be empty an unselected spawned part is destroyed.
        // Index j is used in both carElements and carLinks.
        for (int i = 0; i < this.carPositions.Count; i++)
        {
            for (int j = 0; j < this.carPositions[i].carElements.Count; j++)
            {
                if (this.carPositions[i].carElements[j].isSelected)
                {
                    if (this.carPositions[i].carLinks[j].initializedElementsTransform == null)
                    {
                        CarObjectLinksClass activeCarLinksByPosition = FindActiveCarLinksByPosition(this.carPositions[i].uniqueName);
                        if (activeCarLinksByPosition != null)
                        {
                            UnityEngine.Object.Destroy(activeCarLinksByPosition.initializedElementsTransform.gameObject);
                        }

                        this.AddElement(this.carPositions[i].uniqueName, this.carPositions[i].carElements[j].uniqueName);
                    }
                }
                else if (this.carPositions[i].carLinks[j].initializedElementsTransform != null && this.carPositions[i].canBeNull)
                {
                    UnityEngine.Object.Destroy(this.carPositions[i].carLinks[j].initializedElementsTransform.gameObject);
                }
            }
        }


        // Garage point markers follow the menu's flag only when a MainMenuController exists.
        if (MainMenuController.instance != null)
        {
            if (MainMenuController.instance.isGaragePointsActive)
            {
                this.ShowGaragePoints();
            }
            else
            {
                this.HideGaragePoints();
            }
        }

        // Runs last so the stored colors also reach parts spawned above.
        this.RevertColors();
    }

    /// <summary>
    /// Clears a slot and mounts its default: nothing for a slot that may be empty, otherwise its
    /// first part, which must exist. Returns what AddElement gave, so a first part whose prefab
    /// fails yields null while OnElementChanged still receives the part entry.
    /// </summary>
    public CarElementClass InitPosition(string positionName)
    {
        RemoveActiveElementByPosition(positionName);
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        if (position.canBeNull)
        {
            this.OnElementChanged(null);
            return null;
        }
        CarElementClass carElement = this.AddElement(positionName, position.carElements[0].uniqueName);

        this.OnElementChanged(position.carElements[0]);
        return carElement;
    }

    public void NextElement(string positionName)
    {
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        // With nothing mounted, IndexOf(null) gives -1 and the next index is 0, so cycling starts
        // at the first part.
        int index = position.carElements.IndexOf(FindActiveCarElementByPosition(positionName)) + 1;
        // Past the last part, a slot that may be empty goes to -1 (nothing mounted), otherwise it
        // wraps to 0. With 3 parts and index 2 mounted, the next is empty or index 0.
        if (index >= position.carElements.Count)
        {
            if (position.canBeNull)
            {
                index = -1;
            }
            else
            {
                index = 0;
            }
        }
        // Removal comes after the index is found, because it clears the mounted marker that
        // FindActiveCarElementByPosition relies on.
        this.RemoveActiveElementByPosition(positionName);
        if (index != -1)
        {
            this.AddElement(positionName, position.carElements[index].uniqueName);

            this.OnElementChanged(position.carElements[index]);
            return;
        }

        this.OnElementChanged(null);
    }

    public void PreviousElement(string positionName)
    {
        CarElementsPositionClass carPosition = this.FindCarPositionByUniqueName(positionName);
        int index;
        // Nothing mounted counts as -1, so after the decrement -2 selects the last part. With 3
        // parts: from empty go to index 2; from index 0 go to empty if the slot may be empty, else
        // to index 2.
        if (this.FindActiveCarElementByPosition(positionName) == null)
        {
            index = -1;
        }
        else
        {
            index = carPosition.carElements.IndexOf(this.FindActiveCarElementByPosition(positionName));
        }
        index--;
        if (index == -1 && !carPosition.canBeNull)
        {
            index = carPosition.carElements.Count - 1;
        }
        // With an empty part list Count - 1 is also -1, so nothing is mounted and null is
        // reported.
        if (index == -2)
        {
            index = carPosition.carElements.Count - 1;
        }

        this.RemoveActiveElementByPosition(positionName);
        if (index != -1)
        {
            this.AddElement(positionName, carPosition.carElements[index].uniqueName);
            this.OnElementChanged(carPosition.carElements[index]);
            return;
        }
        this.OnElementChanged(null);
    }

    /// <summary>
    /// Activates the marker object before refreshing and animating it; each step is skipped when no
    /// Animator is assigned, though isGaragePointsActive is still set.
    /// </summary>
    public void ShowGaragePoints()
    {
        if (garagePoints != null)
        {
            garagePoints.gameObject.SetActive(true);
        }


        this.isGaragePointsActive = true;

        if (garagePoints != null)
        {
            this.CheckAvaibleGaragePoints();
        }

        if (garagePoints != null)
        {
            this.CheckPointsSpriteAndText();
        }

        if (garagePoints != null)
        {
            garagePoints.SetTrigger("Open");
        }
    }

    /// <summary>
    /// Unlike ShowGaragePoints, leaves the marker object active and only fires the Close trigger
    /// after refreshing the markers.
    /// </summary>
    public void HideGaragePoints()
    {
        this.isGaragePointsActive = false;

        if (garagePoints != null)
        {
            this.CheckAvaibleGaragePoints();
        }

        if (garagePoints != null)
        {
            garagePoints.SetTrigger("Close");
        }
    }

    /// <summary>
    /// Every child of garagePoints must have a child chain 0/0 holding an Image and a further child
    /// 0 holding a Text, or the loop throws. The icon follows the menu's points mode and a label
    /// reading CAR COLOR is renamed. Nothing happens without a MainMenuController.
    /// </summary>
    private void CheckPointsSpriteAndText() 
    {
        if (MainMenuController.instance == null) { return; }
        for (int i = 0; i < garagePoints.transform.childCount; i++)
        {
            if (MainMenuController.instance.pointsMode == MainMenuController.PointsModeEnum.Uppgrades)
            {
              
                garagePoints.transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>().sprite = MainMenuController.instance.upgradesSprite;
            }
            else
            {
               
                garagePoints.transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>().sprite = MainMenuController.instance.colorsSprite;
            }

            //name change
            if (garagePoints.transform.GetChild(i).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text == "CAR COLOR")
            {
                garagePoints.transform.GetChild(i).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = "CAR BODY COLORS";
            }
        }
    }


    /// <summary>
    /// Shows or hides the first child of each named marker under garagePoints. Wheels, Spoilers and
    /// Bampers markers show when their slot offers parts, and CarColorPoint shows only in Colors
    /// mode. Each marker has its own try with an empty catch, so a missing marker or a missing
    /// MainMenuController stops only that block.
    /// </summary>
    public void CheckAvaibleGaragePoints() 
    {

     

        CarElementsPositionClass carWheels = FindCarPositionByUniqueName("Wheels");

        try
        {
            if (carWheels != null)
            {
                if (carWheels.carElements.Count > 0)
                {
                    garagePoints.transform.Find("WheelsPoint").GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    garagePoints.transform.Find("WheelsPoint").GetChild(0).gameObject.SetActive(false);
                }
            }
            else { garagePoints.transform.Find("WheelsPoint").GetChild(0).gameObject.SetActive(false); }
        }
        catch { }

        CarElementsPositionClass carSpoilers = FindCarPositionByUniqueName("Spoilers");
        try
        {
            if (carSpoilers != null)
            {
                if (carSpoilers.carElements.Count > 0)
                {
                    garagePoints.transform.Find("SpoilersPoint").GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    garagePoints.transform.Find("SpoilersPoint").GetChild(0).gameObject.SetActive(false);
                }

                // Applied after the count check, so in Colors mode it overrides it: a slot with
                // parts but nothing mounted hides its marker.
                if (MainMenuController.instance.pointsMode == MainMenuController.PointsModeEnum.Colors)
                {
                    if (FindActiveCarElementByPosition("Spoilers") == null)
                    {
                        garagePoints.transform.Find("SpoilersPoint").GetChild(0).gameObject.SetActive(false);
                    }
                    else
                    {
                        garagePoints.transform.Find("SpoilersPoint").GetChild(0).gameObject.SetActive(true);
                    }
                }
            }
            else { garagePoints.transform.Find("SpoilersPoint").GetChild(0).gameObject.SetActive(false); }
        }
        catch { }

        CarElementsPositionClass carBampers = FindCarPositionByUniqueName("Bampers");
        try
        {
            if (carBampers != null)
            {
                if (carBampers.carElements.Count > 0)
                {
                    garagePoints.transform.Find("BampersPoint").GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    garagePoints.transform.Find("BampersPoint").GetChild(0).gameObject.SetActive(false);
                }

                if (MainMenuController.instance.pointsMode == MainMenuController.PointsModeEnum.Colors)
                {
                    if (FindActiveCarElementByPosition("Bampers") == null)
                    {
                        garagePoints.transform.Find("BampersPoint").GetChild(0).gameObject.SetActive(false);
                    }
                    else
                    {
                        garagePoints.transform.Find("BampersPoint").GetChild(0).gameObject.SetActive(true);
                    }
                }
            }
            else { garagePoints.transform.Find("BampersPoint").GetChild(0).gameObject.SetActive(false); }
        }
        catch { }

        if (MainMenuController.instance != null)
        {
            try
            {
                if (MainMenuController.instance.pointsMode == MainMenuController.PointsModeEnum.Colors)
                {
                    garagePoints.transform.Find("CarColorPoint").GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    garagePoints.transform.Find("CarColorPoint").GetChild(0).gameObject.SetActive(false);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Spawns a part into its slot and returns its entry. The Color name returns null at once,
    /// since the body color uses the object bound in Init. An unknown part name returns null, and
    /// an already spawned part returns its entry untouched, so repeated calls do not spawn it
    /// twice.
    /// </summary>
    public CarElementClass AddElement(string positionName, string uniqueName)
    {
        if (uniqueName == "Color")
        {
            Debug.Log("Try Color!");
            return null;
        }
        Debug.Log("Add Element To Position: " + positionName);
        CarElementClass carElement = FindCarElementByUniqueName(positionName, uniqueName);
        CarObjectLinksClass carLinks = this.FindCarLinksByUniqueName(positionName, uniqueName);
        if (carElement == null) { return null; }
        if (carLinks.initializedElementsTransform != null) { return carElement; }
        // The ?. gives null when the prefab is missing, so both a missing prefab and one without
        // CarElement reach the branch below.
        CarElement carResourcesElement = Resources.Load<GameObject>(this.pathToElementsInResources + uniqueName)?.GetComponent<CarElement>();
        if (carResourcesElement == null)
        {
            Debug.LogError("carResourcesElement null! " + uniqueName);
            // A missing prefab or one without CarElement falls back to the position's first part,
            // unless it is that part, yet the call still returns null.
            string firstName = FindCarPositionByUniqueName(positionName).carElements[0].uniqueName;
            // The nested call passes the first part's own name, so its fallback is skipped and the
            // recursion stops after one level.
            if (firstName != uniqueName)
                AddElement(positionName, firstName);
            return null;
        }
        CarElement newElementInstance = UnityEngine.Object.Instantiate<CarElement>(carResourcesElement);
        if (newElementInstance == null)
        {
            Debug.LogError("newElementInstance null! " + uniqueName);
            return null;
        }
        carLinks.element = newElementInstance;
        // An empty saved color list is seeded from the new instance's current colors, so the
        // colors passed to Init match the prefab's.
        if (carElement.colorHashesValue == null || carElement.colorHashesValue.Count == 0)
        {
            carElement.colorHashesValue = carLinks.element.GetCurrentColors();
        }
        newElementInstance.Init(this.FindCarPositionByUniqueName(positionName).positionTransform, positionName, uniqueName, carElement.colorHashesValue);
        // Set last: this is what the FindActive lookups and the remove methods treat as mounted.
        carLinks.initializedElementsTransform = newElementInstance.transform;
        return carElement;
    }

    /// <summary>
    /// Makes the mounted part the saved choice for the slot and saves. A part with a nonzero price
    /// that is not purchased is refused with no change, while a price of 0 counts as free. With
    /// nothing mounted every part is deselected, and Init then mounts nothing in that slot.
    /// </summary>
    internal void SelectElement(string positionName)
    {
        CarElementClass activeElement = FindActiveCarElementByPosition(positionName);

        if (activeElement != null && (!activeElement.isPurchased) && activeElement.priceToBuy != 0)
        {
            return;
        }

        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        for (int i = 0; i < position.carElements.Count; i++)
        {
            position.carElements[i].isSelected = false;
        }
        if (activeElement != null)
        {
            activeElement.isSelected = true;
        }
        Save();

    }

    /// <summary>
    /// Pays for the mounted part when it has a price, is not yet purchased and coins cover it: with
    /// 500 coins and price 300, 200 remain. Player data is saved and synced before the part is
    /// flagged, and SelectElement then saves the flag with the slot; it runs even when no purchase
    /// happened and refuses an unpaid part.
    /// </summary>
    internal void BuyElement(string positionName)
    {
        CarElementClass activeElement = FindActiveCarElementByPosition(positionName);

        if (activeElement != null && activeElement.priceToBuy != 0 && (!activeElement.isPurchased) && PlayerStorage.CurrData.coins >= activeElement.priceToBuy)
        {
            PlayerStorage.CurrData.coins -= activeElement.priceToBuy;
            PlayerStorage.SaveLocal();
            GPGAutoCloudSaving.SyncWithCloud();
            activeElement.isPurchased = true;
        }

        SelectElement(positionName);
    }

    /// <summary>
    /// Writes the menu's current color into the mounted part's color slot chosen by
    /// colorChangesColorNumber and saves; the part must be mounted and the index in range.
    /// ToHtmlStringRGB gives hex with no '#', e.g. pure red becomes FF0000, which RevertColors
    /// reads back by adding '#'.
    /// </summary>
    internal void SelectColor()
    {
        CarElementClass activeElement = FindActiveCarElementByPosition(MainMenuController.instance.elementUpgradePositionName);
        CarObjectLinksClass carLinks = FindActiveCarLinksByPosition(MainMenuController.instance.elementUpgradePositionName);
        int colorNum = MainMenuController.instance.colorChangesColorNumber;
        activeElement.colorHashesValue[colorNum] = ColorUtility.ToHtmlStringRGB(MainMenuController.instance.currentColor);
        Save();
    }

    /// <summary>
    /// Repaints every mounted part from its saved hex strings, slot by slot; an unparsable string
    /// is logged and that color slot is left as it is. It then copies the body color onto all
    /// EngineParticle children, returning early if that color does not parse.
    /// </summary>
    public void RevertColors() 
    {
        for (int j = 0; j < carPositions.Count; j++)
        {
            CarElementClass activeElement = FindActiveCarElementByPosition(carPositions[j].uniqueName);
            CarObjectLinksClass carLinks = FindActiveCarLinksByPosition(carPositions[j].uniqueName);
            if (activeElement != null)
            {
                for (int colorNum = 0; colorNum < activeElement.colorHashesValue.Count; colorNum++)
                {
                    if (ColorUtility.TryParseHtmlString("#" + activeElement.colorHashesValue[colorNum], out Color elementColor))
                    {
                        carLinks.element.SetColor(colorNum, elementColor);
                    }
                    else
                    {
                        Debug.LogError("Color - #" + activeElement.colorHashesValue[colorNum] + " is not Valid!");
                    }
                }
            }
        }


        if (!ColorUtility.TryParseHtmlString("#" + FindCarLinksByUniqueName("Car", "Color").element.GetColorByMaterialName("body"), out Color col)) { return; }
        // Scales so the brightest channel is 1 for emission. Example: (0.2, 0.4, 0.5) becomes
        // (0.4, 0.8, 1). Pure black stays black.
        float largestValue = Mathf.Max(col.r, col.g, col.b);
        Color normCol = largestValue > 0 ? col * (1 / largestValue) : col;
        normCol.a = 1;

        EngineParticle[] engineParticles = this.gameObject.GetComponentsInChildren<EngineParticle>();

        for (int i = 0; i < engineParticles.Length; i++)
        {
            engineParticles[i].SetColor("_MainCol", col);
            engineParticles[i].SetColor("_MainCol", col);
            // Color times float scales alpha too: the example (0.4, 0.8, 1) with alpha 1 becomes
            // (0.32, 0.64, 0.8) with alpha 0.8.
            engineParticles[i].SetColor("_EmissionCol", normCol * 0.8f);
        }
    }


    /// <summary>
    /// Removes one named part if it is spawned; an unknown part name only logs in the lookup and
    /// returns.
    /// </summary>
    public void RemoveActiveElementByuniqueName(string carPosition, string uniqueName)
    {
        CarObjectLinksClass carLinks = this.FindCarLinksByUniqueName(carPosition, uniqueName);
        if (carLinks == null) { return; }
        if (carLinks.initializedElementsTransform != null)
        {
            UnityEngine.Object.Destroy(carLinks.initializedElementsTransform.gameObject);
            // Cleared at once, as the destroy is only done at the frame's end.
            carLinks.initializedElementsTransform = null;
        }
    }


    /// <summary>
    /// Removes whichever part is mounted in the slot, or does nothing if none is.
    /// </summary>
    public void RemoveActiveElementByPosition(string positionName)
    {
        CarObjectLinksClass carLinks = FindActiveCarLinksByPosition(positionName);
        if (carLinks == null) { return; }
        if (carLinks.initializedElementsTransform != null)
        {
            UnityEngine.Object.Destroy(carLinks.initializedElementsTransform.gameObject);
            // Cleared at once, as the destroy is only done at the frame's end.
            carLinks.initializedElementsTransform = null;
        }
    }

    /// <summary>
    /// Returns the first part in list order whose link is spawned, or null; an unknown slot name
    /// throws here after the lookup logs an error.
    /// </summary>
    public CarElementClass FindActiveCarElementByPosition(string positionName)
    {
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        for (int i = 0; i < position.carElements.Count; i++)
        {
            if (position.carLinks[i].initializedElementsTransform != null)
            {
                return position.carElements[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as FindActiveCarElementByPosition but returns the link, so both pick the same
    /// index.
    /// </summary>
    public CarObjectLinksClass FindActiveCarLinksByPosition(string positionName)
    {
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        for (int i = 0; i < position.carElements.Count; i++)
        {
            if (position.carLinks[i].initializedElementsTransform != null)
            {
                return position.carLinks[i];
            }
        }
        return null;
    }

    public CarElementClass FindCarElementByUniqueName(string positionName, string uniqueName)
    {
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        for (int i = 0; i < position.carElements.Count; i++)
        {
            if (position.carElements[i].uniqueName == uniqueName)
            {
                return position.carElements[i];
            }
        }
        Debug.LogError("CarElement null! " + uniqueName);
        return null;
    }

    /// <summary>
    /// Matches by the name at the same index of carElements, which is why the two lists must stay
    /// parallel; logs and returns null when no name matches.
    /// </summary>
    public CarObjectLinksClass FindCarLinksByUniqueName(string positionName, string uniqueName)
    {
        CarElementsPositionClass position = this.FindCarPositionByUniqueName(positionName);
        for (int i = 0; i < position.carLinks.Count; i++)
        {
            if (position.carElements[i].uniqueName == uniqueName)
            {
                return position.carLinks[i];
            }
        }
        Debug.LogError("CarElement null! " + uniqueName);
        return null;
    }

    /// <summary>
    /// Linear search returning the first slot with that name; logs and returns null when none
    /// matches.
    /// </summary>
    public CarElementsPositionClass FindCarPositionByUniqueName(string uniqueName)
    {
        for (int i = 0; i < this.carPositions.Count; i++)
        {
            if (this.carPositions[i].uniqueName == uniqueName)
            {
                return this.carPositions[i];
            }
        }
        Debug.LogError("CarPosition null! " + uniqueName);
        return null;
    }

    /// <summary>
    /// Writes each slot as JSON passed through crypt.data.Encrypt under caruniqueName + " " + slot
    /// name; an exception ends the loop, leaving later slots unsaved, and is only logged.
    /// </summary>
    public void Save()
    {
        try
        {
            for (int i = 0; i < carPositions.Count; i++)
            {

                PlayerPrefs.SetString(caruniqueName + " " + carPositions[i].uniqueName, crypt.data.Encrypt(JsonUtility.ToJson(carPositions[i])));
            }
        }
        catch
        {
            Debug.LogError("Saving Error!");
        }
    }

    /// <summary>
    /// Replaces each slot that has a saved key with the decoded copy and leaves the rest as set in
    /// the Inspector; an exception stops the loop, keeping the slots already replaced.
    /// </summary>
    public void Load()
    {
        try
        {
            for (int i = 0; i < carPositions.Count; i++)
            {
                if (PlayerPrefs.HasKey(caruniqueName + " " + carPositions[i].uniqueName))
                {
                    carPositions[i] = JsonUtility.FromJson<CarElementsPositionClass>(crypt.data.Decrypt(PlayerPrefs.GetString(caruniqueName + " " + carPositions[i].uniqueName)));
                }
            }
        }
        catch
        {
            Debug.LogError("Loading Error!");
        }
    }
}
