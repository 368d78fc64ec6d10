/*
 * Callback handed to the comms layer through Subscriber.SetConfigUpdateHandler.
 */
namespace MelreLio.ESB
{
    public interface ConfigUpdatedHandler
    {
        void ConfigUpdated(Configuration config);
    }
}
