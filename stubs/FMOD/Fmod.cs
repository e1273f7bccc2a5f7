// Stand-in for the FMOD low-level C# wrapper (namespace FMOD). createSound decodes the whole file
// (WAV through NAudio.Core, MP3 through NLayer, OGG through NVorbis) into float PCM; a Sound keeps
// it and reports its length and format, and readData gives it as float PCM. A channel's position
// advances with the engine stand-in's unscaled clock while it plays and is not paused. The FFT DSP
// returns the spectrum of the samples at its channel's position.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT { OK, ERR_FILE_NOTFOUND, ERR_FORMAT, ERR_INVALID_PARAM, ERR_INVALID_HANDLE }

    [Flags]
    public enum MODE : uint
    {
        LOOP_OFF = 1, OPENONLY = 2048, ACCURATETIME = 16384
    }

    public enum TIMEUNIT : uint { MS = 1, PCM = 2, PCMBYTES = 4 }
    public enum INITFLAGS : uint { NORMAL = 0 }
    public enum SOUND_TYPE { MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum SOUND_FORMAT { PCMFLOAT = 5 }

    public enum DSP_TYPE { FFT = 21 }
    public enum DSP_FFT { WINDOWSIZE, WINDOWTYPE, SPECTRUMDATA }

    public struct CHANNELCONTROL_DSP_INDEX
    {
        public const int TAIL = -3;
    }

    public delegate RESULT CHANNEL_CALLBACK(IntPtr channelcontrol, int controltype, int callbacktype, IntPtr commanddata1, IntPtr commanddata2);

    public class ChannelGroup { }

    public static class Factory
    {
        public static RESULT System_Create(out System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        /// <summary>
        /// The channel count and flags are ignored here, and no output device is opened, so nothing
        /// is ever heard, unlike FMOD's init.
        /// </summary>
        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata) => RESULT.OK;

        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = null;
            if (!File.Exists(name)) return RESULT.ERR_FILE_NOTFOUND;
            try { sound = Sound.Decode(name); }
            catch (Exception) { return RESULT.ERR_FORMAT; }
            return RESULT.OK;
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = new Channel(sound, paused);
            return sound.released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp)
        {
            dsp = new DSP();
            return type == DSP_TYPE.FFT ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }
    }

    public class Sound
    {
        internal float[] samples;   // interleaved
        internal int channels, rate;
        internal SOUND_TYPE type;
        internal bool released;

        internal uint LengthPcm => (uint)(samples.Length / channels);

        internal static Sound Decode(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var data = new List<float>();
            var buf = new float[16384];
            int n;
            var s = new Sound();
            if (ext == ".mp3")
            {
                using (var mp3 = new NLayer.MpegFile(path))
                {
                    s.rate = mp3.SampleRate; s.channels = mp3.Channels; s.type = SOUND_TYPE.MPEG;
                    while ((n = mp3.ReadSamples(buf, 0, buf.Length)) > 0) data.AddRange(new ArraySegment<float>(buf, 0, n));
                }
            }
            else if (ext == ".ogg")
            {
                using (var ogg = new NVorbis.VorbisReader(path))
                {
                    s.rate = ogg.SampleRate; s.channels = ogg.Channels; s.type = SOUND_TYPE.OGGVORBIS;
                    while ((n = ogg.ReadSamples(buf, 0, buf.Length)) > 0) data.AddRange(new ArraySegment<float>(buf, 0, n));
                }
            }
            else
            {
                using (var wav = new NAudio.Wave.WaveFileReader(path))
                {
                    var provider = NAudio.Wave.WaveExtensionMethods.ToSampleProvider(wav);
                    s.rate = wav.WaveFormat.SampleRate; s.channels = wav.WaveFormat.Channels; s.type = SOUND_TYPE.WAV;
                    while ((n = provider.Read(buf, 0, buf.Length)) > 0) data.AddRange(new ArraySegment<float>(buf, 0, n));
                }
            }
            s.samples = data.ToArray();
            return s;
        }

        public RESULT getLength(out uint length, TIMEUNIT unit)
        {
            length = 0;
            if (released) return RESULT.ERR_INVALID_HANDLE;
            switch (unit)
            {
                case TIMEUNIT.MS: length = (uint)(LengthPcm * 1000L / rate); break;
                case TIMEUNIT.PCM: length = LengthPcm; break;
                case TIMEUNIT.PCMBYTES: length = LengthPcm * (uint)channels * 4; break;
            }
            return RESULT.OK;
        }

        public RESULT getFormat(out SOUND_TYPE type, out SOUND_FORMAT format, out int channels, out int bits)
        {
            // This stub always reports 32-bit float PCM, matching the floats its readData copies;
            // FMOD reports the file's own format, such as 16-bit PCM for a 16-bit WAV, and
            // readData then gives data in that format.
            type = this.type; format = SOUND_FORMAT.PCMFLOAT; channels = this.channels; bits = 32;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getDefaults(out float frequency, out int priority)
        {
            frequency = rate; priority = 128;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        int readPosition;

        public RESULT seekData(uint pcm)
        {
            readPosition = (int)Math.Min(pcm, LengthPcm) * channels;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>Copies float PCM from the read position into buffer; read is the bytes written.</summary>
        public RESULT readData(IntPtr buffer, uint length, out uint read)
        {
            int count = (int)Math.Min(length / 4, (uint)(samples.Length - readPosition));
            Marshal.Copy(samples, readPosition, buffer, count);
            readPosition += count;
            read = (uint)count * 4;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT release()
        {
            released = true;
            return RESULT.OK;
        }
    }

    public class Channel
    {
        internal readonly Sound sound;
        double position;
        float lastClock, volume = 1f;
        bool paused, stopped;

        internal Channel(Sound sound, bool paused)
        {
            this.sound = sound;
            this.paused = paused;
            lastClock = UnityEngine.Time.unscaledTime;
        }

        void Advance()
        {
            float now = UnityEngine.Time.unscaledTime;
            if (!paused && !stopped) position += (now - lastClock) * (double)sound.rate;
            lastClock = now;
            // At the end the position is clamped and the channel is only marked stopped, and its
            // later calls still return OK; FMOD frees a finished channel, so later calls on it
            // return ERR_INVALID_HANDLE.
            if (position >= sound.LengthPcm) { position = sound.LengthPcm; stopped = true; }
        }

        internal int PositionPcm { get { Advance(); return (int)position; } }

        public RESULT getPosition(out uint pos, TIMEUNIT unit)
        {
            Advance();
            pos = unit == TIMEUNIT.MS ? (uint)(position * 1000 / sound.rate) : (uint)position;
            return RESULT.OK;
        }

        public RESULT setPosition(uint pos, TIMEUNIT unit)
        {
            Advance();
            position = Math.Min(unit == TIMEUNIT.MS ? pos * (double)sound.rate / 1000 : pos, sound.LengthPcm);
            return RESULT.OK;
        }

        public RESULT setPaused(bool value) { Advance(); paused = value; return RESULT.OK; }
        public RESULT getPaused(out bool value) { Advance(); value = paused; return RESULT.OK; }
        /// <summary>
        /// Stopping only sets a flag, and the channel keeps answering with OK; in FMOD the handle
        /// of a stopped channel becomes invalid.
        /// </summary>
        public RESULT stop() { Advance(); stopped = true; return RESULT.OK; }
        public RESULT setVolume(float value) { volume = value; return RESULT.OK; }

        /// <summary>
        /// The index is ignored and the DSP is simply tied to this channel's samples, where FMOD
        /// inserts the DSP at that place in the channel's DSP chain.
        /// </summary>
        public RESULT addDSP(int index, DSP dsp)
        {
            dsp.channel = this;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// The FFT DSP. SPECTRUMDATA points to FMOD's layout: int length, int numchannels, then 32
    /// pointers to each channel's magnitudes (length = window size; the upper half mirrors the
    /// lower), for the window of samples that ends at the channel's position.
    /// </summary>
    public class DSP
    {
        internal Channel channel;
        int windowSize = 2048;
        IntPtr block;
        IntPtr[] spectra = new IntPtr[0];

        public RESULT setParameterInt(int index, int value)
        {
            // Only the window size is kept; WINDOWTYPE and every other parameter are ignored, so
            // the spectrum is taken with no window function, while FMOD's FFT applies a Hamming
            // window by default.
            if (index == (int)DSP_FFT.WINDOWSIZE) windowSize = value;
            return RESULT.OK;
        }

        public RESULT getParameterData(int index, out IntPtr data, out uint length)
        {
            data = IntPtr.Zero;
            length = 0;
            if (index != (int)DSP_FFT.SPECTRUMDATA || channel == null) return RESULT.ERR_INVALID_PARAM;
            var s = channel.sound;
            int n = windowSize, end = channel.PositionPcm;
            if (block == IntPtr.Zero)
            {
                block = Marshal.AllocHGlobal(8 + 32 * IntPtr.Size);
                spectra = new IntPtr[s.channels];
                for (int c = 0; c < spectra.Length; c++) spectra[c] = Marshal.AllocHGlobal(n * 4);
            }
            Marshal.WriteInt32(block, 0, n);
            Marshal.WriteInt32(block, 4, spectra.Length);
            for (int c = 0; c < spectra.Length; c++)
            {
                var re = new double[n];
                var im = new double[n];
                for (int i = 0; i < n; i++)
                {
                    int frame = end - n + i;
                    re[i] = frame >= 0 && frame < s.LengthPcm ? s.samples[frame * s.channels + c] : 0;
                }
                Transform(re, im);
                var mags = new float[n];
                for (int k = 0; k < n; k++) mags[k] = (float)(2 * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n);
                Marshal.Copy(mags, 0, spectra[c], n);
                Marshal.WriteIntPtr(block, 8 + c * IntPtr.Size, spectra[c]);
            }
            data = block;
            length = (uint)(8 + 32 * IntPtr.Size);
            return RESULT.OK;
        }

        /// <summary>In-place radix-2 FFT; n is a power of two.</summary>
        static void Transform(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(ang * k), wi = Math.Sin(ang * k);
                        double xr = re[i + k + len / 2] * wr - im[i + k + len / 2] * wi;
                        double xi = re[i + k + len / 2] * wi + im[i + k + len / 2] * wr;
                        re[i + k + len / 2] = re[i + k] - xr; im[i + k + len / 2] = im[i + k] - xi;
                        re[i + k] += xr; im[i + k] += xi;
                    }
            }
        }
    }
}
