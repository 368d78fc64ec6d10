/*
 * Checks IntervalThread through a subclass that only counts its Execute calls. The tests cover
 * repeated runs until TidyUp, a single run, TidyUp on a thread that never started, and
 * ThreadMonitor staying usable while threads are added and removed under load.
 */
using System.Threading;
using System.Threading.Tasks;
using MelreLio.Threads;
using Xunit;

namespace MelreLio.Tests
{
    public class ThreadTests
    {
        /// <summary>
        /// Execute runs on the worker thread while the test reads count, hence the interlocked
        /// increment.
        /// </summary>
        private class CountingThread : IntervalThread
        {
            public int count;

            public CountingThread(string name) : base(name)
            {
            }

            public override void Execute()
            {
                Interlocked.Increment(ref count);
            }
        }

        [Fact]
        public void IntervalThreadRunsUntilTidiedAndIsReported()
        {
            CountingThread thread = new CountingThread("countingTest");
            thread.SetInterval(10);
            thread.StartThread();
            Assert.True(TestSupport.WaitFor(() => thread.count > 3, 5000));
            Assert.Contains(ThreadMonitor.Get().GetStats(), line => line.StartsWith("countingTest "));
            // TidyUp runs on a task with a five-second limit, so a hang fails the test instead of
            // blocking it; after it returns, the count must not move.
            Assert.True(Task.Run(thread.TidyUp).Wait(5000));
            Assert.True(thread.IsComplete());
            int count = thread.count;
            Thread.Sleep(100);
            Assert.Equal(count, thread.count);
        }

        [Fact]
        public void RunOnceRunsOnce()
        {
            CountingThread thread = new CountingThread("runOnceTest");
            // Set before StartThread, so the thread runs Execute once and then completes by
            // itself.
            thread.RunOnce();
            thread.StartThread();
            Assert.True(TestSupport.WaitFor(thread.IsComplete, 5000));
            Assert.Equal(1, thread.count);
            thread.TidyUp();
        }

        [Fact]
        public void LoopsAreCountedWhileThreadsComeAndGo()
        {
            ThreadMonitor monitor = ThreadMonitor.Get();
            CountingThread thread = new CountingThread("comesAndGoesTest");
            System.Guid guid = System.Guid.NewGuid();
            // One task adds and removes the same id 200000 times while this thread keeps counting
            // loops for it, often while it is absent; the test passes if neither side throws.
            Task comesAndGoes = Task.Run(() =>
            {
                for (int i = 0; i < 200000; i++)
                {
                    monitor.AddThread(guid, thread);
                    monitor.RemoveThread(guid);
                }
            });
            while (!comesAndGoes.IsCompleted)
            {
                monitor.IncrementLoop(guid);
            }
            comesAndGoes.Wait();
            thread.TidyUp();
        }

        [Fact]
        public void AThreadThatNeverStartedTidiesUp()
        {
            CountingThread thread = new CountingThread("neverStartedTest");
            // TidyUp must return within five seconds even though StartThread was never called.
            Assert.True(Task.Run(thread.TidyUp).Wait(5000));
            Assert.Equal(0, thread.count);
        }
    }
}
