/*
 * Holds a read-only snapshot of a file's technical metadata and converts it to and from JSON.
 * ToJson nests the duration, start timecode, video track and audio tracks through their own ToJson
 * methods. The JSON constructor rebuilds each of them from the matching key, so an object written
 * by ToJson is read back through the same keys.
 */
using System;
using System.Collections.Generic;
using MelreLio.EnumPattern;
using MelreLio.JsonLib;
using MelreLio.Time;

namespace MelreLio.MediaInformation
{
    public class TechMetadata
    {
        public DateTime Captured { get; }
        public string Format { get; }
        public string Wrapper { get; }
        public FrameRate FrameRate { get; }
        public BDuration Duration { get; }
        public BTimeCode InCode { get; }
        public VideoTrack VideoTrack { get; }
        public AudioTrack[] AudioTracks { get; }

        public TechMetadata(DateTime captured, string format, string wrapper, FrameRate frameRate, BDuration duration,
                            BTimeCode inCode, VideoTrack videoTrack, AudioTrack[] audioTracks)
        {
            Captured = captured;
            Format = format;
            Wrapper = wrapper;
            FrameRate = frameRate;
            Duration = duration;
            InCode = inCode;
            VideoTrack = videoTrack;
            AudioTracks = audioTracks;
        }

        public TechMetadata(JsonObject jo)
        {
            // captured holds the ISO text written by ToJson, parsed back with DateTime.Parse.
            Captured = DateTime.Parse(jo.GetString("captured"));
            Format = jo.GetString("format");
            Wrapper = jo.GetString("wrapper");
            // The frame rate travels as its label and is turned back into the enum by
            // FrameRateLookup.
            FrameRate = FrameRateLookup.FromString(jo.GetString("frameRate"));
            Duration = new BDuration(jo.GetObject("duration"));
            // The start timecode is stored under inTimecode, not under a key named after InCode.
            InCode = new BTimeCode(jo.GetObject("inTimecode"));
            VideoTrack = new VideoTrack(jo.GetObject("videoTrack"));
            List<JsonObject> jt = jo.GetObjectArray("audioTracks");
            // Tracks are rebuilt in array order.
            AudioTracks = new AudioTrack[jt.Count];
            for (int i = 0; i < jt.Count; i++)
            {
                AudioTracks[i] = new AudioTrack(jt[i]);
            }
        }

        public JsonObject ToJson()
        {
            JsonObject jo = new JsonObject();
            jo.AddString("captured", TimeFunctions.GetAsIso(Captured));
            jo.AddString("format", Format);
            jo.AddString("wrapper", Wrapper);
            jo.AddString("frameRate", FrameRate.GetAttr().Label);
            jo.AddObject("duration", Duration.ToJson());
            jo.AddObject("inTimecode", InCode.ToJson());
            jo.AddObject("videoTrack", VideoTrack.ToJson());
            JsonArray ja = jo.AddArray("audioTracks");
            foreach (AudioTrack track in AudioTracks)
            {
                ja.Add(track.ToJson());
            }
            return jo;
        }
    }
}
