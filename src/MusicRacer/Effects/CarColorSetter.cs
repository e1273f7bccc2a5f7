/*
 * Recolors one car and its effects from colors saved per car. Start collects the colored parts
 * among the children and applies any stored body and disk hex colors. It then derives an emission
 * color from the first body's _MainCol and pushes it into every EngineParticle and every child
 * MeshRenderer's _BackEmissionCol. IsInitialized turns true only at the end of Start, and
 * SelectColorUI waits on it before reading Bodies and Disks; SelectColorUI also calls SetBodyColor
 * and SetDisksColor directly as the player picks colors.
 */
using MusicRacer.Characters;
using MusicRacer.PlayerInfo;
using UnityEngine;

namespace MusicRacer.Effects
{
    public class CarColorSetter : MonoBehaviour
    {
        public bool IsInitialized { get; private set; } = false;
        public SplineCar Car;
        public ColoredCarBody[] Bodies;
        public ColoredCarGlass[] Glasses;
        public ColoredCarSpoiler[] Spoilers;
        public ColoredCarWheelDisk[] Disks;
        public ColoredCarWheelTire[] Tires;
        public EngineParticle[] EngineParticles;

        public void SetBodyColor(Color col)
        {
            if (Bodies != null)
                for (int i = 0; i < Bodies.Length; i++)
                    Bodies[i].MeshRendererColorSetter.SetColor(col);
            // Every child MeshRenderer, not only the bodies, gets the raw color as
            // _BackEmissionCol; going through .material gives each renderer its own material
            // instance, so other objects sharing that material keep their color.
            var mesh_rends = GetComponentsInChildren<MeshRenderer>();
            foreach (var rend in mesh_rends)
            {
                rend.material.SetColor("_BackEmissionCol", col);
            }
        }
        public void SetDisksColor(Color col)
        {
            if (Disks != null)
                for (int i = 0; i < Disks.Length; i++)
                    Disks[i].MeshRendererColorSetter.SetColor(col);
        }

        // Use this for initialization
        void Start()
        {
            // Car must be set before LoadColors, which builds storage keys from its Codename; the
            // arrays found here replace anything assigned in the Inspector.
            Car = GetComponent<SplineCar>();
            Bodies = gameObject.GetComponentsInChildren<ColoredCarBody>();
            Glasses = gameObject.GetComponentsInChildren<ColoredCarGlass>();
            Spoilers = gameObject.GetComponentsInChildren<ColoredCarSpoiler>();
            Disks = gameObject.GetComponentsInChildren<ColoredCarWheelDisk>();
            Tires = gameObject.GetComponentsInChildren<ColoredCarWheelTire>();

            LoadColors();
            if (Bodies != null && Bodies.Length > 0)
            {
                // Read after LoadColors has pushed any saved body color through the setters.
                var maincol = Bodies[0].MeshRendererColorSetter.MeshRenderer.material.GetColor("_MainCol");
                // Scales the brightest channel to 1. For example, (0.2, 0.4, 0.1) becomes (0.5, 1,
                // 0.25). A pure black body stays black.
                var max = Mathf.Max(maincol.r, maincol.g, maincol.b);
                var emissionCol = max > 0 ? maincol * (1 / max) : maincol;
                emissionCol.a = 1;
                EngineParticles = gameObject.GetComponentsInChildren<EngineParticle>();
                for (int i = 0; i < EngineParticles.Length; i++)
                {
                    EngineParticles[i].SetColor("_MainCol", maincol);
                    // Multiplying a Color by a float scales alpha too, so with the 0.8 factor
                    // (0.5, 1, 0.25, 1) becomes (0.4, 0.8, 0.2, 0.8).
                    EngineParticles[i].SetColor("_EmissionCol", emissionCol * 0.8f);
                }
                var mesh_rends = GetComponentsInChildren<MeshRenderer>();
                foreach (var rend in mesh_rends)
                {
                    rend.material.SetColor("_BackEmissionCol", emissionCol * 0.9f);
                }
            }
            

            IsInitialized = true;
        }

        private void LoadColors()
        {
            UpdateBodyColors();
            UpdateDisksColors();
        }
        private void UpdateBodyColors()
        {
            // SelectColorUI saves under the gallery item's itemName plus the same suffix, so a
            // saved color loads only when that name equals Codename.
            var bodyKey = Car.Codename + "_bodyColor";
            if (PlayerStorage.CurrData.charactersInfo.TryGetValue(bodyKey, out var bodyHex)
                && HexToColor(bodyHex, out var bodyColor))
                SetBodyColor(bodyColor);
        }
        private void UpdateDisksColors()
        {
            var disksKey = Car.Codename + "_diskColor";
            if (PlayerStorage.CurrData.charactersInfo.TryGetValue(disksKey, out var disksHex)
                && HexToColor(disksHex, out var disksColor))
                SetDisksColor(disksColor);
        }
        private bool HexToColor(string hex, out Color col)
        {
            // Stored values are bare hex such as FF0000FF from ColorUtility.ToHtmlStringRGBA, so
            // the '#' is added before parsing; a string that doesn't parse leaves the part's color
            // unchanged.
            if (ColorUtility.TryParseHtmlString("#" + hex, out col))
            {
                return true;
            }
            return false;
        }
    }
}
