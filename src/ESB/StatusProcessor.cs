/*
 * Receives status messages; Subscriber implements it and forwards each call.
 */
namespace MelreLio.ESB
{
    public interface StatusProcessor
    {
        void Status(string service, EsbMessage msg);
    }
}
