using UnityEngine;

namespace MusicRacer.Characters
{
    /// <summary>
    /// Base of the playable characters; the menu passes a character prefab to the level as this type.
    /// </summary>
    public class CharacterBase : MonoBehaviour
    {
    }
}
