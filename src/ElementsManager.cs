/*
 * Manages the interchangeable parts of one car (body, spoilers, wheels, bumpers) listed in
 * elements. Reset compares that list with PlayerStorage. Parts that are unowned or unselected are
 * hidden, and selected ones go through Load. The first time, Load instantiates a part's prefab
 * under the slot for its type; later it reactivates the same instance. LoadAllColors then applies
 * the stored colours through each part's Element, and SaveColorValues writes the current colours
 * back. When no car entry is stored, LoadDefault shows the parts the store prices at zero.
 */
using UnityEngine;
using System.Collections.Generic;
using MusicRacer.Exception;
using MusicRacer.Data;
using MusicRacer.PlayerInfo;
using System;
using MusicRacer.Effects;

public class ElementsManager : MonoBehaviour
{
    /// <summary>
    /// assetsInstance is the prefab and loadedInstance its scene copy. elementComponent is the
    /// copy's Element and is bound by Load.
    /// </summary>
    [System.Serializable]
    public class ItemClass
    {
        public string name;
        public string uniqueCode;
        public DataBase.Type type;
        public Transform assetsInstance;
        [HideInInspector]
        public Transform loadedInstance;
        [HideInInspector]
        public Element elementComponent;

    }
    public GarageElementPointsController pointsController;
    public List<ItemClass> elements = new List<ItemClass>();
    public string carUniqueCode;

    public Transform wheelsPosition;
    public Transform spoilersPosition;
    public Transform frontBampersPosition;
    public Transform rearBampersPosition;

    public Transform wheelsFocusPoint;
    public Transform spoilersFocusPoint;
    public Transform frontBampersFocusPoint;
    public Transform rearBampersFocusPoint;
    public Transform bodyFocusPoint;

    private void Start()
    {
        // When a MenuManager instance exists, Start leaves the car as it is.
        if (Managers.MenuManager.instance == null)
        {
            Reset();
        }
    }

    public void Reset()
    {
        // With no stored entry for the car itself, every part falls back to the store defaults.
        if (PlayerStorage.GetItemByUniqueCode(carUniqueCode) == null)
        {
            LoadDefault();
            return;
        }
        for (int i = 0; i < elements.Count; i++)
        {
            if (PlayerStorage.GetItemByUniqueCode(elements[i].uniqueCode) == null)
            {
                
                if (elements[i].loadedInstance != null && elements[i].loadedInstance.gameObject.activeInHierarchy)
                {
                    Unload(elements[i].uniqueCode);
                }
                continue;
            }
            if (PlayerStorage.GetItemByUniqueCode(elements[i].uniqueCode).isSelected)
            {
                // Load handles both first creation and reactivation of a hidden instance.
                if(elements[i].loadedInstance == null)
                {
                    Load(elements[i].uniqueCode);
                }
                else if(!elements[i].loadedInstance.gameObject.activeInHierarchy)
                {
                    Load(elements[i].uniqueCode);
                }
                
            }
            else
            {
                if (elements[i].loadedInstance != null && elements[i].loadedInstance.gameObject.activeInHierarchy)
                {
                    Unload(elements[i].uniqueCode);
                }
            }
        }
        // Runs after loading so that elementComponent is bound for every shown part before colours
        // apply.
        LoadAllColors();
    }

    public void LoadDefault()
    {
        // A body listed first is bound to the first Element already under this object instead of
        // being instantiated. This assumes elements is not empty.
        if(elements[0].type == DataBase.Type.Body)
        {
            elements[0].loadedInstance = GetComponentInChildren<Element>().transform;
        }
        for(int i = 0; i < elements.Count; i++)
        {
            // Defaults apply only while a StoreManager instance exists.
            if(Managers.StoreManager.instance != null && Managers.StoreManager.instance.GetItemByUniqueCode(elements[i].uniqueCode).price == 0)
            {
                Load(elements[i].uniqueCode);
            }
        }
    }

    public bool Load(string uniqueCode)
    {
        int index = elements.FindIndex(i => i.uniqueCode == uniqueCode);
        if (index == -1)
        {
            ExceptionManager.Throw("Element with uniqueCode is not found!", uniqueCode);
            return false;
        }
        // A body with no prefab reuses the Element already in the children. That sets
        // loadedInstance, so the body takes the reuse branch below.
        if (elements[index].assetsInstance == null)
        {
            if(elements[index].type != DataBase.Type.Body)
            {
                ExceptionManager.Throw("Element prefab instance is not found!", uniqueCode);
                return false;
            }
            else
            {
                elements[index].loadedInstance = GetComponentInChildren<Element>().transform;
            }   
        }
        if (elements[index].loadedInstance == null)
        {
            Transform parentTransform = null;
            switch (elements[index].type)
            {
                case DataBase.Type.Car:
                    ExceptionManager.Throw("Element can not be with type 'Car'!", uniqueCode);
                    return false;
                case DataBase.Type.Body:
                    // A body that has a prefab but no bound instance is never instantiated, and
                    // Load reports failure.
                    return false;
                case DataBase.Type.Spoiler:
                    parentTransform = spoilersPosition;
                    break;
                case DataBase.Type.Wheel:
                    parentTransform = wheelsPosition;
                    break;
                case DataBase.Type.FrontBamper:
                    parentTransform = frontBampersPosition;
                    break;
                case DataBase.Type.RearBamper:
                    parentTransform = rearBampersPosition;
                    break;
            }
            // The part is parented to the slot, and its local pose is then reset so it sits
            // exactly on the slot transform.
            elements[index].loadedInstance = Instantiate(elements[index].assetsInstance, Vector3.zero, Quaternion.identity, parentTransform);
            elements[index].loadedInstance.localPosition = Vector3.zero;
            elements[index].loadedInstance.localRotation = Quaternion.identity;
            elements[index].elementComponent = elements[index].loadedInstance.GetComponent<Element>();

            if(elements[index].elementComponent != null)
            {
                elements[index].elementComponent.LoadMeshes();
            }

            return true;
        }
        else
        {
            // An already visible part only has its Element and material list refreshed.
            if (elements[index].loadedInstance.gameObject.activeInHierarchy)
            {
                elements[index].elementComponent = elements[index].loadedInstance.GetComponent<Element>();
                if(elements[index].elementComponent != null)
                {
                    elements[index].elementComponent.LoadMeshes();
                }
                return true;
            }
            else
            {
                elements[index].elementComponent = elements[index].loadedInstance.GetComponent<Element>();
                if (elements[index].elementComponent != null)
                {
                    elements[index].elementComponent.LoadMeshes();
                }
                elements[index].loadedInstance.gameObject.SetActive(true);
                return true;
            }
        }


    }

    /// <summary>
    /// Hides the part instead of destroying it, so a later Load reuses the instance. A missing
    /// instance fails, while an already hidden one counts as success.
    /// </summary>
    public bool Unload(string uniqueCode)
    {
        int index = elements.FindIndex(i => i.uniqueCode == uniqueCode);
        if (index == -1)
        {
            ExceptionManager.Throw("Element with uniqueCode is not found!", uniqueCode);
            return false;
        }
        if (elements[index].loadedInstance == null)
        {
            ExceptionManager.Throw("Can not deactivate null element", uniqueCode, false);
            return false;
        }
        if (!elements[index].loadedInstance.gameObject.activeInHierarchy)
        {
            ExceptionManager.Throw("Element already deactivated", uniqueCode, false);
            return true;
        }
        else
        {
            elements[index].loadedInstance.gameObject.SetActive(false);
            return true;
        }
    }

    public void SaveColorValues()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            ElementData element = PlayerStorage.GetElementByUniqueCode(elements[i].uniqueCode);
            
            // Only parts with stored element data and a bound Element are written. The storage is
            // saved locally once, after the loop.
            if (element != null && elements[i].elementComponent != null)
            {
                element.colorHashesValue = elements[i].elementComponent.GetCurrentColors();
            }
        }
        PlayerStorage.SaveLocal();
    }

    public void LoadAllColors()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            // The as cast turns stored items that are not ElementData into null, so those items
            // are skipped.
            ElementData element = PlayerStorage.GetItemByUniqueCode(elements[i].uniqueCode) as ElementData;
            
            if (element != null && elements[i].elementComponent != null)
            {
                elements[i].elementComponent.SetColors(element.colorHashesValue);
            }
        }
        // Engine particles are coloured only when no StoreManager instance exists.
        if (Managers.StoreManager.instance == null)
        {
            LoadColorsOnParticles();
        }
    }

    public void LoadColorsOnParticles()
    {
        Color color;
        
        // Particles take the first stored colour of the first element and stop when that colour is
        // unparsable.
        if (!ColorUtility.TryParseHtmlString("#" + PlayerStorage.GetElementByUniqueCode(elements[0].uniqueCode).colorHashesValue[0], out color)) return;
        
        // get the maximum of color components
        float max_c = Mathf.Max(new float[] { color.r, color.g, color.b });

        // col is similar in hue in relation to original but has
        // 1.0 as his maximum color component value; black stays black.
        Color col = max_c > 0 ? color * (1f / max_c) : color;
        // Scaling also multiplied alpha, so alpha is reset to full. For example, (0.4, 0.2, 0.1)
        // has a maximum of 0.4 and scales to (1, 0.5, 0.25).
        col.a = 1;
        EngineParticle[] particles = gameObject.GetComponentsInChildren<EngineParticle>();
        for(int i = 0; i < particles.Length; i++)
        {
            particles[i].SetColor("_MainCol", color);
            particles[i].SetColor("_MainCol", color); 
            // With the example above, the emission becomes (0.8, 0.4, 0.2) with alpha 0.8.
            particles[i].SetColor("_EmissionCol", col * 0.8f); 

        }
    }

    /// <summary>
    /// A linear search by code; a code not in the list is reported through ExceptionManager and
    /// returns null.
    /// </summary>
    public ItemClass GetItemByUniqueCode(string uniqueCode)
    {
        for(int i = 0; i < elements.Count; i++)
        {
            if(elements[i].uniqueCode == uniqueCode)
            {
                return elements[i];
            }
        }
        ExceptionManager.Throw("Get item by unique code", uniqueCode, false);
        return null;
    }
	
}
