/*
 * Runs a subclass's Execute on its own thread in a loop, sleeping a set interval between passes:
 * 40 ms by default, or a one-off delay, or no sleep for a single pass. Each instance registers
 * with the ThreadMonitor singleton under a new Guid and reports every pass to it. StartThread
 * begins the loop, and StopThread ends it after the current pass. TidyUp blocks until Run has set
 * completed.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using MelreLio.Logging;

namespace MelreLio.Threads
{
    public class IntervalThread
    {
        private readonly Guid guid;
        private readonly Thread thread;

        private int interval;
        private int delay;

        private bool running;
        private bool looping;
        private bool completed;
        private bool runOnce;
        private bool sleeping;

        private CancellationTokenSource cts;
        private CancellationToken token;

        public string Name
        {
            get => thread.Name;
        }

        public string State
        {
            get => sleeping ? "sleeping" : completed ? "completed" : running ? "running" : "waiting";
        }

        public IntervalThread(string name)
        {
            cts = new CancellationTokenSource();
            token = cts.Token;

            guid = Guid.NewGuid();

            // The monitor itself is built with this name. Registering it here would call Get()
            // inside its own construction, while the static field is still null, and so create
            // monitors without end.
            if (!name.Equals("ThreadMonitor"))
            {
                ThreadMonitor.Get().AddThread(guid, this);
            }

            thread = new Thread(Run);
            thread.Name = name;

            // default value
            interval = 40;

            runOnce = false;
            running = false;
            completed = false;
            looping = false;
            sleeping = false;
        }

        public void Delay(int delay)
        {
            this.delay = delay;
        }

        public void SetInterval(int milliSeconds)
        {
            interval = milliSeconds;
        }

        public int GetInterval()
        {
            return interval;
        }

        public void RunOnce()
        {
            // tells the thread to run once
            runOnce = true;
            interval = 0;
        }

        public void StartThread()
        {
            // Guards against starting the same Thread twice, which throws ThreadStateException.
            // Running is never cleared, so a stopped instance cannot be started again.
            if (running)
                return;

            running = true;
            Log.LogTrace("Starting interval thread {0}", thread.Name);
            thread.Start();
        }

        public void StopThread()
        {
            looping = false;

            if (running)
            {
                // Cancellation is only seen at the top of the next loop pass, so a pass already in
                // Execute or in a sleep finishes first.
                cts.Cancel();
            }
            else
            {
                // The thread never started, so no Run will set completed; setting it here keeps
                // TidyUp from waiting forever.
                completed = true;
            }
        }

        private void Run()
        {
            looping = true;

            while (thread.ThreadState == ThreadState.Running && looping && !token.IsCancellationRequested)
            {
                try
                {
                    ThreadMonitor.Get().IncrementLoop(guid);
                    sleeping = false;
                    Execute();
                    sleeping = true;

                    if (runOnce)
                    {
                        looping = false;
                    }

                    // A pending delay replaces the interval for one pass only: Delay(500) with a
                    // 40 ms interval gives one 500 ms gap, then 40 ms gaps again.
                    if (delay > 0)
                    {
                        Thread.Sleep(delay);
                        delay = 0;
                    }
                    else if (interval > 0)
                    {
                        Thread.Sleep(interval);
                    }
                }
                catch (Exception e)
                {
                    Log.LogException($"error in interval thread for thread {Name}", e);
                    looping = false;
                    completed = true;
                    // The loop is marked ended before rethrowing, so TidyUp stops waiting even
                    // though the loop exits by throwing.
                    throw new FatalException();

                }
            }
            completed = true;
        }

        public virtual void Execute()
        {
        }
        public bool IsComplete()
        {
            return completed;
        }

        public String GetThreadState()
        {
            if (thread is { })
            {
                return thread.ThreadState.ToString();
            }

            return null;
        }

        public virtual void TidyUp()
        {
            var times = 0;

            // Stopped first: a thread that never started is marked complete, and a running one is
            // cancelled even if Run sets looping again.
            StopThread();
            while (!completed)
            {
                // Polls every 10 ms. After 3000 polls, about 30 s, it logs and resets the count,
                // so it keeps logging every 30 s and only returns once completed is set.
                Thread.Sleep(10);
                times++;

                if (times > 3000)
                {
                    Log.LogError("Interval thread {0} cannot exit stuck thread", thread.Name);
                    times = 0;
                }
            }
        }

        public override String ToString()
        {
            return string.Format("{0,-40} {1,-20} {2}", Name, State, interval);
        }
    }
}
