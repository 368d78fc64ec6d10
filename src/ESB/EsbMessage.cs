/*
 * Models one bus message: its type, sender, timestamp, sequence number, name and parameters. It
 * converts the message to and from JSON text and UTF-8 bytes. Factory methods build Status,
 * Control and System requests with a fresh process-wide sequence number, while replies copy the
 * sequence number and name of the incoming message so that the request and reply share both.
 * Parameters are held either as a JsonObject or as an arbitrary object, and each form is converted
 * to the other on first request and cached. IsError and GetErrorMessage read status and reason
 * from whichever form is present.
 */
using System;
using System.Threading;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelreLio.Logging;
using MelreLio.JsonLib;
using MelreLio.EnumPattern;
using MelreLio.Time;

namespace MelreLio.ESB
{
    public class EsbMessage
    {
        // For a sequence number, we can't beat the counter....
        private static long nextSeq = 0;

        private readonly MessageType messageType;
        private readonly string from;
        private readonly System.DateTime timestamp;
        private readonly long sequenceNumber;
        private readonly string messageName;
        /// <summary>
        /// These are the two forms of the parameters. The constructor sets one of them, and
        /// GetParams or GetParamsObject fills the other on demand.
        /// </summary>
        private JsonObject parameters;
        private object parametersObject;

        // Generic read from transport
        public static EsbMessage MakeFromBytes(byte[] bytes)
        {
            // Bytes are decoded as UTF-8, the same encoding GetBytes uses, and then parsed as JSON
            // text.
            string reply = System.Text.Encoding.UTF8.GetString(bytes);
            return MakeFromJsonString(reply);
        }

        // Decode a Json string and make an EsbMessage from it
        private static EsbMessage FromJson(JsonObject jp)
        {
            // A null object, such as one from text that did not parse, gives a null message
            // instead of an exception.
            if (jp != null)
            {
                // The type arrives as its text label and is mapped back to the enum; GetAsJson
                // writes that label from the enum's attribute, so the two sides match.
                MessageType messageType = MessageTypeLookup.FromString(jp.GetString("messageType"));
                long seq = jp.GetLong("sequenceNumber");
                DateTime dt = TimeFunctions.FromIso(jp.GetString("timestamp"));
                string name = jp.GetString("messageName");
                string from = jp.GetString("from");
                JsonObject parms = jp.GetObject("params");
                return new EsbMessage(from, messageType, dt, seq, name, parms);
            }
            else return null;
        }

        public static EsbMessage MakeFromJsonFile(string fileName)
        {
            return FromJson(JsonObject.MakeFromFile(fileName));
        }

        public static EsbMessage MakeFromJsonString(string message)
        {
            return FromJson(JsonObject.MakeFromString(message));
        }

        /// <summary>
        /// The Status overloads differ only in how the parameters are stored. The overload without
        /// parameters uses an empty JsonObject, so GetParams on that message returns an object
        /// rather than null.
        /// </summary>
        public static EsbMessage MakeStatusMessage(string from, string messageName, JsonObject parameters)
        {
            return new EsbMessage(from, MessageType.Status, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeStatusMessage(string from, string messageName, JObject parameters)
        {
            return new EsbMessage(from, MessageType.Status, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeStatusMessage(string from, string messageName, object parameters)
        {
            return new EsbMessage(from, MessageType.Status, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeStatusMessage(string from, string messageName)
        {
            return new EsbMessage(from, MessageType.Status, System.DateTime.Now, GetNextSeq(), messageName, new JsonObject());
        }

        /// <summary>
        /// These build Control request messages with a fresh sequence number, not the incoming one.
        /// </summary>
        public static EsbMessage MakeControlMessage(string from, string messageName, JsonObject parameters)
        {
            return new EsbMessage(from, MessageType.Control, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeControlMessage(string from, string messageName, object parameters)
        {
            return new EsbMessage(from, MessageType.Control, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeControlMessage(string from, string messageName, JObject parameters)
        {
            return new EsbMessage(from, MessageType.Control, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        public static EsbMessage MakeControlMessage(string from, string messageName)
        {
            return new EsbMessage(from, MessageType.Control, System.DateTime.Now, GetNextSeq(), messageName, new JsonObject());
        }

        /// <summary>
        /// A reply reuses the incoming message's sequence number and name. For example, a reply to
        /// control 42 named insertData also carries 42 and insertData, while its timestamp is new.
        /// </summary>
        public static EsbMessage MakeControlReply(string from, EsbMessage incoming, JsonObject parameters)
        {
            return new EsbMessage(from, MessageType.ControlReply, System.DateTime.Now, incoming.GetSequenceNumber(), incoming.GetMessageName(), parameters);
        }

        public static EsbMessage MakeControlReply(string from, EsbMessage incoming, JObject parameters)
        {
            return new EsbMessage(from, MessageType.ControlReply, System.DateTime.Now, incoming.GetSequenceNumber(), incoming.GetMessageName(), parameters);
        }

        public static EsbMessage MakeControlReply(string from, EsbMessage incoming, object parameters)
        {
            return new EsbMessage(from, MessageType.ControlReply, System.DateTime.Now, incoming.GetSequenceNumber(), incoming.GetMessageName(), parameters);
        }

        /// <summary>
        /// Ack sets params status to ok and Nak sets it to error. IsError treats any status other
        /// than ok as an error, and the reason that Nak adds is what GetErrorMessage returns.
        /// </summary>
        public static EsbMessage MakeControlReplyAck(string from, EsbMessage incoming)
        {
            JsonObject parameters = new JsonObject();
            parameters.AddString("status", "ok");

            return MakeControlReply(from, incoming, parameters);
        }

        public static EsbMessage MakeControlReplyNak(string from, EsbMessage incoming, string reason)
        {
            JsonObject parameters = new JsonObject();
            parameters.AddString("status", "error");
            parameters.AddString("reason", reason);

            return MakeControlReply(from, incoming, parameters);
        }

        public static EsbMessage MakeSystemMessage(string from, string messageName, JsonObject parameters)
        {
            return new EsbMessage(from, MessageType.System, System.DateTime.Now, GetNextSeq(), messageName, parameters);
        }

        /// <summary>
        /// Like a control reply, a system reply keeps the incoming message's sequence number and
        /// name.
        /// </summary>
        public static EsbMessage MakeSystemReply(string from, EsbMessage incoming, JsonObject parameters)
        {
            return new EsbMessage(from, MessageType.SystemReply, System.DateTime.Now, incoming.GetSequenceNumber(), incoming.GetMessageName(), parameters);
        }

        private static long GetNextSeq()
        {
            // Interlocked.Increment gives each concurrent caller a distinct value. Counting from
            // the initial 0, the first message of the process gets 1, the next gets 2, and so on.
            return Interlocked.Increment(ref nextSeq);
        }

        private EsbMessage(string from, MessageType messageType, System.DateTime timestamp, long sequenceNumber, string messageName, JsonObject parameters)
        {
            this.from = from;
            this.messageType = messageType;
            this.timestamp = timestamp;
            this.sequenceNumber = sequenceNumber;
            this.messageName = messageName;
            this.parameters = parameters;
        }

        /// <summary>
        /// Stores an arbitrary object; parameters stays null until GetParams serializes that
        /// object.
        /// </summary>
        private EsbMessage(string from, MessageType messageType, System.DateTime timestamp, long sequenceNumber, string messageName, object parametersObject)
        {
            this.from = from;
            this.messageType = messageType;
            this.timestamp = timestamp;
            this.sequenceNumber = sequenceNumber;
            this.messageName = messageName;
            this.parametersObject = parametersObject;
        }

        /// <summary>
        /// The JObject is converted at once by printing it and parsing the text, so later changes
        /// to that JObject do not reach this message.
        /// </summary>
        private EsbMessage(string from, MessageType messageType, System.DateTime timestamp, long sequenceNumber, string messageName, JObject paramsObject)
        {
            this.from = from;
            this.messageType = messageType;
            this.timestamp = timestamp;
            this.sequenceNumber = sequenceNumber;
            this.messageName = messageName;
            parameters = JsonObject.MakeFromString(paramsObject.ToString());
        }

        public MessageType GetMessageType()
        {
            return messageType;
        }

        public System.DateTime GetTimestamp()
        {
            return timestamp;
        }

        public long GetSequenceNumber()
        {
            return sequenceNumber;
        }

        public string GetMessageName()
        {
            return messageName;
        }

        public JsonObject GetParams()
        {
            // The first call serializes the object form with Json.NET and parses the result into a
            // JsonObject. Later calls return that cached JsonObject. If both forms are null, the
            // result is null.
            if (parameters == null && parametersObject != null)
            {
                parameters = JsonObject.MakeFromString(JsonConvert.SerializeObject(parametersObject));
            }

            return parameters;
        }

        public T GetParamsObject<T>()
        {
            // The object is built once from the JsonObject text and cached; every later call casts
            // that same cached object to the requested T. A message created with an object form
            // skips deserialization and casts that object directly.
            if (parametersObject == null)
            {
                parametersObject = JsonConvert.DeserializeObject<T>(parameters.ToString());
            }

            return (T)parametersObject;
        }

        /// <summary>
        /// Builds a new JObject on every call by reparsing the parameters.
        /// </summary>
        public JObject GetParamsAsJObject()
        {
            return JObject.Parse(GetParams().ToString());
        }

        public string GetFrom()
        {
            return from;
        }

        /// <summary>
        /// A header-only view for logging; unlike GetAsJson it adds providerId and leaves out
        /// params.
        /// </summary>
        public JsonObject GetBigDataLogMessage(string providerId)
        {
            JsonObject ret = new JsonObject();
            ret.AddString("providerId", providerId);
            ret.AddString("from", from);
            ret.AddString("messageType", ((MessageTypeAttr)EnumExtension.GetAttr(messageType)).Label);
            ret.AddString("timestamp", TimeFunctions.GetAsIso(timestamp));
            ret.AddLong("sequenceNumber", sequenceNumber);
            ret.AddString("messageName", messageName);
            return ret;
        }

        public JsonObject GetAsJson()
        {
            JsonObject ret = new JsonObject();
            ret.AddString("from", from);
            ret.AddString("messageType", ((MessageTypeAttr)EnumExtension.GetAttr(messageType)).Label);
            ret.AddString("timestamp", TimeFunctions.GetAsIso(timestamp));
            ret.AddLong("sequenceNumber", sequenceNumber);
            ret.AddString("messageName", messageName);
            // Params go through GetParams so that a message holding the object form is serialized
            // as well.
            ret.AddObject("params", GetParams());
            return ret;
        }

        public string GetAsJsonString()
        {
            return GetAsJson().ToString();
        }

        public byte[] GetBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes(GetAsJsonString());
        }

        /// <summary>
        /// For the object form, this looks up a public property named exactly status by reflection
        /// and reports an error when its value is not ok; with no such property there is no error.
        /// For the JsonObject form, the same test is made on the status key. Example: status error
        /// gives true, status ok gives false, and no status gives false.
        /// </summary>
        public bool IsError()
        {
            bool ret = false;
            if (parametersObject != null)
            {
                if (parametersObject.GetType().GetProperty("status") != null)
                {
                    ret = ((string)parametersObject.GetType().GetProperty("status").GetValue(parametersObject) != "ok");
                }
            }
            else if(parameters.HasKey("status")) {
                ret = (parameters.GetString("status") != "ok");
            }

            return ret;
        }

        /// <summary>
        /// Returns No Error when IsError is false. Otherwise it returns the reason from whichever
        /// form holds the parameters, and keeps No Error when there is no reason.
        /// </summary>
        public string GetErrorMessage()
        {
            string ret = "No Error";
            if (IsError())
            {
                if (parametersObject != null)
                {
                    if (parametersObject.GetType().GetProperty("reason") != null)
                    {
                        ret = (string)parametersObject.GetType().GetProperty("reason").GetValue(parametersObject);
                    }
                }
                else if (parameters.HasKey("reason"))
                {
                    ret = parameters.GetString("reason");
                }
            }

            return ret;
        }

        /// <summary>
        /// Because this calls GetParams, it also fills and caches the JsonObject form of an
        /// object-form message.
        /// </summary>
        public override string ToString()
        {
            return "timestamp=" + MelreLio.Time.TimeFunctions.GetAsIso(timestamp)
                + " from=" + from
                + " messageType=" + ((MessageTypeAttr)EnumExtension.GetAttr(messageType)).Label
                + " sequence=" + sequenceNumber.ToString()
                + " messageName=" + messageName
                + " params=" + GetParams().ToString();
        }
    }
}
