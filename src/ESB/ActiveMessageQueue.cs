/*
 * Buffers messages for one named queue in a blocking collection and hands them, one per Execute
 * call, to the callback along with the queue id. Add enqueues and then calls StartThread. Execute
 * waits up to one second for an item, and if none arrives it returns without calling the callback.
 */
using System.Collections.Concurrent;
using MelreLio.Threads;

namespace MelreLio.ESB
{
    internal class ActiveMessageQueue : IntervalThread
    {
        private string queueId;
        private QueuedMessage callback;
        private BlockingCollection<MessageAndProperties> queue;

        public ActiveMessageQueue(string queueId, QueuedMessage callback) : base(queueId)
        {
            this.queueId = queueId;
            this.callback = callback;
            this.queue = new BlockingCollection<MessageAndProperties>();
            SetInterval(0);
        }

        public void Add(MessageAndProperties mess)
        {
            queue.Add(mess);
            StartThread();
        }

        public override void Execute()
        {
            if (queue.TryTake(out MessageAndProperties mp, 1000))
            {
                callback.MessageArrived(this.queueId, mp);
            }
        }
    }
}
