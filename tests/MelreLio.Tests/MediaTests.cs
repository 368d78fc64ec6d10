/*
 * Reads technical metadata from a small movie file in the Data folder beside the test assembly. It
 * checks the frame rate, timecodes, video size and audio track, both as read and after a round
 * trip through JSON. The read runs under fr-FR, whose decimal separator is a comma, to show that
 * number parsing doesn't follow the culture. A missing file gives null instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using MelreLio.MediaInformation;
using MelreLio.Time;
using Xunit;

namespace MelreLio.Tests
{
    public class MediaTests
    {
        [Fact]
        public void ReadsTechMetadataOfAFileAndRoundTripsItThroughJson()
        {
            // Under a culture whose decimal separator is a comma, as where the program may run.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            // The culture is set back right after this call, so only the read itself runs under
            // fr-FR.
            TechMetadata meta = new MediaMetadata().getTechMetadata(Path.Combine(AppContext.BaseDirectory, "Data", "tc.mov"));
            CultureInfo.CurrentCulture = culture;

            Assert.NotNull(meta);
            // The second entry is rebuilt from the first one's JSON, so the same asserts check
            // both.
            foreach (TechMetadata m in new[] { meta, new TechMetadata(meta.ToJson()) })
            {
                Assert.Equal(FrameRate.NDF25, m.FrameRate);
                Assert.Equal("00:00:00:10", m.Duration.ToString());
                Assert.Equal("10:00:00:00", m.InCode.ToString());
                Assert.Equal(160, m.VideoTrack.Width);
                Assert.Equal(120, m.VideoTrack.Height);
                Assert.Equal("4:3", m.VideoTrack.Aspect);
                Assert.Equal("Progressive", m.VideoTrack.ScanType);
                Assert.Single(m.AudioTracks);
                Assert.Equal(48000, m.AudioTracks[0].SampleRate);
                Assert.Equal(16, m.AudioTracks[0].Bits);
                Assert.Equal(2, m.AudioTracks[0].Channels);
            }
        }

        [Fact]
        public void AMissingFileGivesNull()
        {
            Assert.Null(new MediaMetadata().getTechMetadata(Path.Combine(AppContext.BaseDirectory, "Data", "missing.mov")));
        }
    }
}
