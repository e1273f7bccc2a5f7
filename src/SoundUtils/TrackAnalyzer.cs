using System;
using System.Threading.Tasks;
using MathUtilsUnity;
using UnityEngine;

namespace SoundUtils
{
    public class TrackAnalyzer : MonoBehaviour
    {
        public enum FFTWindowing
        {
            None,
            BlackmanHarris,
            Blackman,
            Hamming,
            Magic,
            WaveZero
        }

        /// <summary>
        /// Builds a peak map from a spectrogram indexed [frame][bin]: each frame sums bins start to
        /// end-1 and keeps that sum only where it is a local peak. Output has one entry per frame;
        /// zero means no beat.
        /// </summary>
        public static void GetBeatmap(float[][] spectrogram, int start, int end, out float[] outBeatMap)
        {
            float[] s_sum = new float[spectrogram.Length];

            // Each frame writes only its own s_sum slot, so the parallel loop needs no locking.
            Parallel.For(0, spectrogram.Length, i =>
            {
                for (int j = start; j < end; j++)
                    s_sum[i] += spectrogram[i][j];
            });


            float[] maximums = new float[spectrogram.Length];
            int mCount = 16;
                
            // Frames closer than 16 to either end keep a maximum of 0, so there only the other
            // tests decide.
            Parallel.For(mCount, maximums.Length - mCount, i =>
            {
                float last_max = 0;
                // The maximum covers the 16 frames before i and excludes i itself, so frame i must
                // beat all of them.
                for (int j = i - mCount; j < i; j++)
                {
                    last_max = Math.Max(last_max, s_sum[j]);
                }

                maximums[i] = last_max;
            });
            
            
            float[] average = new float[spectrogram.Length];
            int aCount = 32;
            

            // Frames below 32 keep an average of 0.
            Parallel.For(aCount, average.Length, i =>
            {
                float last_avg = 0;
                // This window spans 33 frames (i-32 through i) but is divided by 32, so the value
                // runs about 3% above a true mean.
                for (int j = i - aCount; j <= i; j++)
                {
                    last_avg += s_sum[j];
                }

                average[i] = last_avg / aCount;
            });

            var curmap = new float[s_sum.Length];
            

            // The last 4 frames are never set and stay 0, because each test reads up to i+4.
            for (int i = 0; i < s_sum.Length - 4; i++)
            {
                if (s_sum[i] > maximums[i] &&
                    s_sum[i] > average[i] &&
                    s_sum[i] > s_sum[i + 1] &&
                    s_sum[i] > s_sum[i + 2] &&
                    s_sum[i] > s_sum[i + 3] &&
                    s_sum[i] > s_sum[i + 4] &&
                    s_sum[i] > 0.01f)
                {
                    curmap[i] = s_sum[i];
                }
                else
                {
                    curmap[i] = 0;
                }
            }

            outBeatMap = curmap;
        }
        
        /// <summary>
        /// invN_Minus1 is 1/(N-1) for window length N; i runs from 0 to N-1.
        /// </summary>
        public static float GetWindow_BlackmanHarris(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            
            // Four-term Blackman-Harris; at i=0 it gives 0.35875-0.48829+0.14128-0.01168 =
            // 0.00006.
            return 0.35875f - 0.48829f * Mathf.Cos(2 * x * invN_Minus1) + 0.14128f * Mathf.Cos(4 * x * invN_Minus1) -
                   0.01168f * Mathf.Cos(6 * x * invN_Minus1);
        }

        public static float GetWindow_Blackman(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            return 0.42659f - 0.49656f * Mathf.Cos(2 * x * invN_Minus1) + 0.07685f * Mathf.Cos(4 * x * invN_Minus1);
        }
        

        /// <summary>
        /// Hamming never reaches zero: at i=0 it is 0.54-0.46 = 0.08.
        /// </summary>
        public static float GetWindow_Hamming(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            return 0.54f - 0.46f * Mathf.Cos(2 * x * invN_Minus1);
        }
    }
}
