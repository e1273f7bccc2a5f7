/*
 * Drives the garage hotspots for one car's part slots. Start finds the ElementsManager in a parent
 * if none is assigned. It then wires each button to pass its part type to
 * StoreManager.instance.ClickElementPoint and shows a slot's hotspot only when the store offers
 * more than one part of that type for this car. Open and Close fire the same trigger on all five
 * animators. SwitchToElements and SwitchToColors swap the two image sets and the body-colours
 * hotspot before opening.
 */
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Managers;
using MusicRacer.Data;

public class GarageElementPointsController : MonoBehaviour {

	
    public ElementsManager elementsManager;

    public Animator spoilersPointAnimator;
    public Animator wheelsPointAnimator;
    public Animator frontBampersPointAnimator;
    public Animator rearBampersPointAnimator;
    public Animator bodyColorsPointAnimator;

    public Button spoilersBtn;
    public Button wheelsBtn;
    public Button frontBampersBtn;
    public Button rearBampersBtn;
    public Button bodyColorsBtn;

    /// <summary>
    /// Images shown in parts mode, while imagesColors are shown in colours mode; the two switch
    /// methods keep exactly one set active.
    /// </summary>
    public GameObject[] imagesElements;
    public GameObject[] imagesColors;

    private void Start()
    {

        
        if (elementsManager == null)
        {
            // The lookup covers parents and this object, so a controller placed inside the car
            // finds the car's manager.
            elementsManager = transform.GetComponentInParent<ElementsManager>();
        }
        spoilersBtn.onClick.AddListener(ClickSpoilers);
        wheelsBtn.onClick.AddListener(ClickWheels);
        frontBampersBtn.onClick.AddListener(ClickFrontBampers);
        // The back-bumper button sends the RearBamper type.
        rearBampersBtn.onClick.AddListener(ClickBackBampers);
        bodyColorsBtn.onClick.AddListener(ClickBodyColors);

        // StoreManager.instance must already exist when Start runs. The body hotspot is left out
        // here, and the switch methods decide its visibility instead.
        CheckAvaiblePoints();
    }

    private void CheckAvaiblePoints()
    {
        // A slot with only one part offers nothing to choose, so a count of 1 hides the hotspot
        // and a count of 2 shows it.
        if (StoreManager.instance.GetCountOfElementsOnCarByType(DataBase.Type.Spoiler, elementsManager.carUniqueCode) > 1)
        {
            spoilersPointAnimator.gameObject.SetActive(true);
        }
        else
        {
            spoilersPointAnimator.gameObject.SetActive(false);
        }
        if (StoreManager.instance.GetCountOfElementsOnCarByType(DataBase.Type.Wheel, elementsManager.carUniqueCode) > 1)
        {
            wheelsPointAnimator.gameObject.SetActive(true);
        }
        else
        {
            wheelsPointAnimator.gameObject.SetActive(false);
        }
        if (StoreManager.instance.GetCountOfElementsOnCarByType(DataBase.Type.FrontBamper, elementsManager.carUniqueCode) > 1)
        {
            frontBampersPointAnimator.gameObject.SetActive(true);
        }
        else
        {
            frontBampersPointAnimator.gameObject.SetActive(false);
        }
        if (StoreManager.instance.GetCountOfElementsOnCarByType(DataBase.Type.RearBamper, elementsManager.carUniqueCode) > 1)
        {
            rearBampersPointAnimator.gameObject.SetActive(true);
        }
        else
        {
            rearBampersPointAnimator.gameObject.SetActive(false);
        }
    }

    public void Open()
    {
        // Triggers go to all five animators, including hotspots hidden by the count check.
        spoilersPointAnimator.SetTrigger("Open");
        wheelsPointAnimator.SetTrigger("Open");
        frontBampersPointAnimator.SetTrigger("Open");
        rearBampersPointAnimator.SetTrigger("Open");
        bodyColorsPointAnimator.SetTrigger("Open");
    }

    public void Close()
    {
        spoilersPointAnimator.SetTrigger("Close");
        wheelsPointAnimator.SetTrigger("Close");
        frontBampersPointAnimator.SetTrigger("Close");
        rearBampersPointAnimator.SetTrigger("Close");
        bodyColorsPointAnimator.SetTrigger("Close");
    }

    public void SwitchToElements()
    {
        for(int i = 0; i < imagesColors.Length; i++)
        {
            imagesColors[i].SetActive(false);
        }
        for (int i = 0; i < imagesElements.Length; i++)
        {
            imagesElements[i].SetActive(true);
        }

        // The body-colours hotspot is hidden in parts mode and shown in colours mode.
        bodyColorsPointAnimator.gameObject.SetActive(false);
        Open();
    }

    public void SwitchToColors()
    {
        for (int i = 0; i < imagesColors.Length; i++)
        {
            imagesColors[i].SetActive(true);
        }
        for (int i = 0; i < imagesElements.Length; i++)
        {
            imagesElements[i].SetActive(false);
        }
        bodyColorsPointAnimator.gameObject.SetActive(true);
        Open();
    }

    void ClickSpoilers()
    {
        StoreManager.instance.ClickElementPoint(DataBase.Type.Spoiler);
    }

    void ClickWheels()
    {
        StoreManager.instance.ClickElementPoint(DataBase.Type.Wheel);
    }
    void ClickFrontBampers()
    {
        StoreManager.instance.ClickElementPoint(DataBase.Type.FrontBamper);
    }
    void ClickBackBampers()
    {
        StoreManager.instance.ClickElementPoint(DataBase.Type.RearBamper);
    }

    void ClickBodyColors()
    {
        // The body button passes the Body type, which opens colour editing instead of a parts
        // choice.
        StoreManager.instance.ClickElementPoint(DataBase.Type.Body);
    }
}
