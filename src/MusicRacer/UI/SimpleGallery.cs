/*
 * Empty MonoBehaviour that CharactersGallery derives from; it adds no members.
 */
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Characters;
using MusicRacer.Effects;

using MusicRacer;
using MusicRacer.PlayerInfo;

namespace MusicRacer.UI
{
    public class SimpleGallery : MonoBehaviour
    {

    }
}
