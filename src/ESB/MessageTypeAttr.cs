/*
 * Gives each message type a text Label and maps a label string back to its MessageType by reading
 * the attribute of each enum value in turn. Any label that matches no value yields Status.
 */
using MelreLio.EnumPattern;

namespace MelreLio.ESB
{
    // Attribute labelling the different types of bus message.
    public class MessageTypeAttr : EnumAttr
    {
        public string Label { get; set; }
    }

    public class MessageTypeLookup
    {
        public static MessageType FromString(string lab)
        {
            foreach (MessageType at in System.Enum.GetValues(typeof(MessageType)))
            {
                if (((MessageTypeAttr)at.GetAttr()).Label == lab)
                    return at;
            }

            return(MessageType.Status);
        }
    }
}
