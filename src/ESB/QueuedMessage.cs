/*
 * Internal callback taking a queue id and the message that arrived.
 */
namespace MelreLio.ESB
{
    interface QueuedMessage
    {
        void MessageArrived(string queueId, MessageAndProperties message);
    }
}
