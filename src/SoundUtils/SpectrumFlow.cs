/*
 * Attaches an FMOD FFT DSP to the player's channel and, every frame, copies its first channel's
 * spectrum into a raw buffer, then builds a weighted half-size copy and a volume-scaled total of
 * it. Init must run, with player.ChannelObj available, before Update can read any spectrum data.
 */
using System;
using System.Runtime.InteropServices;
using FMOD;
using UnityEngine;

namespace SoundUtils
{
    
    public class SpectrumFlow : MonoBehaviour
    {
        public const int FFT_SIZE = 1024;

        public AudioPlayer player;

        public float[] spectrum_norm = new float[FFT_SIZE / 2];
        public float[] spectrum_raw = new float[0];

        public float spectrum_sum = 0;
        public float multiplier = 1.0f;

        DSP spectrumDSP;
        FFT_struct fft_struct;

        /// <summary>
        /// Scales every weighted bin; set to 0.6 on mobile platforms and left at 1 elsewhere.
        /// </summary>
        float mobileDamp = 1;

        public void Init()
        {
            if (Application.isMobilePlatform)
                mobileDamp = 0.6f;

            FmodManager.fmodSystem.createDSPByType(DSP_TYPE.FFT, out spectrumDSP);
            spectrumDSP.setParameterInt((int)DSP_FFT.WINDOWSIZE, FFT_SIZE);
            spectrumDSP.setParameterInt((int)DSP_FFT.WINDOWTYPE, 0);

            player.ChannelObj.addDSP(CHANNELCONTROL_DSP_INDEX.TAIL, spectrumDSP);
        }

        void Update()
        {
            CreateSpectrum();
        }

        void CreateSpectrum()
        {
            if (player != null)
            {
                IntPtr data;
                uint length;

                if (spectrumDSP.getParameterData((int)DSP_FFT.SPECTRUMDATA, out data, out length) == RESULT.OK)
                {
                    fft_struct = (FFT_struct)Marshal.PtrToStructure(data, typeof(FFT_struct));
                    // Reallocates only when FMOD reports a new bin count, so steady frames reuse
                    // the same array.
                    if (spectrum_raw.Length != fft_struct.length)
                        System.Array.Resize(ref spectrum_raw, fft_struct.length);

                    fft_struct.GetSpectrumForChannel(0, spectrum_raw);
                    spectrum_sum = 0;

                    for (int i = 0; i < spectrum_raw.Length / 2; i++)
                    {
                        // t goes from 0 at bin 0 to 1 at bin 511, so the weight 1.6^(4t-4) rises
                        // from about 0.153 to 1, favouring higher bins.
                        float t = (float)i / (spectrum_norm.Length - 1);
                        spectrum_norm[i] = spectrum_raw[i] * Mathf.Pow(1.6f, t * 4 - 4) * mobileDamp;
                        spectrum_sum += spectrum_norm[i];
                    }

                    // Volume and multiplier are applied once to the finished sum, not to the
                    // individual bins.
                    spectrum_sum *= player.Volume * multiplier;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FFT_struct {
            public int length;
            public int numchannels;

            /// <summary>
            /// Fixed array of 32 pointers, one per channel buffer, matching the native struct's
            /// sequential layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private IntPtr[] spectrum_internal;

            public void GetSpectrumForChannel(int channelIndex, float[] spectrum) {
                // A channel index at or beyond numchannels leaves the target array unchanged.
                if (channelIndex < numchannels)
                    Marshal.Copy(spectrum_internal[channelIndex], spectrum, 0, length);
            }
        }
    }
}
