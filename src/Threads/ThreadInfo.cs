/*
 * Keeps the loop count for one thread under ThreadMonitor. IncrementLoop counts passes, and
 * Minute, called once per monitor interval, moves the count into LoopsPerMinute and restarts it.
 * Name and state read through to the wrapped IntervalThread.
 */
namespace MelreLio.Threads
{
    public class ThreadInfo
    {
        private readonly IntervalThread thread;

        private long loops;
        public long LoopsPerMinute { get; private set; }

        public string Name
        {
            get => thread.Name;
        }

        public string State
        {
            get => thread.State;
        }

        public string threadState
        {
            get => thread.GetThreadState();
        }

        public ThreadInfo(IntervalThread thread)
        {
            this.thread = thread;
            loops = 0;
            LoopsPerMinute = 0;
        }

        public void IncrementLoop()
        {
            loops++;
        }

        public void Minute()
        {
            // LoopsPerMinute shows the last full interval's count, not the count still running.
            LoopsPerMinute = loops;
            loops = 0;
        }

        public override string ToString()
        {
            return string.Format("name={0}, loops per minute={1}", Name, LoopsPerMinute);
        }
    }
}
