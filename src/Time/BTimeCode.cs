using MelreLio.JsonLib;

namespace MelreLio.Time
{
    /**
     * encapsulates a timecode that can be serialized as json with a frame rate
     */
    public class BTimeCode : BTiming
    {
        int frames;

        public BTimeCode(JsonObject jo) : base(jo,true)
        {
            frames = DecodeTcString(jo.GetString("timecode"));
        }

        public BTimeCode(int frames, FrameRate fr) : base(fr, true)
        {
            this.frames = frames;
        }

        public BTimeCode(string tc, FrameRate fr) : base(fr, true)
        {
            frames = DecodeTcString(tc);
        }

        public BTimeCode(int hh, int mm, int ss, int ff, FrameRate fr) : base(fr, true)
        {
            frames = DecodeTcComponents(hh, mm, ss, ff, frameRate, true);
        }

        public JsonObject ToJson()
        {
            var jo = new JsonObject();
            AddToJson(jo);
            jo.AddString("timecode",EncodeTcString(frames));
            return jo;
        }

        // add 2 time durations, result is never negative and has wrap around
        public BTimeCode AddDuration(BDuration toAdd)
        {
            // Wraps past midnight both ways; C# % keeps the sign of the dividend, so a negative
            // sum is moved back into the day.
            int framesInDay = frameRate.GetAttr().FramesInDay;
            int sum = (frames + toAdd.GetFrames()) % framesInDay;
            if (sum < 0)
            {
                sum += framesInDay;
            }

            return new BTimeCode(sum, frameRate);
        }

        public BTimeCode AddFrames(int fc)
        {
            // No wrap here, unlike AddDuration; the result may leave the day range or go negative.
            return new BTimeCode(frames + fc, frameRate);
        }

        public override string ToString()
        {
          return EncodeTcString(frames);
        }

        public void GetComponents(out int hours, out int minutes, out int seconds, out int ff)
        {
            string sign;
            ToComp(frames, out hours, out minutes, out seconds, out ff,out sign);
        }


    }
}
