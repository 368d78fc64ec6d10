/*
 * Moves directory update messages off the caller's thread. process only enqueues; Execute takes
 * one message at a time and passes it to the DirectoryUpdateProcessor given at construction. The
 * constructor starts the thread itself.
 */
using System.Collections.Concurrent;
using MelreLio.Threads;
using MelreLio.Logging;

namespace MelreLio.ESB
{
    internal class DirectoryUpdateMessageQueue : IntervalThread
    {
        private DirectoryUpdateProcessor directoryUpdateProcessor;
        private BlockingCollection<EsbMessage> directoryUpdateChangeQueue;

        public DirectoryUpdateMessageQueue(DirectoryUpdateProcessor directoryUpdateProcessor) : base("directoryUpdateChangeQueue")
        {
            this.directoryUpdateProcessor = directoryUpdateProcessor;
            this.directoryUpdateChangeQueue = new BlockingCollection<EsbMessage>();
            SetInterval(0);
            StartThread();
        }

        public void process(EsbMessage message)
        {
            directoryUpdateChangeQueue.Add(message);
        }

        public override void Execute()
        {
            // Waits up to two seconds; an empty queue makes the call return without work.
            if (directoryUpdateChangeQueue.TryTake(out EsbMessage message, 2000))
            {
                directoryUpdateProcessor.ProcessDirectoryUpdate(message);
            }
        }
    }
}
