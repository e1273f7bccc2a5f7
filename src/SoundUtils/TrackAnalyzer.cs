/*
 * Turns an FMOD sound into data for beat detection. AnalyzeTrack decodes the sound to mono, slices
 * it into half-overlapping windows and yields per-window FFT magnitude spectra and RMS levels.
 * GetBeatmap then sums a band of bins per window. It marks windows whose band sum beats the recent
 * maximum, a moving average, the next four windows and a small floor. Window weights come from
 * GetWindow, which picks one of the three public window formulas or an inline Hann formula.
 */
using System;
using System.Runtime.InteropServices;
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
        /// Reads the sound's PCM through FMOD, mixed to mono, and cuts it into windowsCount windows
        /// of windowSize samples at a hop of half a window (past the end the samples are zero). Each
        /// window is weighted by the window function and transformed by FFT.CalculateFFT.
        /// spectrogram[window][bin] holds the magnitudes of bins 0 to windowSize/2 - 1, and
        /// amplitudes[window] the window's RMS loudness. The windows are computed in parallel by at
        /// most threadsCount tasks. The sound is left seeked to its start, ready to play.
        /// </summary>
        public static void AnalyzeTrack(FMOD.Sound sound, int windowSize, FFTWindowing windowing, uint windowsCount, int threadsCount, out float[][] spectrogram, out float[] amplitudes)
        {
            float[] mono = ReadMono(sound);
            // With windowSize 1024 the hop is 512, so window w covers samples 512w to 512w + 1023
            // and neighbours share half their samples.
            int hop = windowSize / 2;
            // windowSize should be a power of two, since FFT.CalculateFFT transforms only the
            // largest power-of-two prefix; invN is 1/(N-1) so the window formulas reach their end
            // value at i = N-1.
            float invN = 1f / (windowSize - 1);
            float[] window = new float[windowSize];
            for (int i = 0; i < windowSize; i++)
                window[i] = GetWindow(windowing, i, invN);

            var outSpectrogram = new float[windowsCount][];
            var outAmplitudes = new float[windowsCount];
            // A threadsCount of 0 or less still allows one worker.
            var options = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, threadsCount) };
            Parallel.For(0, (int)windowsCount, options, w =>
            {
                // Each iteration owns its buffer and writes only index w of the output arrays;
                // mono and window are only read.
                var samples = new Vector2[windowSize];
                double squares = 0;
                long start = (long)w * hop;
                for (int i = 0; i < windowSize; i++)
                {
                    long index = start + i;
                    float v = index < mono.Length ? mono[index] : 0f;
                    // The RMS uses the raw sample before weighting, and padded zeros still count
                    // in the divisor.
                    squares += v * v;
                    samples[i] = new Vector2(v * window[i], 0f);
                }
                FFT.CalculateFFT(samples);
                // Only the lower half of the bins is kept; for real input the upper half mirrors
                // it.
                var bins = new float[windowSize / 2];
                for (int i = 0; i < bins.Length; i++)
                    bins[i] = samples[i].magnitude;
                outSpectrogram[w] = bins;
                outAmplitudes[w] = (float)Math.Sqrt(squares / windowSize);
            });

            sound.seekData(0);
            spectrogram = outSpectrogram;
            amplitudes = outAmplitudes;
        }

        /// <summary>
        /// The window functions. Magic is the Hann window; WaveZero, like None, leaves the wave
        /// unweighted.
        /// </summary>
        static float GetWindow(FFTWindowing windowing, int i, float invN_Minus1)
        {
            switch (windowing)
            {
                case FFTWindowing.BlackmanHarris: return GetWindow_BlackmanHarris(i, invN_Minus1);
                case FFTWindowing.Blackman: return GetWindow_Blackman(i, invN_Minus1);
                case FFTWindowing.Hamming: return GetWindow_Hamming(i, invN_Minus1);
                // With N = 1024, i = 0 and i = 1023 give 0 and the middle gives about 1.
                case FFTWindowing.Magic: return 0.5f - 0.5f * Mathf.Cos(2 * Mathf.PI * i * invN_Minus1);
                default: return 1f;
            }
        }

        /// <summary>The whole sound as mono float samples, read from its start.</summary>
        static float[] ReadMono(FMOD.Sound sound)
        {
            // The sound type is discarded; bits is the sample width of one channel.
            sound.getFormat(out _, out FMOD.SOUND_FORMAT format, out int channels, out int bits);
            sound.getLength(out uint lengthPcm, FMOD.TIMEUNIT.PCM);
            int bytesPerSample = bits / 8;
            // For example 10 s of 44.1 kHz stereo 16-bit: 441000 frames × 2 channels × 2 bytes =
            // 1,764,000 bytes.
            uint bytes = lengthPcm * (uint)(channels * bytesPerSample);
            byte[] raw = new byte[bytes];
            // readData writes through a native pointer, so the bytes go to unmanaged memory first,
            // which the finally block frees even if copying throws.
            IntPtr buffer = Marshal.AllocHGlobal((int)bytes);
            try
            {
                sound.seekData(0);
                sound.readData(buffer, bytes, out uint read);
                // Only the bytes actually read are copied; the rest of raw stays zero and decodes
                // as silence.
                Marshal.Copy(buffer, raw, 0, (int)read);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            var mono = new float[lengthPcm];
            for (int i = 0; i < mono.Length; i++)
            {
                float sum = 0f;
                for (int c = 0; c < channels; c++)
                {
                    int offset = (i * channels + c) * bytesPerSample;
                    // PCMFLOAT samples are read as 4-byte floats; every other format is read as
                    // signed 16-bit and scaled by 1/32768 into -1..1.
                    sum += format == FMOD.SOUND_FORMAT.PCMFLOAT ? BitConverter.ToSingle(raw, offset) : BitConverter.ToInt16(raw, offset) / 32768f;
                }
                // Channels are averaged: left 0.5 and right -0.1 give 0.2.
                mono[i] = sum / channels;
            }
            return mono;
        }

        /// <summary>
        /// start and end select bins [start, end) and end must not exceed windowSize/2; each output
        /// entry is the window's band sum where a beat is found and 0 elsewhere.
        /// </summary>
        public static void GetBeatmap(float[][] spectrogram, int start, int end, out float[] outBeatMap)
        {
            float[] s_sum = new float[spectrogram.Length];

            Parallel.For(0, spectrogram.Length, i =>
            {
                for (int j = start; j < end; j++)
                    s_sum[i] += spectrogram[i][j];
            });


            // maximums[i] is the largest band sum among the 16 preceding windows; entries in the
            // first and last 16 windows stay 0.
            float[] maximums = new float[spectrogram.Length];
            int mCount = 16;
                
            Parallel.For(mCount, maximums.Length - mCount, i =>
            {
                float last_max = 0;
                for (int j = i - mCount; j < i; j++)
                {
                    last_max = Math.Max(last_max, s_sum[j]);
                }

                maximums[i] = last_max;
            });
            
            
            // average[i] adds windows i-32 through i, 33 entries, and divides by 32; the first 32
            // entries stay 0.
            float[] average = new float[spectrogram.Length];
            int aCount = 32;
            

            Parallel.For(aCount, average.Length, i =>
            {
                float last_avg = 0;
                for (int j = i - aCount; j <= i; j++)
                {
                    last_avg += s_sum[j];
                }

                average[i] = last_avg / aCount;
            });

            var curmap = new float[s_sum.Length];
            

            // Stops 4 short so i + 4 stays in range, leaving the last four entries 0. Example: a
            // band sum of 0.2 after a 16-window maximum of 0.15, with average 0.1 and next values
            // 0.18, 0.1, 0.05, 0.05, is kept as 0.2. Where maximums or average is 0, that test
            // only needs a positive sum, and the 0.01 floor rejects near silence.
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
        /// Four-term Blackman-Harris: at i = 0 the terms sum to 0.00006, at the center to 1.0.
        /// </summary>
        public static float GetWindow_BlackmanHarris(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            
            return 0.35875f - 0.48829f * Mathf.Cos(2 * x * invN_Minus1) + 0.14128f * Mathf.Cos(4 * x * invN_Minus1) -
                   0.01168f * Mathf.Cos(6 * x * invN_Minus1);
        }

        /// <summary>
        /// At i = 0 this gives 0.00688; at the center 0.42659 + 0.49656 + 0.07685 = 1.0.
        /// </summary>
        public static float GetWindow_Blackman(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            return 0.42659f - 0.49656f * Mathf.Cos(2 * x * invN_Minus1) + 0.07685f * Mathf.Cos(4 * x * invN_Minus1);
        }
        

        /// <summary>
        /// Ranges from 0.08 at the ends to 1.0 at the center.
        /// </summary>
        public static float GetWindow_Hamming(int i, float invN_Minus1)
        {
            var x = Mathf.PI * i;
            return 0.54f - 0.46f * Mathf.Cos(2 * x * invN_Minus1);
        }
    }
}
