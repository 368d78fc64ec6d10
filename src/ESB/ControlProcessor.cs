/*
 * Handles an incoming ESB message and returns a message in response.
 */
namespace MelreLio.ESB
{
    public interface ControlProcessor
    {
        EsbMessage Process(EsbMessage incoming);
    }
}
