/*
 * Holds a BDuration driven by a Counter that uses the duration itself as its stop point. In
 * CountDownToZero mode the shown value falls as time passes and stops at zero. For example, a
 * 100-frame duration reads 70 thirty frames after the reference, and 0 once more than 100 frames
 * have passed.
 */
using MelreLio.JsonLib;

namespace MelreLio.Time
{
    public class BDurationCount
    {
        private BDuration bDuration;
        private Counter counter;

        public BDurationCount(BDuration bDuration, BDateTime nowTime, CounterMode cm)
        {
            this.bDuration = bDuration;
            counter = new Counter(cm, nowTime,bDuration);
        }

        public BDuration GetBDuration(BDateTime nowTime)
        {
            return bDuration.AddFrames(counter.GetOffset(nowTime));
        }

        public JsonObject ToJson()
        {
            var jo = bDuration.ToJson();
            jo.AddObject("counter", counter.ToJson());
            return jo;
        }

        public string ToString(BDateTime nowTime)
        {
            return GetBDuration(nowTime).ToString();
        }

        public BDurationCount GetAsCounter(BDateTime now, CounterMode mode)
        {
            return new BDurationCount(GetBDuration(now), now, mode);
        }
    }
}
