/*
 * Carries the reason and status strings taken from a message's JsonObject params. Building one
 * does not check whether the status actually marks an error.
 */
using MelreLio.JsonLib;

namespace MelreLio.ESB
{
    public class EsbMessageError
    {
        public string reason { get; }
        public string status { get; }

        public static EsbMessageError FromEsbMessage(EsbMessage message)
        {
            JsonObject obj = message.GetParams();
            return new EsbMessageError(obj.GetString("reason"), obj.GetString("status"));
        }

        public EsbMessageError(string reason, string status)
        {
            this.reason = reason;
            this.status = status;
        }
    }
}
