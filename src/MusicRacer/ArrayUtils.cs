using System;

namespace MusicRacer
{
    public static class ArrayUtils
    {
        /// <summary>Adds src into dst, element by element, in place.</summary>
        public static void Sum(float[] dst, float[] src)
        {
            for (int i = 0; i < Math.Min(dst.Length, src.Length); i++)
            {
                dst[i] += src[i];
            }
        }

        /// <summary>Multiplies every element by k, in place.</summary>
        public static void Mul(float[] arr, float k)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] *= k;
            }
        }

        /// <summary>
        /// Smooths in place with the kernel [1 2 1]/4, applied iterations times; repeated passes
        /// approach a Gaussian. The ends are kept by clamping the neighbours.
        /// </summary>
        public static void GaussSmooth(float[] arr, int iterations)
        {
            if (arr.Length < 2) return;
            float[] tmp = new float[arr.Length];
            for (int it = 0; it < iterations; it++)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    float prev = arr[Math.Max(i - 1, 0)];
                    float next = arr[Math.Min(i + 1, arr.Length - 1)];
                    tmp[i] = (prev + 2f * arr[i] + next) * 0.25f;
                }
                Array.Copy(tmp, arr, arr.Length);
            }
        }

        public static float Average(this float[] arr)
        {
            if (arr.Length == 0) return 0f;
            double sum = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                sum += arr[i];
            }
            return (float)(sum / arr.Length);
        }

        /// <summary>A stable hash of the values (FNV-1a over their bits), the same on every run.</summary>
        public static int GetHash(float[] arr)
        {
            unchecked
            {
                uint hash = 2166136261;
                for (int i = 0; i < arr.Length; i++)
                {
                    uint bits = (uint)BitConverter.SingleToInt32Bits(arr[i]);
                    for (int b = 0; b < 4; b++)
                    {
                        hash = (hash ^ (bits & 0xFF)) * 16777619;
                        bits >>= 8;
                    }
                }
                return (int)hash;
            }
        }
    }
}
