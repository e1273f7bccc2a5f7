/*
 * Computes an in-place radix-2 discrete Fourier transform of complex samples held as Vector2 (x
 * real, y imaginary), using the negative-exponent sign and dividing every output by the transform
 * length. It first puts the samples into bit-reversed index order. It then runs log2(N) butterfly
 * stages whose twiddle factors come from repeated complex multiplication, halving the step angle
 * after each stage. Only the largest power-of-two prefix of the array is transformed.
 */
using System;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace MathUtilsUnity
{
    public class FFT
    {
        [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
        [Il2CppSetOption(Option.NullChecks, false)]
        unsafe public static void CalculateFFT(Vector2[] aSamples)
        {
            fixed(Vector2* pSamples = aSamples)
            {
                // calculate log2 of the number of samples
                int nLog = (int)Math.Log(aSamples.Length, 2);

                // nBits is 2^nLog, the largest power of two not above the length; for 1000 samples
                // nLog is 9 and nBits 512, and samples past nBits are left as they are, including
                // by the final scaling.
                int nBits = 1;

                for (int i = 0; i < nLog; i++)
                    nBits <<= 1;

                int nHalf = nBits >> 1;

                int j = 0;

                // Bit-reversal permutation: j tracks the bit-reversed value of i, and swapping
                // only when i < j exchanges each pair once. For 8 samples the swaps are 1 with 4
                // and 3 with 6. The last index reverses to itself, so the loop stops one short.
                for (int i = 0; i < nBits - 1; i++)
                {

                    if (i < j)
                    {
                        Vector2 temp = aSamples[i];
                        aSamples[i] = aSamples[j];
                        aSamples[j] = temp;
                    }

                    int k = nHalf;

                    // Adds one to j in reversed bit order by clearing set bits from the top until
                    // a clear one is found and then setting it; for 8 samples j = 6 (110) becomes
                    // 1 (001).
                    while (k <= j)
                    {
                        j -= k;
                        k >>= 1;
                    }

                    j += k;
                }

                // variables for fft computation

                var 
                    zReal = -1.0f;
                // zReal and zImag hold the cosine and sine of the current stage's twiddle step.
                // The first stage step is -1, an angle of pi.
                var
                    zImag = 0.0f;
                int angleNumeric = 1;

                for (int l = 0; l < nLog; l++)
                {
                    // m is the distance between the two inputs of a butterfly; angleNumeric
                    // becomes the group size 2m for this stage.
                    int m = angleNumeric;
                    angleNumeric <<= 1;
                    var
                        curPowerReal = 1.0f;
                    var
                        curPowerImaginary = 0.0f;

                    // curPower steps through z^0 .. z^(m-1), one twiddle per butterfly position,
                    // and each twiddle is applied to that position in every group because k steps
                    // by the group size.
                    for (int i = 0; i < m; i++)
                    {
                        // Kept because curPowerReal is overwritten before the imaginary part of
                        // the product is computed.
                        var last_powReal = curPowerReal;
                        
                        for (int k = i; k < nBits; k += angleNumeric)
                        {
                            // Butterfly t = w * x[n]; x[n] = x[k] - t; x[k] = x[k] + t. x[n] is
                            // written first, so x[k] still holds its old value when the difference
                            // is taken.
                            int n = k + m;

                            Vector2* p_2 = &pSamples[n];

                            float tempReal = curPowerReal * p_2->x - curPowerImaginary * p_2->y;
                            float tempImag = curPowerReal * p_2->y + curPowerImaginary * p_2->x;

                            p_2->x = aSamples[k].x - tempReal;
                            p_2->y = aSamples[k].y - tempImag;

                            aSamples[k].x += tempReal;
                            aSamples[k].y += tempImag;
                        }
                        
                        curPowerReal = curPowerReal * zReal - curPowerImaginary * zImag;
                        curPowerImaginary = last_powReal * zImag + curPowerImaginary * zReal;
                    }
                    
                    // Half-angle formulas move z from angle θ to θ/2 with a negative sine: -1
                    // becomes (0, -1), then about (0.7071, -0.7071). zImag must be computed before
                    // zReal because both read the old cosine.
                    zImag = -Mathf.Sqrt((1.0f - zReal) / 2.0f);
                    zReal = Mathf.Sqrt((1f + zReal) / 2.0f);
                }

                // Dividing by N means a constant input of 1 over 8 samples gives bin 0 equal to 1
                // rather than 8.
                var dataSizeI = 1 / (float) nBits;
                // normalizing result
                for (int i = 0; i < nBits; i++)
                {
                    aSamples[i].x *= dataSizeI;
                    aSamples[i].y *= dataSizeI;
                }
            }
            

        }
    }
}
