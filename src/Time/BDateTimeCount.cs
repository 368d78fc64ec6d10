/*
 * Pairs a fixed BDateTime with a Counter whose reference is the time the count was made. The shown
 * time is worked out on demand by adding the counter's frame offset for the given now.
 * GetAsCounter freezes the current value as a new base with a fresh counter.
 */
using MelreLio.JsonLib;

namespace MelreLio.Time
{
    public class BDateTimeCount
    {
        private BDateTime bDateTime;
        private Counter counter;

        public BDateTimeCount(BDateTime bDateTime, BDateTime nowTime, CounterMode cm)
        {
            this.bDateTime = bDateTime;
            counter = new Counter(cm, nowTime);
        }

        public BDateTime GetBDateTime(BDateTime nowTime)
        {
            return bDateTime.AddFrames(counter.GetOffset(nowTime));
       }

        public JsonObject ToJson()
        {
            var jo = bDateTime.ToJson();
            jo.AddObject("counter", counter.ToJson());
            return jo;
        }

        public string ToString(BDateTime nowTime)
        {
            return GetBDateTime(nowTime).ToString();
        }

        public BDateTimeCount GetAsCounter(BDateTime now, CounterMode mode)
        {
            return new BDateTimeCount(GetBDateTime(now), now, mode);
        }

        public FrameRate GetFrameRate()
        {
            return bDateTime.GetFrameRate();
        }
    }
}
