/*
 * Wraps a reply message for callers. The plain form returns the params as a JsonObject, and the
 * generic form deserializes them into T through GetParamsObject. Both forms expose IsError and the
 * reason and status pair. Neither result getter checks IsError, so each returns whatever the
 * params hold.
 */
using MelreLio.JsonLib;

namespace MelreLio.ESB
{
    public class EsbResult
    {
        EsbMessage esbMessage;

        public EsbResult(EsbMessage esbMessage)
        { 
            this.esbMessage = esbMessage;
        }

        public EsbMessageError GetErrorResult()
        {
            return EsbMessageError.FromEsbMessage(esbMessage);
        }

        public JsonObject GetResult()
        {
            return esbMessage.GetParams();
        }

        public EsbMessage GetMessage()
        {
            return esbMessage;
        }

        /// <summary>
        /// Returns the same params object as GetResult.
        /// </summary>
        public JsonObject GetResultJsonObject()
        {
            return esbMessage.GetParams();
        }

        public bool IsError()
        {
            return esbMessage.IsError();
        }
    }

    public class EsbResult<T>
    {
        EsbMessage esbMessage;

        public EsbResult(EsbMessage esbMessage)
        { 
            this.esbMessage = esbMessage;
        }

        public EsbMessageError GetErrorResult()
        {
            return EsbMessageError.FromEsbMessage(esbMessage);
        }

        /// <summary>
        /// The first call fixes the cached object for this message, as GetParamsObject does, and
        /// later calls return that same object.
        /// </summary>
        public T GetResult()
        {
            return esbMessage.GetParamsObject<T>();
        }

        public EsbMessage GetMessage()
        {
            return esbMessage;
        }

        public JsonObject GetResultJsonObject()
        {
            return esbMessage.GetParams();
        }

        public bool IsError()
        {
            return esbMessage.IsError();
        }
    }
}
