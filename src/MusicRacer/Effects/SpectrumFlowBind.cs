/*
 * At start, passes the assigned SpectrumFlow to the target when the target implements
 * ISpectrumObserver; any other target is left untouched.
 */
using UnityEngine;
using SoundUtils;

namespace MusicRacer.Effects
{
    public class SpectrumFlowBind : MonoBehaviour
    {
        public SpectrumFlow SpectrumFlow;
        public MonoBehaviour target;

        private void Start()
        {
            ISpectrumObserver observer = target as ISpectrumObserver;
            if(observer != null)
            {
                observer.SpectrumFlowMonoBeh = this.SpectrumFlow;
            }
        }
    }
}
