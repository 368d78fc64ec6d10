/*
 * Checks the frame-based time types BTimeCode, BDuration and BDateTime. They are parsed from text,
 * rebuilt from components and frame counts, sent through JSON and back, wrapped past midnight and
 * driven as counters. The tests also cover FrameRate lookup and time zone offsets. Drop-frame
 * rates write ';' before the frame field and the others ':'.
 */
using System;
using MelreLio.Time;
using Xunit;

namespace MelreLio.Tests
{
    public class TimeTests
    {
        /// <summary>
        /// Each text must survive parsing, printing and a JSON round trip for every type, and the
        /// timecode's JSON must carry its frame rate.
        /// </summary>
        [Theory]
        [InlineData(FrameRate.NDF25, "10:11:12:13")]
        [InlineData(FrameRate.DF30, "01:23:45;12")]
        [InlineData(FrameRate.NDF50, "23:59:59:49")]
        [InlineData(FrameRate.DF60, "01:23:45;12")]
        [InlineData(FrameRate.NDF24, "12:00:00:23")]
        [InlineData(FrameRate.DF24, "01:00:01;10")]
        public void TextBecomesFramesAndComesBackAlsoThroughJson(FrameRate frameRate, string text)
        {
            BTimeCode timeCode = new BTimeCode(text, frameRate);
            Assert.Equal(text, timeCode.ToString());
            Assert.Equal(text, new BTimeCode(timeCode.ToJson()).ToString());
            Assert.Equal(frameRate, new BTimeCode(timeCode.ToJson()).GetFrameRate());

            BDuration duration = new BDuration(text, frameRate);
            Assert.Equal(text, new BDuration(duration.ToJson()).ToString());

            // Splitting on both separators yields hours, minutes, seconds and frames at any rate.
            string[] parts = text.Split(':', ';');
            BDateTime dateTime = BDateTime.fromComponents(2026, 12, 14, int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), frameRate);
            Assert.Equal("2026-12-14 " + text, new BDateTime(dateTime.ToJson()).ToString());
        }

        [Theory]
        [InlineData(FrameRate.DF30, 17982)]
        [InlineData(FrameRate.DF60, 35964)]
        public void EveryDropFrameNumberOfADayRoundTrips(FrameRate frameRate, int framesInTenMinutes)
        {
            // Drop-frame numbering skips the first two frame labels (four at 60) at each minute
            // not divisible by ten. So ten minutes is 18000 minus 9 times 2, or 17982, at 30, and
            // 36000 minus 9 times 4, or 35964, at 60.
            Assert.Equal(framesInTenMinutes, BDateTime.fromComponents(2026, 1, 1, 0, 10, 0, 0, frameRate).FrameInDay);
            string separator = frameRate.GetAttr().FrameSeparator;
            Assert.Equal("00:10:00" + separator + "00", new BTimeCode(framesInTenMinutes, frameRate).ToString());
            // A day of timecode is 144 blocks of ten minutes.
            for (int frame = 0; frame < 144 * framesInTenMinutes; frame++)
            {
                // Every frame number of the day goes to components and back, about 2.6 million
                // checks at 30 and twice that at 60.
                new BTimeCode(frame, frameRate).GetComponents(out int hh, out int mm, out int ss, out int ff);
                Assert.Equal(frame, BDateTime.fromComponents(2026, 1, 1, hh, mm, ss, ff, frameRate).FrameInDay);
            }
        }

        [Fact]
        public void SecondsBecomeFramesAndNinetyKilohertzTicks()
        {
            // 3600 seconds at the 23.976 rate reads as exactly one hour, written with the
            // drop-frame separator.
            Assert.Equal("01:00:00;00", new BDuration(3600.0, FrameRate.DF24).ToString());
            // 1.03 s at 25 fps is 25.75 frames, kept as 25, so the text shows one second and zero
            // frames rather than rounding up to frame 1.
            Assert.Equal("00:00:01:00", new BDuration(1.03, FrameRate.NDF25).ToString());
            // Each second is 90000 ticks, so one minute at 50 fps is 60 times 90000, or 5400000.
            Assert.Equal(90000, new BDuration("00:00:01:00", FrameRate.NDF25).GetAs90k());
            Assert.Equal(5400000, new BDuration("00:01:00:00", FrameRate.NDF50).GetAs90k());
            // At 29.97 fps the frame field stays below 30 and a duration's text comes back as it was.
            Assert.Equal("00:00:30;00", new BDuration("00:00:00;00", FrameRate.DF30).AddFrames(899).ToString());
            Assert.Equal("00:00:17;00", new BDuration("00:00:17;00", FrameRate.DF30).ToString());
        }

        [Fact]
        public void AddingWrapsAcrossMidnight()
        {
            // The last frame of a year at 25 fps: two frames on lands on frame 1 of the next day
            // and year, and taking two off brings it back.
            BDateTime lastFrame = BDateTime.fromComponents(2026, 12, 31, 23, 59, 59, 24, FrameRate.NDF25);
            Assert.Equal("2027-01-01 00:00:00:01", lastFrame.AddFrames(2).ToString());
            Assert.Equal("2026-12-31 23:59:59:24", lastFrame.AddFrames(2).AddFrames(-2).ToString());
            // The duration is 1 plus 25 frames, 26 in all: one frame reaches midnight and 25 more
            // make one second.
            Assert.Equal("2027-01-01 00:00:01:00", lastFrame.AddDuration(new BDuration("00:00:00:01", FrameRate.NDF25).AddFrames(25)).ToString());

            // Timecodes wrap within the day, so two frames past the last one is frame 1.
            BTimeCode late = new BTimeCode(23, 59, 59, 24, FrameRate.NDF25);
            Assert.Equal("00:00:00:01", late.AddDuration(new BDuration("00:00:00:02", FrameRate.NDF25)).ToString());
            BTimeCode early = new BTimeCode("00:00:01:00", FrameRate.NDF25);
            // Minus 50 frames is minus two seconds, and through AddDuration one second before
            // midnight wraps round to 23:59:59:00.
            Assert.Equal("23:59:59:00", early.AddDuration(new BDuration("00:00:00:00", FrameRate.NDF25).AddFrames(-50)).ToString());
            // AddFrames on a timecode does not wrap; like a duration, it prints the negative
            // result with a leading minus.
            Assert.Equal("-00:00:01:00", early.AddFrames(-50).ToString());
            Assert.Equal("-00:00:01:00", new BDuration("00:00:01:00", FrameRate.NDF25).AddFrames(-50).ToString());
        }

        [Fact]
        public void CountersMoveWithTheClockInEachMode()
        {
            BDateTime start = BDateTime.fromComponents(2026, 12, 14, 10, 0, 0, 0, FrameRate.NDF25);
            // Fifty frames at 25 fps is two seconds, the moment each counter below is read at.
            BDateTime later = start.AddFrames(50);
            BDuration minute = new BDuration("00:01:00:00", FrameRate.NDF25);

            // One minute read two seconds after its start gives 58 s counting down, 62 s counting
            // up and still 60 s when stopped.
            Assert.Equal("00:00:58:00", minute.GetAsCounter(start, CounterMode.CountDown).ToString(later));
            Assert.Equal("00:01:02:00", minute.GetAsCounter(start, CounterMode.CountUp).ToString(later));
            Assert.Equal("00:01:00:00", minute.GetAsCounter(start, CounterMode.Stopped).ToString(later));
            BDurationCount toZero = minute.GetAsCounter(start, CounterMode.CountDownToZero);
            Assert.Equal("00:00:58:00", toZero.ToString(later));
            // 2000 frames is 80 seconds, past the minute, so count-down-to-zero stops at zero. Its
            // JSON names the mode and keeps the starting minute as the autoStop duration.
            Assert.Equal("00:00:00:00", toZero.ToString(start.AddFrames(2000)));
            Assert.Equal("countDownToZero", minute.GetAsCounter(start, CounterMode.CountDownToZero).ToJson().GetObject("counter").GetString("mode"));
            Assert.Equal("00:01:00:00", toZero.ToJson().GetObject("counter").GetObject("autoStop").GetString("duration"));

            // A date-time counter counting up from its own start reads start plus elapsed time.
            // Turning it into a stopped counter at later freezes that reading, so 100 frames on it
            // still shows two seconds past ten.
            BDateTimeCount clock = start.GetAsCounter(start, CounterMode.CountUp);
            Assert.Equal("2026-12-14 10:00:02:00", clock.ToString(later));
            Assert.Equal("2026-12-14 10:00:02:00", clock.GetAsCounter(later, CounterMode.Stopped).ToString(later.AddFrames(100)));
        }

        [Fact]
        public void FrameRatesAreFoundByLabelAndByRate()
        {
            Assert.Equal(FrameRate.DF30, FrameRateLookup.FromString("df30"));
            // An unknown label falls back to NDF25 rather than failing.
            Assert.Equal(FrameRate.NDF25, FrameRateLookup.FromString("nosuch"));
            // The fractional rates 29.97, 59.94 and 23.976 map to the drop-frame entries, and a
            // whole rate maps to the plain one.
            Assert.Equal(FrameRate.DF30, FrameRateLookup.FromRate(29.97));
            Assert.Equal(FrameRate.DF60, FrameRateLookup.FromRate(59.94));
            Assert.Equal(FrameRate.DF24, FrameRateLookup.FromRate(23.976));
            Assert.Equal(FrameRate.NDF50, FrameRateLookup.FromRate(50));
        }

        [Fact]
        public void TimeZoneOffsetIsADuration()
        {
            // Takes IANA zone names and gives the offset as a signed duration with no frames: five
            // and a half hours ahead for India, three behind for Sao Paulo.
            Assert.Equal("05:30:00:00", BTimeZone.TimeZoneOffset(FrameRate.NDF25, "Asia/Kolkata").ToString());
            Assert.Equal("-03:00:00:00", BTimeZone.TimeZoneOffset(FrameRate.NDF25, "America/Sao_Paulo").ToString());
        }
    }
}
