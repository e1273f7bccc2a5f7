/*
 * Gallery entry that, on Show, instantiates its racer prefab on the gallery's podium and dissolves
 * it in after showDelay, with engine particles switched off. On Hide it dissolves the instance out
 * and destroys it after destroyDelay. Gallery must be set, which CharactersGallery.Init does,
 * before Show is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Characters;
using MusicRacer.Effects;

using MusicRacer;
using MusicRacer.PlayerInfo;

namespace MusicRacer.UI
{
    [Serializable]
    public class CharacterGalleryItem : SimpleGalleryItemBase
    {
        [SerializeField]
        SplineRacer character_prefab;
        [SerializeField]
        float showDelay;
        [SerializeField]
        PriceItem priceItem;
        [SerializeField]
        float destroyDelay;

        public CharactersGallery Gallery { get; set; }

        private SplineRacer _character_current;
        public SplineRacer Character_current
        {
            get
            {
                return _character_current;
            }
        }

        public SplineRacer Character_prefab
        {
            get
            {
                return character_prefab;
            }
        }

        public PriceItem PriceItemObj
        {
            get
            {
                return priceItem;
            }
        }

        public override void Show()
        {
            _character_current = GameObject.Instantiate<SplineRacer>(character_prefab);

            var dEff = _character_current.DisplaceEffectObj;
            // Set right after Instantiate, before the new instance's Start builds its meshes, so
            // detached processing is used if canDetachTriangles allows it.
            dEff.DetachTriangles = true;
            // Starts fully at dissolveMin and holds there (state true). After showDelay, state
            // false lets it ease toward dissolveMax.
            dEff.dissolveCurr = dEff.dissolveMin;
            dEff.SetDissolveState(true);
            dEff.SetDissolveState(false, showDelay);
            dEff.useDissolve = 1f;

            // worldPositionStays is false, so the local position and rotation set next are
            // relative to the podium.
            _character_current.transform.SetParent(Gallery.podium, false);
            _character_current.transform.localPosition = Vector3.zero;
            _character_current.transform.localRotation = Quaternion.identity;

            var engineParticles = _character_current.GetComponentsInChildren<Effects.EngineParticle>();
            foreach (var e in engineParticles)
            {
                e.gameObject.SetActive(false);
            }
        }

        public override void Hide()
        {
            // The field is cleared first so a following Show can create a new instance while this
            // one fades. A second Hide does nothing.
            var tmp = _character_current;
            _character_current = null;

            if (tmp != null)
            {
                tmp.DisplaceEffectObj.SetDissolveState(true);
                GameObject.Destroy(tmp.gameObject, destroyDelay);
            }
        }
    }
}
