/*
 * Feeds the spectrum sum to a wave material each frame. Two values ease toward heiMin + sum at the
 * rates smooth0 and smooth1 and become the two height multipliers. The z offset is the anchored
 * object's coordinate z passed through Mathd.PingPong with length 1024. SpectrumFlowMonoBeh must
 * be set once mr is assigned.
 */
using UnityEngine;

using MathUtilsUnity;
using SoundUtils;
using CoordinatesAnchor;

namespace MusicRacer.LevelModules
{
    public class Waves : MonoBehaviour, ISpectrumObserver
    {
        public SpectrumFlow SpectrumFlowMonoBeh
        {
            get;
            set;
        }

        public CoordsTr coordsGo;
        public MeshRenderer mr;

        public float smooth0;
        public float smooth1;
        public float heiMin = 0.5f;

        private float targSum;
        private float currSum0;
        private float currSum1;

        private void Update()
        {
            if (mr != null)
            {
                targSum = SpectrumFlowMonoBeh.spectrum_sum;
                currSum0 = Mathf.Lerp(currSum0, heiMin + targSum, smooth0 * Time.deltaTime);
                currSum1 = Mathf.Lerp(currSum1, heiMin + targSum, smooth1 * Time.deltaTime);

                mr.material.SetFloat("_HeiMult0", currSum0);
                mr.material.SetFloat("_HeiMult1", currSum1);
                mr.material.SetFloat("_ZOffset", (float)Mathd.PingPong(coordsGo.PosInCoords.z, 1024d));
            }
        }
    }
}
