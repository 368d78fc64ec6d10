/*
 * Reads technical metadata for a media file with the MediaInfo library and packs it into a
 * TechMetadata. getTechMetadata opens the file and gives up unless the library reports it as not
 * truncated. It then reads the format, duration, frame rate, a start timecode, the first video
 * stream and every audio stream. The result is null when the file does not exist or is truncated,
 * or when any read or parse throws, in which case the exception is logged.
 */
using System;
using System.Globalization;
using System.IO;
using MediaInfo.DotNetWrapper.Enumerations;
using MelreLio.Logging;
using MelreLio.Time;

namespace MelreLio.MediaInformation
{
    public class MediaMetadata
    {
        /// <summary>
        /// Reassigned on each call and disposed when that call's using block ends.
        /// </summary>
        private MediaInfo.DotNetWrapper.MediaInfo mediaInfo;
        public MediaMetadata()
        {
        }

        public TechMetadata getTechMetadata(string path)
        {
            TechMetadata data = null;
            if (File.Exists(path))
            {
                try
                {
                    using (mediaInfo = new MediaInfo.DotNetWrapper.MediaInfo())
                    {
                        mediaInfo.Open(path);

                        string truncated = mediaInfo.Get(StreamKind.General, 0, "IsTruncated", InfoKind.Text, InfoKind.Name);
                        // An empty answer is treated as not truncated, the same as "No".
                        if (truncated == "No" || truncated == "")
                        {
                            var info = mediaInfo.Inform();
                            Log.LogDebug("[{0}] -- Mediainfo -- {1}", path, info);
                            var duration = mediaInfo.Get(StreamKind.General, 0, "Duration/String4", InfoKind.Text, InfoKind.Name);
                            var rawFormat = mediaInfo.Get(StreamKind.General, 0, "Format_Commercial", InfoKind.Text, InfoKind.Name);
                            var format = mediaInfo.Get(StreamKind.General, 0, "Format", InfoKind.Text, InfoKind.Name);
                            var rate = mediaInfo.Get(StreamKind.General, 0, "FrameRate", InfoKind.Text, InfoKind.Name);
                            Log.LogDebug("[{0}] -- Duration: [{1}] Format: [{2}]/[{3}] FrameRate: [{4}]", path,duration,rawFormat,format, rate);
                            // MediaInfo writes the rate with a dot whatever the culture; an empty
                            // FrameRate throws and is logged by the catch below.
                            double drate = Double.Parse(rate, CultureInfo.InvariantCulture);
                            // The parsed number is mapped to a FrameRate, which is then used to
                            // read both the duration and the timecode.
                            FrameRate frameRate = FrameRateLookup.FromRate(drate);

                            string timecode = "";
                            // The first Other stream whose Type is "Time code" supplies the start
                            // timecode, and the loop stops there.
                            int intMediaCount = mediaInfo.CountGet(StreamKind.Other);
                            for (int i = 0; i < intMediaCount; i++)
                            {
                                if (mediaInfo.Get(StreamKind.Other, i, "Type", InfoKind.Text, InfoKind.Name) == "Time code")
                                {
                                    timecode = mediaInfo.Get(StreamKind.Other, i, "TimeCode_FirstFrame", InfoKind.Text, InfoKind.Name);
                                    break;
                                }
                            }
                            // Empty means no such stream was found, so the first video stream is
                            // tried; it too may give an empty string.
                            if (timecode.Equals(string.Empty))
                            {
                                // Try video for timecode information
                                timecode = mediaInfo.Get(StreamKind.Video, 0, "TimeCode_FirstFrame", InfoKind.Text, InfoKind.Name);
                            }
                            
                            // Get Video information 
                            int width = int.Parse(mediaInfo.Get(StreamKind.Video, 0, "Width", InfoKind.Text, InfoKind.Name));
                            // Height, like width above, is parsed as an integer, so a file without
                            // a video stream gives empty text, throws, and ends in the catch with
                            // a null result.
                            int height = int.Parse(mediaInfo.Get(StreamKind.Video, 0, "Height", InfoKind.Text, InfoKind.Name));
                            string aspect = mediaInfo.Get(StreamKind.Video, 0, "DisplayAspectRatio/String", InfoKind.Text, InfoKind.Name);
                            string scanType = mediaInfo.Get(StreamKind.Video, 0, "ScanType", InfoKind.Text, InfoKind.Name);
                            VideoTrack videoTrack = new VideoTrack(aspect, width, height, scanType);
                            
                            // Get audio tracks
                            int trackCount = mediaInfo.CountGet(StreamKind.Audio);
                            // One entry per audio stream, in stream order; with no audio the array
                            // is empty.
                            AudioTrack[] tracks = new AudioTrack[trackCount];
                            for (int i = 0; i < trackCount; i++)
                            {
                                int sampleRate = int.Parse(mediaInfo.Get(StreamKind.Audio, i, "SamplingRate", InfoKind.Text, InfoKind.Name));
                                // 16 is used when the stream reports no bit depth; a non-empty
                                // value replaces it.
                                int bits = 16;
                                string bitsString = mediaInfo.Get(StreamKind.Audio, i, "BitDepth", InfoKind.Text, InfoKind.Name);
                                if (bitsString.Length > 0)
                                {
                                    bits = int.Parse(bitsString);
                                }

                                int channels = int.Parse(mediaInfo.Get(StreamKind.Audio, i, "Channel(s)", InfoKind.Text, InfoKind.Name));
                                tracks[i] = new AudioTrack(sampleRate, bits, channels);
                            }
                            // Format_Commercial becomes the result's Format and Format becomes its
                            // Wrapper; the capture time is the current UTC time.
                            data = new TechMetadata(DateTime.UtcNow, rawFormat, format, frameRate, new BDuration(duration, frameRate), new BTimeCode(timecode, frameRate), videoTrack, tracks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException("error reading media info " + path, ex);
                }
            }

            return data;
        }
    }
}
