/*
 * Sleeps only for positive times, so zero or negative values return at once. An interrupt ends the
 * sleep early without throwing.
 */
using System.Threading;

namespace MelreLio.Threads
{

    public class ThreadUtils
    {
 
        public static void Sleep(int sleepTime)
        {
            if (sleepTime > 0)
            {
                try
                {
                    Thread.Sleep(sleepTime);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }
    }
}
