/*
 * Spawns the promo panel prefab loaded from Resources by name.
 */
using UnityEngine;

public class ImageLoader : MonoBehaviour
{
    public static void Advertise()
    {
        
        Instantiate(Resources.Load("LoadedImage"));
    }
    
}
