/*
 * Internal to this assembly; takes one ESB message and returns nothing.
 */
namespace MelreLio.ESB
{
    interface DirectoryUpdateProcessor
    {
        void ProcessDirectoryUpdate(EsbMessage msg);
    }
}
