/*
 * Counter modes, each tagged through CounterModeAttr with a camel-case Label such as
 * "countDownToZero".
 */
using MelreLio.EnumPattern;

namespace MelreLio.Time
{
    public enum CounterMode
    {
        [CounterModeAttr(Label = "stopped")]
        Stopped,
        [CounterModeAttr(Label = "countDown")]
        CountDown,
        [CounterModeAttr(Label = "countUp")]
        CountUp,
        [CounterModeAttr(Label = "countDownToZero")]
        CountDownToZero
    }
}
