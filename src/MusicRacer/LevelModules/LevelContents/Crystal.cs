/*
 * Crystal content that, when a racer collects it, spawns a particle burst driven by that racer's
 * spectrum and moves itself far below the level instead of being destroyed.
 */
using MusicRacer.Characters;
using MusicRacer.Effects;
using UnityEngine;

namespace MusicRacer.LevelModules.LevelContents
{
    public class Crystal : LevelContentObj
    {
        public ParticleSystem effect_prefab;

        public float spectrumCoeff;

        public void DestroyCrystal(SplineRacer character)
        {
            ParticleSystem ps = Instantiate(effect_prefab);

            ParticleSystem.MainModule psmain = ps.main;

            // The burst speed follows the racer's current spectrum sum scaled by spectrumCoeff.
            psmain.startSpeedMultiplier = character.SpectrumFlowComponent.spectrum_sum * spectrumCoeff;

            ps.GetComponent<SpectrumColorReaction>().SpectrumFlowMonoBeh = character.SpectrumFlowComponent;

            ps.transform.position = character.ContentDetector.transform.position;
            ps.transform.rotation = character.ContentDetector.transform.rotation;
            // worldPositionStays is true, so the burst keeps the detector's pose and then moves
            // with the racer.
            ps.transform.SetParent(character.transform, true);

            ps.gameObject.AddComponent<DestroyTimer>().lifetime = 3f;


            coordsGoComponent.PosInCoords = new MathUtilsUnity.Vector3d(0, -9999999f, 0);
        }

    }
}
