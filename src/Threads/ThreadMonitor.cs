/*
 * Singleton IntervalThread that keeps a ThreadInfo for each registered IntervalThread, keyed by
 * Guid. Every 60 seconds it snapshots each thread's pass count into loops per minute. Threads
 * register in their constructor and call IncrementLoop on each pass, and GetStats and
 * LogThreadStats report the latest snapshots. All dictionary access goes through lock(this).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MelreLio.Logging;

namespace MelreLio.Threads
{
    public class ThreadMonitor : IntervalThread
    {
        private static ThreadMonitor threadMonitor;

        private Dictionary<Guid, ThreadInfo> threadInfoList;

        public static ThreadMonitor Get()
        {
            // Lazy creation: when two threads call first at once, only the monitor stored first is
            // kept and started.
            if (threadMonitor == null)
            {
                ThreadMonitor created = new ThreadMonitor();
                if (Interlocked.CompareExchange(ref threadMonitor, created, null) == null)
                {
                    created.StartThread();
                }
            }
            return threadMonitor;
        }

        private ThreadMonitor() : base("ThreadMonitor")
        {
            threadInfoList = new Dictionary<Guid, ThreadInfo>();
            // Execute runs at start and then every 60000 ms, so each later snapshot covers about
            // one minute.
            SetInterval(60000);
        }

        public void AddThread(Guid uuid, IntervalThread thread)
        {
            lock (this)
            {
                // Dictionary.Add throws on a repeated key; IntervalThread passes a new Guid each
                // time.
                threadInfoList.Add(uuid, new ThreadInfo(thread));
            }
        }

        public void RemoveThread(Guid uuid)
        {
            lock (this)
            {
                if (threadInfoList.ContainsKey(uuid))
                {
                    threadInfoList.Remove(uuid);
                }
            }
        }

        public void IncrementLoop(Guid uuid)
        {
            lock (this)
            {
                // Unknown Guids are ignored. This covers the monitor's own loop, which calls here
                // but is never registered.
                if (threadInfoList.ContainsKey(uuid))
                {
                    threadInfoList[uuid].IncrementLoop();
                }
            }
        }

        public override void Execute()
        {
            // reset counts after one minute
            lock (this)
            {
                foreach (ThreadInfo info in threadInfoList.Values)
                {
                    info.Minute();
                }
            }
        }

        
        public List<string> GetStats()
        {
            var stats = new List<string>();
            // Columns are padded left-aligned to 60, 40 and 20 characters, and the header row uses
            // the same format.
            string format = "{0,-60} {1,-40} {2,-20}, {3}";
            stats.Add(string.Format(format, "Thread", "Interval State", "Thread state", "Interval Loops/min"));
            lock (this)
            {

                foreach (ThreadInfo info in threadInfoList.Values)
                {
                    stats.Add(string.Format(format, info.Name, info.State, info.threadState, info.LoopsPerMinute));
                }
            }
            return stats;
        }

        public void LogThreadStats()
        {
            // The report is only built when tracing is on, so the lock and the string work are
            // skipped otherwise.
            if (Log.IsLoggingAt(LogLevel.TRACE))
            {
                StringBuilder sb = new StringBuilder(8192);
                lock (this)
                {
                    foreach (ThreadInfo info in threadInfoList.Values)
                    {
                        sb.Append("\n");
                        sb.Append(info.ToString());
                    }
                    Log.LogTrace("Thread report for {0} threads {1}", threadInfoList.Count, sb);
                }
            }
        }
    }
}
