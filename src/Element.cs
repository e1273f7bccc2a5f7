/*
 * Colours the materials of every MeshRenderer under its game object. LoadMeshes builds one flat
 * list of material names, in renderer order and then slot order. A flat material number indexes
 * that list, and GetPositionByNum maps it back to a renderer and slot. SetColors applies hex
 * strings in that flat order and GetCurrentColors reads them back in the same order, so one's
 * output feeds the other. isDisplacement switches colouring from Material.color to the shader
 * properties _MainCol, _BackEmissionCol and _EmissionCol.
 */
using UnityEngine;
using System.Collections.Generic;

public class Element : MonoBehaviour
{
    /// <summary>
    /// Read-only view of the flat name list. It stays empty until LoadMeshes runs.
    /// </summary>
    public List<string> materialNames
    {
        get
        {
            return _materialNames;
        }
    }
    private List<string> _materialNames = new List<string>();

    private MeshRenderer[] meshRenderers;

    [HideInInspector]
    public string positionName;
    [HideInInspector]
    public string elementName;
    /// <summary>
    /// When set, colours are read and written through custom shader properties instead of the
    /// material's main colour.
    /// </summary>
    public bool isDisplacement;

    private void Awake()
    {
        // Loads at startup so that flat material numbers resolve before any colour is set.
        LoadMeshes();
    }

    /// <summary>
    /// Entry i colours flat material i. A '#' is prepended because the stored strings omit it.
    /// Unparsable entries are logged and skipped, and entries past the material count are logged by
    /// SetColor. A null list does nothing.
    /// </summary>
    public void SetColors(List<string> colorValues)
    {
        if (colorValues == null) return;
        for(int i = 0; i < colorValues.Count; i++)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString("#" + colorValues[i], out color))
            {
                SetColor(i, color);
            }
            else
            {
                Debug.LogError("Color #" + colorValues[i] + " is not valid");
            }
            
        }
    }

    public void SetColor(int materialNum, Color color)
    {
        int[] position = GetPositionByNum(materialNum);
        // Reloads once in case the child renderers changed since the last load, then gives up with
        // a log.
        if(position == null)
        {
            LoadMeshes();
            position = GetPositionByNum(materialNum);
            if(position == null)
            {
                Debug.LogError(string.Format("Material number {0} is not found", materialNum));
                return;
            }
        } 
        
        if (!isDisplacement)
        {
            meshRenderers[position[0]].materials[position[1]].color = color;
            // Materials whose name contains "Light" also get the colour as emission.
            if (materialNames[materialNum].Contains("Light"))
            {
                meshRenderers[position[0]].materials[position[1]].SetColor("_EmissionColor", color);
            }
        }
        else
        {
            meshRenderers[position[0]].materials[position[1]].SetColor("_MainCol", color);
            // All four colour components are doubled, e.g. (0.5, 0.2, 0.1, 1) becomes (1, 0.4,
            // 0.2, 2).
            meshRenderers[position[0]].materials[position[1]].SetColor("_BackEmissionCol", color * 2);
            if (materialNames[materialNum].Contains("Light"))
            {
                meshRenderers[position[0]].materials[position[1]].SetColor("_EmissionCol", color);
            }

        }

    }

    public void LoadMeshes()
    {
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        _materialNames.Clear();

        for (int i = 0; i < meshRenderers.Length; i++)
        {
            for(int j = 0; j < meshRenderers[i].materials.Length; j++)
            {
                _materialNames.Add(meshRenderers[i].materials[j].name);
            }

        }
    }

    /// <summary>
    /// Subtracts each renderer's material count until the number falls inside one renderer. For
    /// example, with renderers holding 2 and 3 materials, 3 becomes 1 at the second renderer and
    /// gives {1, 1}. A number of 5 or more gives null.
    /// </summary>
    private int[] GetPositionByNum(int number)
    {
        int[] position = new int[2];
        bool isFound = false;
        if(meshRenderers == null)
        {
            LoadMeshes();
        }
        for(int i = 0; i < meshRenderers.Length; i++)
        {
            if(meshRenderers[i].materials.Length <= number)
            {
                number -= meshRenderers[i].materials.Length;
            }
            else
            {
                isFound = true;
                position[0] = i;
                position[1] = number;
                return position;
            }
        }
        if(!isFound)
        {
            return null; 
        }
        return position;
    }

    /// <summary>
    /// Returns RGB hex strings without '#' or alpha, one per material in flat order, in the format
    /// SetColors accepts.
    /// </summary>
    public List<string> GetCurrentColors()
    {
        if (meshRenderers == null || meshRenderers.Length == 0)
        {
            LoadMeshes();
        }
        List<string> materialsHtmlColors = new List<string>();
        for(int i = 0; i < meshRenderers.Length; i++)
        {
            for (int j = 0; j < meshRenderers[i].materials.Length; j++)
            {
                if (!isDisplacement)
                {
                    materialsHtmlColors.Add(ColorUtility.ToHtmlStringRGB(meshRenderers[i].materials[j].color));
                }
                else
                {
                    materialsHtmlColors.Add(ColorUtility.ToHtmlStringRGB(meshRenderers[i].materials[j].GetColor("_MainCol")));
                }
            }
            
        }

        return materialsHtmlColors;

    }

    /// <summary>
    /// Matches the first material whose name contains the given text, and returns null if none
    /// does.
    /// </summary>
    public string GetColorByMaterialName(string materialName)
    {
        if (materialNames == null || materialNames.Count == 0)
        {
            LoadMeshes();
        }
        for (int i = 0; i < materialNames.Count; i++)
        {
            if (materialNames[i].Contains(materialName))
            {
                if (!isDisplacement)
                {
                    return ColorUtility.ToHtmlStringRGB(meshRenderers[GetPositionByNum(i)[0]].materials[GetPositionByNum(i)[1]].color);
                }
                else
                {
                    return ColorUtility.ToHtmlStringRGB(meshRenderers[GetPositionByNum(i)[0]].materials[GetPositionByNum(i)[1]].GetColor("_MainCol"));
                }

            }
        }
        return null;
    }

    /// <summary>
    /// Same colour read, but by flat material number instead of by name.
    /// </summary>
    public string GetColorByMaterialName(int materialNum)
    {
        if (materialNames == null || materialNames.Count == 0)
        {
            LoadMeshes();
        }
        if (!isDisplacement)
        {
            return ColorUtility.ToHtmlStringRGB(meshRenderers[GetPositionByNum(materialNum)[0]].materials[GetPositionByNum(materialNum)[1]].color);
        }
        else
        {
            return ColorUtility.ToHtmlStringRGB(meshRenderers[GetPositionByNum(materialNum)[0]].materials[GetPositionByNum(materialNum)[1]].GetColor("_MainCol"));
        }


    }

}
