/*
 * Spins its transform every frame. With noiseAxis it turns in local space by three Perlin values,
 * read at Time.time × noiseFreq with different offsets and each scaled by coeff. Otherwise it
 * turns about axis in world space at axis × coeff degrees per second.
 */
using UnityEngine;
using MathUtilsUnity;

namespace UnityEngine
{
    public class TransformRotatorFree : MonoBehaviour
    {
        public float coeff;
        public Vector3 axis;

        //странный шум
        public bool noiseAxis;
        public float noiseFreq;
        private FastNoiseF noise;

        private void Start()
        {
            // A fixed seed gives every instance the same noise sequence.
            noise = new FastNoiseF(1337);
        }

        void Update()
        {
            if(noiseAxis)
            {
                transform.Rotate(new Vector3(
                    noise.GetPerlin(Time.time * noiseFreq, 0) * coeff,
                    noise.GetPerlin(0, Time.time * noiseFreq) * coeff,
                    noise.GetPerlin(Time.time * noiseFreq + 10, 0) * coeff
                    ) * Time.deltaTime);
            }
            else
            {
                transform.Rotate(axis * coeff * Time.deltaTime, Space.World);
            }

        }
    }
}
