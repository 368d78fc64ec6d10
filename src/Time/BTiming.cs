/*
 * Shared base for the time types. It holds the frame rate and a mode flag, true for times of day
 * and false for durations, and converts between frame counts and "HH:MM:SS?FF" text. Decoding
 * turns hours, minutes, seconds and frames into a frame count for each rate; ToComp does the
 * reverse, and EncodeTcString formats its output with the rate's frame separator. DF30 and DF60
 * use a drop-frame count in time-of-day mode. Otherwise those two rates, and DF24 in both modes,
 * round on the FPS value.
 */
using System;
using MelreLio.EnumPattern;
using MelreLio.JsonLib;

namespace MelreLio.Time
{
    public abstract class BTiming
    {
        protected FrameRate frameRate;
        /// <summary>
        /// True for BDateTime and BTimeCode and false for BDuration; it only changes the DF30 and
        /// DF60 conversions.
        /// </summary>
        protected bool fodMode;

        public BTiming(FrameRate frameRate, bool fodMode)
        {
            this.frameRate = frameRate;
            this.fodMode = fodMode;
        }

        public BTiming(JsonObject jo, bool fodMode)
        {
            this.fodMode = fodMode;
            // Unknown labels fall back to NDF25 in FrameRateLookup.
            frameRate = FrameRateLookup.FromString(jo.GetString("frameRate"));
        }

        public FrameRate GetFrameRate()
        {
            return frameRate;
        }

        protected void AddToJson(JsonObject jo)
        {
            jo.AddString("frameRate",frameRate.GetAttr().Label);
        }

        protected int DecodeTcString(string tcString)
        {
            int hh = 0, mm = 0, ss = 0, ff = 0;
            // Only 11-character text is parsed, by fixed positions. The character at index 8 is
            // not checked, so any separator works. Any other length decodes as 00:00:00:00.
            if (tcString.Length == 11)
            {
                hh = Int32.Parse(tcString.Substring(0, 2));
                mm = Int32.Parse(tcString.Substring(3, 2));
                ss = Int32.Parse(tcString.Substring(6, 2));
                ff = Int32.Parse(tcString.Substring(9, 2));
            }
            return DecodeTcComponents(hh, mm, ss, ff, frameRate, fodMode);
        }

        protected static int DecodeTcComponents(int hh, int mm, int ss, int ff, FrameRate frameRate, bool fodMode)
        {
            int totalFrames = 0;
            switch (frameRate)
            {
                case FrameRate.NDF25:
                    // Reduced modulo one day of frames, so 24:00:00:00 wraps to 0; for example,
                    // 01:00:02:11 is 90000 + 50 + 11 = 90061.
                    totalFrames = (ff + ss * 25 + mm * 25 * 60 + hh * 25 * 60 * 60) % 2160000;
                    break;
                case FrameRate.NDF24:
                    totalFrames = (ff + ss * 24 + mm * 24 * 60 + hh * 24 * 60 * 60) % 2073600;
                    break;
                case FrameRate.NDF50:
                    totalFrames = (ff + ss * 50 + mm * 50 * 60 + hh * 50 * 60 * 60) % 4320000;
                    break;
                case FrameRate.DF30:
                    if (fodMode)
                    {
                        // Takes the nominal 30 fps count less 2 frame numbers for every minute not
                        // divisible by ten. For example, 00:01:00;02 gives 1800 + 2 - 2 = 1800,
                        // and 00:10:00;00 gives 18000 - 18 = 17982. The result is not reduced
                        // modulo a day.
                        totalFrames = 108000 * hh + 1800 * mm + 30 * ss + ff - 2 * (60 * hh + mm - (60 * hh + mm) / 10);
                    }
                    else
                    {
                        totalFrames = NonFodDecode(hh, mm, ss, ff, frameRate);
                    }
                    break;
                case FrameRate.DF24:
                    if (fodMode)
                    {
                        totalFrames = NonFodDecode(hh, mm, ss, ff, frameRate);
                    }
                    else
                    {
                        totalFrames = NonFodDecode(hh, mm, ss, ff, frameRate);
                    }
                    break;
                case FrameRate.DF60:
                    if (fodMode)
                    {
                        // Same scheme at 60 fps, dropping 4 numbers per minute: 00:10:00:00 gives
                        // 36000 - 36 = 35964.
                        totalFrames = 216000 * hh + 3600 * mm + 60 * ss + ff - 4 * (60 * hh + mm - (60 * hh + mm) / 10);
                    }
                    else
                    {
                        totalFrames = NonFodDecode(hh, mm, ss, ff, frameRate);
                    }
                    break;
            }
            // A rate with no case above returns 0.
            return totalFrames;
        }

        private static int NonFodDecode(int hh, int mm, int ss, int ff, FrameRate frameRate)
        {
            var fps= frameRate.GetAttr().FPS;
            // Uses the FPS as a double and rounds with Convert.ToInt32, to even on a tie, so
            // fractional rates map each second to the nearest frame.
            var fTime = ff + ss * fps + mm * fps * 60  + hh * fps * 60 * 60;
            return Convert.ToInt32(fTime);
        }

        protected void ToComp(int frames, out int hh, out int mm, out int ss, out int ff, out string sign)
        {
            // Works on the magnitude and returns the sign separately, so -25 at NDF25 gives "-"
            // and 00:00:01:00.
            if (frames<0)
            {
                frames *= -1;
                sign = "-";
            } else
            {
                sign = "";
            }
            

            switch (frameRate)
            {
                case FrameRate.NDF24:
                    hh = (frames / 86400) % 24 ;
                    mm = (frames / 1440) % 60;
                    ss = (frames / 24) % 60;
                    ff = frames % 24;
                    break;
                case FrameRate.NDF25:
                    // Hours are reduced modulo 24, so a day or more wraps; for example, 90061
                    // gives 01:00:02:11.
                    hh = (frames / 90000) % 24;
                    mm = (frames / 1500) % 60;
                    ss = (frames / 25) % 60;
                    ff = (frames % 25);
                    break;
                case FrameRate.NDF50:
                    hh = (frames / 180000) % 24;
                    mm = (frames / 3000) % 60;
                    ss = (frames / 50) % 60;
                    ff = (frames % 50);
                    break;
                case FrameRate.DF30:
                        if (fodMode) {
                            // Adds back 18 numbers per full 17982-frame ten minutes and 2 per
                            // later minute in the block; for example, 1800 gives 1800 + 2 = 1802,
                            // shown as 00:01:00;02. C# division truncates toward zero, so the
                            // first two frames of a block, where the numerator is negative, add
                            // nothing.
                            int frames2 = frames + 18*(frames/17982) + 2*((frames%17982-2)/1798);
                            hh = (frames2/108000)%24;
                            mm = (frames2/1800)%60;
                            ss = (frames2/30)%60;
                            ff = frames2%30;
                        }
                        else
                        {
                            // non fod encoding is actually using a rounded value of the rate all the time
                            NonFodEncode(frames, out hh, out mm, out ss, out ff);
                        }
                    break;
                case FrameRate.DF24:
                    if (fodMode)
                    {
                        NonFodEncode(frames, out hh, out mm, out ss, out ff);
                     }
                    else
                     {
                        NonFodEncode(frames, out hh, out mm, out ss, out ff);
                     }
                    break;
                case FrameRate.DF60:
                    if (fodMode)
                    {
                        // Inverse of the DF60 decode: 35964 frames per 10 minutes, 3596 per
                        // dropped-frame minute, re-adding the skipped numbers.
                        int frames2 = frames + 36 * (frames / 35964) + 4 * ((frames % 35964 - 4) / 3596);
                        // For example, 3600 frames gives 3600 + 4 = 3604, shown as 00:01:00:04,
                        // which the DF60 decode maps back to 3600.
                        hh = (frames2 / 216000) % 24;
                        mm = (frames2 / 3600) % 60;
                        ss = (frames2 / 60) % 60;
                        ff = frames2 % 60;
                    }
                    else
                    {
                        NonFodEncode(frames, out hh, out mm, out ss, out ff);
                    }
                    break;
                default:
                    // Unhandled rates give 00:00:00:00.
                    hh = mm = ss = ff = 0;
                    break;
            }
        }

        protected string EncodeTcString(int frames)
        {
            ToComp(frames, out int hh, out int mm, out int ss, out int ff, out string sign);
            // Writes the sign, then two-digit fields, with the rate's own separator before the
            // frames; hours are already below 24 here.
            return $"{sign}{hh:D2}:{mm:D2}:{ss:D2}{frameRate.GetAttr().FrameSeparator}{ff:D2}";
        }

        private void NonFodEncode(int frames, out int hh, out int mm, out int ss, out int ff)
        {
            var fps = frameRate.GetAttr().FPS;
            // The second is the last one whose first frame, rounded as NonFodDecode rounds it, is
            // not after this frame, and ff counts on from that frame, so ff stays below the rate
            // and the text decodes back to the same frame.
            double dt = (frames + 0.5) / fps;
            double dt2 = Math.Truncate(dt);
            int rem = Convert.ToInt32(dt2);
            // For example, frame 60 at 25 FPS: 60.5 / 25 = 2.42, so the second is 2 and ff = 60 -
            // 50 = 10, giving 00:00:02:10.
            ff = frames - Convert.ToInt32(dt2 * fps);

            hh = (rem/3600)%24;
            mm = (rem/60)%60;
            ss = rem % 60;
        }
    }
}
