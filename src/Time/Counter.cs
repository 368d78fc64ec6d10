/*
 * Turns a reference time and a mode into a signed frame offset for a given now, and serializes as
 * mode label, reference and optional autoStop. GetOffset recomputes the offset on each call while
 * counting and can switch itself to Stopped. In any other case it returns the last value it
 * stored.
 */
using System;
using MelreLio.EnumPattern;
using MelreLio.JsonLib;


namespace MelreLio.Time
{
 

    /**
     * counter that started at reference and counts in some way to 0
     */
    internal class Counter
    {
        CounterMode mode;
        BDateTime reference;
        BDuration autoStop;             // stop when reach 0
        /// <summary>
        /// The last offset returned. It is 0 until GetOffset first computes one and is kept
        /// unchanged once stopped.
        /// </summary>
        int countFrames;

        public Counter(JsonObject jo)
        {
            mode = CounterModeLookup.FromString(jo.GetString("mode"));
            reference = new BDateTime(jo.GetObject("reference"));
            if (jo.HasKey("autoStop"))
            {
                autoStop = new BDuration(jo.GetObject("autoStop"));
            }
        }

        public Counter(CounterMode mode, BDateTime reference)
        {
            this.mode = mode;
            this.reference = reference;
            autoStop = null;
        }

        public Counter(CounterMode mode, BDateTime reference, BDuration autoStop)
        {
            this.mode = mode;
            this.reference = reference;
            this.autoStop = autoStop;
        }


        public JsonObject ToJson()
        {
            var jo = new JsonObject();
            jo.AddString("mode",mode.GetAttr().Label);
            jo.AddObject("reference", reference.ToJson());
            if (autoStop != null)
            {
                jo.AddObject("autoStop", autoStop.ToJson());
            }
            return jo;
        }

       

        public int GetOffset(BDateTime nowTime)
        {
            if (mode == CounterMode.CountDown)
            {
                // Reference minus now: positive before the reference and falling as time passes.
                countFrames = FramesDifference(nowTime);
            } else if (mode == CounterMode.CountDownToZero)
            {
                countFrames = FramesDifference(nowTime);
                // Stops once now is more than autoStop frames past the reference. The stored
                // offset then cancels autoStop exactly, and later calls, which match no branch,
                // keep returning it.
                if (countFrames + autoStop.GetFrames() < 0)
                {
                    mode = CounterMode.Stopped;
                    countFrames = autoStop.GetFrames()*-1;
                }
            }
            else if (mode == CounterMode.CountUp)
            {
                // Now minus reference, rising as time passes.
                countFrames = FramesDifference(nowTime)*-1;
            }
            return countFrames;
        }

        public int FramesDifference(BDateTime nowTime)
        {
            return reference.FramesDifference(nowTime);
        }
    }
 

    public class CounterModeAttr : EnumAttr
    {
        public string Label { get; set; }
    }

    public class CounterModeLookup
    {
        public static CounterMode FromString(string lab)
        {
            foreach (CounterMode cm in Enum.GetValues(typeof(CounterMode)))
            {
                if (cm.GetAttr().Label == lab)
                {
                    return cm;
                }
            }
            // Unmatched labels give Stopped, whose offset never changes.
            return CounterMode.Stopped;
        }
    }

    public static class CounterModeExtension
    {
        public static CounterModeAttr GetAttr(this CounterMode value)
        {
            // Casts the attribute attached to the enum value; the result carries the JSON label.
            return (CounterModeAttr)EnumExtension.GetAttr(value);
        }
    }
}
