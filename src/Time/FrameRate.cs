/*
 * Video frame rates, each tagged with frames per day, frames per second, whole microseconds per
 * frame and timecode separator. FramesInDay is FPS times 86,400 rounded to nearest, e.g.
 * 29.97002997 × 86,400 = 2,589,410.6 gives 2,589,411 for DF30; UsPerFrame is 1,000,000 / FPS
 * truncated, e.g. 33,366.7 gives 33,366. The df rates use ";" as separator, the rest ":".
 */
using MelreLio.EnumPattern;

namespace MelreLio.Time
{
    public enum FrameRate
    {
        [FrameRateAttr(Label="none",FramesInDay=0,FPS=0.0,UsPerFrame=0,FrameSeparator=":")]
        None, //                    HH:MM:SS:FF        FRAMES/
        [FrameRateAttr(Label="ndf25", FramesInDay = 2160000, FPS = 25.0, UsPerFrame = 40000, FrameSeparator = ":")]
        NDF25,   // 25 FPS non drop  0,HH:MM:SS:FF	  2,160,000
        [FrameRateAttr(Label="df30", FramesInDay = 2589411, FPS = 29.97002997002997, UsPerFrame = 33366, FrameSeparator = ";")]
        DF30,    // 29.97 fps drop   0,HH;MM;SS;FF     2,589,411
        [FrameRateAttr(Label="ndf50", FramesInDay = 4320000, FPS = 50.0, UsPerFrame = 20000, FrameSeparator = ":")]
        NDF50,   // 50fps non drop   0,HH:MM:SS:FF     4,320,000
        [FrameRateAttr(Label="df60", FramesInDay = 5178821, FPS = 59.94005994005994, UsPerFrame = 16683, FrameSeparator = ";")]
        DF60,    // 59.94fps drop    0,HH;MM;SS;FF     5,178,821
        [FrameRateAttr(Label="ndf24", FramesInDay = 2073600, FPS = 24.0, UsPerFrame = 41666, FrameSeparator = ":")]
        NDF24,   // 24fps non drop   0,HH:MM:SS:FF     2,073,600
        [FrameRateAttr(Label="df24", FramesInDay = 2071528, FPS = 23.976023976023978, UsPerFrame = 41708, FrameSeparator = ";")]
        DF24     // 23.976fps drop   0,HH;MM;SS;FF     2,071,528
    }
}
