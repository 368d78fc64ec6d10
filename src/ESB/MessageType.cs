/*
 * Lists the kinds of bus message, each tagged with the text label that MessageTypeLookup matches
 * when mapping a string back to a value.
 */
using MelreLio.EnumPattern;

namespace MelreLio.ESB
{
    public enum MessageType
    {
        [MessageTypeAttr(Label = "status")]
        Status,
        [MessageTypeAttr(Label = "control")]
        Control,
        [MessageTypeAttr(Label = "controlReply")]
        ControlReply,
        [MessageTypeAttr(Label = "system")]
        System,
        [MessageTypeAttr(Label = "systemReply")]
        SystemReply
    }
}
