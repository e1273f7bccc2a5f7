// Stand-in for the FMOD low-level C# wrapper (namespace FMOD). createSound decodes the whole file
// (WAV through NAudio.Core, MP3 through NLayer, OGG through NVorbis) into float PCM; a Sound keeps
// it and reports its length and format.
using System;
using System.Collections.Generic;
using System.IO;

namespace FMOD
{
    public enum RESULT { OK, ERR_FILE_NOTFOUND, ERR_FORMAT, ERR_INVALID_PARAM, ERR_INVALID_HANDLE }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0, LOOP_OFF = 1, LOOP_NORMAL = 2, _2D = 8, _3D = 16, CREATESTREAM = 128, CREATESAMPLE = 256,
        OPENONLY = 2048, ACCURATETIME = 16384
    }

    public enum TIMEUNIT : uint { MS = 1, PCM = 2, PCMBYTES = 4 }
    public enum INITFLAGS : uint { NORMAL = 0 }
    public enum SOUND_TYPE { UNKNOWN, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum SOUND_FORMAT { NONE, PCM8, PCM16, PCM24, PCM32, PCMFLOAT }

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
        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata) => RESULT.OK;

        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = null;
            if (!File.Exists(name)) return RESULT.ERR_FILE_NOTFOUND;
            try { sound = Sound.Decode(name); }
            catch (Exception) { return RESULT.ERR_FORMAT; }
            return RESULT.OK;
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
            type = this.type; format = SOUND_FORMAT.PCMFLOAT; channels = this.channels; bits = 32;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getDefaults(out float frequency, out int priority)
        {
            frequency = rate; priority = 128;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT release()
        {
            released = true;
            return RESULT.OK;
        }
    }
}
