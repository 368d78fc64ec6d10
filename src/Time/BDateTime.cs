/*
 * Holds a calendar date plus a frame count since midnight at a given frame rate. It is built from
 * JSON, from components or from the current UTC time, and written back as date, time and
 * frame-rate strings. Arithmetic is done in frames: AddFrames rolls whole days onto the date, and
 * FramesDifference and Compare combine day and frame differences. Time text is decoded and encoded
 * by BTiming in time-of-day mode.
 */
using System;

using Newtonsoft.Json.Linq;
using MelreLio.EnumPattern;
using MelreLio.JsonLib;


namespace MelreLio.Time
{
    /**
     * encapsulates a date that can be serialized as json, with a DateTime and a Timecode for the time from midnight
     */
    public class BDateTime : BTiming
    {
        public int FrameInDay { get; }
        public DateTime Date { get; }

        public BDateTime(JsonObject jo) : base(jo, true)
        {
            Date = DateTime.Parse(jo.GetString("date"));
            FrameInDay = DecodeTcString(jo.GetString("time"));
        }

        public BDateTime(DateTime date, int frameInDay, FrameRate frameRate) : base(frameRate, true)
        {
            Date = date;
            FrameInDay = frameInDay;
        }

        public static BDateTime UtcNow(FrameRate frameRate)
        {
            DateTime utcnow = DateTime.UtcNow;
            double fps = frameRate.GetAttr().FPS;
            var tod = utcnow.TimeOfDay;

            // The frame is the real elapsed seconds times FPS, rounded; for example, 1.03 s at 25
            // fps is 25.75, giving frame 26.
            int frame = Convert.ToInt32(Math.Round(tod.TotalSeconds * fps));

            return new BDateTime(utcnow.Date, frame, frameRate);
        }


        public static BDateTime fromComponents(int year, int month, int day, int hour, int min, int sec, int frame, FrameRate frameRate)
        {
            var date = new DateTime(year, month, day);

            // Decoded in time-of-day mode, so DF30 and DF60 use the drop-frame count.
            int fid = BTiming.DecodeTcComponents(hour, min, sec, frame, frameRate, true);
            
            return new BDateTime(date, fid, frameRate);
        }



        public JsonObject ToJson()
        {
            var jo = new JsonObject();
            AddToJson(jo);
            jo.AddString("date", Date.ToString("yyyy-MM-dd"));
            jo.AddString("time", EncodeTcString(FrameInDay));
            return jo;
        }

        // requires that the 2 times are in the same frame rate
        public int FramesDifference(BDateTime nowTime)
        {
            int diff;
            {
                var dd = Date.Subtract(nowTime.Date).Days;
                // Positive when this time is after nowTime. With F frames in a day, day 2 frame 10
                // against day 1 frame F-10 gives F + 10 - (F - 10) = 20.
                diff = dd * frameRate.GetAttr().FramesInDay + (FrameInDay - nowTime.FrameInDay);
            }
            return diff;
        }

        public int Compare(BDateTime other)
        {
            // Returns a signed difference, in days if the dates differ and in frames otherwise, so
            // only its sign is comparable.
            var cc = Date.Subtract(other.Date).Days;
            if (cc==0)
            {
                cc = FrameInDay - other.FrameInDay;
            }
            return cc;
        }

        // handles wrap to next day or back to previous day
        public BDateTime AddFrames(int frames)

        {
            // total frame count for the candidate time
            int ff = FrameInDay + frames;
            var dt = Date;

            // wrap next
            while (ff >= frameRate.GetAttr().FramesInDay)
            {
                ff -= frameRate.GetAttr().FramesInDay;
                dt = dt.AddDays(1);     // add 1 day to date
            }
            // wrap back
            while (ff < 0)
            {
                ff += frameRate.GetAttr().FramesInDay;
                dt = dt.AddDays(-1);     // minus 1 day from date
            }
            return new BDateTime(dt, ff, frameRate);
        }

        public BDateTime AddDuration(BDuration dur)
        {
           return AddFrames(dur.GetFrames());
        }
        public BDateTime GetInLocalTime()
        {
            // The current local UTC offset in seconds is truncated to frames by BDuration and
            // added. It follows daylight saving at the moment of the call, not at this date.
            var offSetSeconds = DateTimeOffset.Now.Offset.TotalMilliseconds/1000.0;
            return AddFrames(new BDuration(offSetSeconds,frameRate).GetFrames());
        }

        public override string ToString()
        {
            return Date.ToString("yyyy-MM-dd") + " " + EncodeTcString(FrameInDay);
        }

        public string ShortDate()
        {
            return Date.ToString("yyyyMMdd");
        }

        public BDateTimeCount GetAsCounter(BDateTime now, CounterMode mode)
        {
            return new BDateTimeCount(this, now, mode);
        }

        public void GetComponents(out int year, out int month, out int day, out int hours, out int minutes, out int seconds, out int milliseconds)
        {
            year = Date.Year;
            month = Date.Month;
            day = Date.Day;

            int ff;
            string sign;
            ToComp(FrameInDay, out hours, out minutes, out seconds, out ff, out sign);
            // Converts integer microseconds to milliseconds; for example, frame 12 at 40000 µs per
            // frame gives 480.
            milliseconds = (ff * frameRate.GetAttr().UsPerFrame) / 1000;
        }
    }
}
