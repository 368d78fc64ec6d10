/*
 * Holds the sample rate, bit depth and channel count of one audio stream, read-only once built. It
 * is filled either directly or from a JSON object, and ToJson writes the same sampleRate, bits and
 * channels keys, so the two round-trip.
 */
using MelreLio.JsonLib;

namespace MelreLio.MediaInformation
{
    public class AudioTrack
    {
        public int SampleRate { get; }
        public int Bits { get; }
        public int Channels { get; }

        public AudioTrack(int sampleRate, int bits, int channels)
        {
            SampleRate = sampleRate;
            Bits = bits;
            Channels = channels;
        }

        public AudioTrack(JsonObject jo)
        {
            SampleRate = jo.GetInt("sampleRate");
            Bits = jo.GetInt("bits");
            Channels = jo.GetInt("channels");
        }

        public JsonObject ToJson()
        {
            JsonObject jo = new JsonObject();
            jo.AddInteger("sampleRate", SampleRate);
            jo.AddInteger("bits", Bits);
            jo.AddInteger("channels", Channels);
            return jo;
        }
    }
}
