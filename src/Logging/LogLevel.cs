using MelreLio.EnumPattern;

namespace MelreLio.Logging
{
    /// <summary>
    /// Each level is one bit, and the Value in its attribute matches the enum value, so levels
    /// combine into a mask. UNKNOWN is 0, so it never toggles anything. A new level needs the next
    /// free bit, 0x1000, with the same Value.
    /// </summary>
    public enum LogLevel
    {
        [LogLevelAttr(Label = "Unknown", Value = 0)]
        UNKNOWN = 0x00,
        [LogLevelAttr(Label = "Error", Value = 1)]
        ERROR = 0x01,
        [LogLevelAttr(Label = "Warning", Value = 2)]
        WARN = 0x02,
        [LogLevelAttr(Label = "Info", Value = 4)]
        INFO = 0x04,
        [LogLevelAttr(Label = "Debug", Value = 8)]
        DEBUG = 0x08,
        [LogLevelAttr(Label = "Trace", Value = 16)]
        TRACE = 0x10,
        [LogLevelAttr(Label = "API", Value = 32)]
        API = 0x20,
        [LogLevelAttr(Label = "Status", Value = 64)]
        STATUS = 0x40,
        [LogLevelAttr(Label = "Script", Value = 128)]
        SCRIPT = 0x80,
        [LogLevelAttr(Label = "Network", Value = 256)]
        NETWORK = 0x100,
        [LogLevelAttr(Label = "ESB", Value = 512)]
        ESB = 0x200,
        [LogLevelAttr(Label = "LargeLog", Value = 1024)]
        LARGELOG = 0x400,
        [LogLevelAttr(Label = "Verbose", Value = 2048)]
        VERBOSE = 0x800,
    }
}
