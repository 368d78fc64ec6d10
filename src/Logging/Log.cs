/*
 * Static entry point for logging that forwards calls to one shared LogWriter, created on first use
 * by GetLogWriter. The level methods pass their level to the writer, which drops messages whose
 * bit is not in its mask, while LogException always writes at error level. Setup goes through
 * SetFileName or StartLogging, which name the file and start the writer's background thread.
 * CloseLog stops that thread and flushes what is still queued. IsLoggingSetup checks for the
 * writer without creating it.
 */
using System;
using MelreLio.ESB;
using MelreLio.FileOperations;
using MelreLio.JsonLib;
using System.Threading;
using System.Threading.Tasks;

namespace MelreLio.Logging
{
    public class Log
    {
        private static LogWriter logWriter;
        
        /// <summary>
        /// When two threads, or a log call made while the writer is made, arrive first, only the
        /// writer stored first is kept and the handlers are registered once.
        /// </summary>
        public static LogWriter GetLogWriter()
        {
            if (logWriter == null && Interlocked.CompareExchange(ref logWriter, new LogWriter(), null) == null)
            {
                // Both handlers send the exception through LogException, so crashes and unobserved
                // task faults reach the log file at error level.
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                    LogException("Unhandled exception", e.ExceptionObject as Exception);

                TaskScheduler.UnobservedTaskException += (sender, e) =>
                    LogException("Unobserved task exception", e.Exception);
            }
            return logWriter;
        }

        public static bool IsLoggingSetup()
        {
            return logWriter != null;
        }

        public static bool IsLoggingAt(LogLevel lev)
        {
            // A level counts as on when its value and the mask share any set bit.
            return ((int) lev & GetLogWriter().GetLogMask()) != 0;
        }

        public static void SetFileName(string fileName)
        {
            GetLogWriter().SetFileName(fileName);
            // Setting the name also starts logging, so the writer's thread begins with the new
            // file name.
            StartLogging();
        }

        public static void StartLogging()
        {
            // With no name set, the provider id from the login details becomes the log file key,
            // so the files are named after the provider.
            if (GetLogWriter().GetFileName() == "")
            {
                LoginDetails ld = LoginDetails.Get();
                string id = ld.GetProviderId();
                GetLogWriter().SetFileName(id);
            }
            GetLogWriter().StartLogging();
        }

        public static void SetLogMask(int logMask)
        {
            GetLogWriter().SetLogMask(logMask);
        }

        public static void SetZipAfter(int days)
        {
            GetLogWriter().SetZipAfter(days);
        }

        public static int GetZipAfter()
        {
            return GetLogWriter().GetZipAfter();
        }

        public static void SetLogMask(JsonObject jo)
        {
            int mask = 0;
            string[] keys = Enum.GetNames(typeof(LogLevel));
            foreach (string key in keys)
            {
                // Each LogLevel name is read as a boolean key; for example
                // {"ERROR":true,"DEBUG":true} gives ERROR | DEBUG. Parsing the name back cannot
                // fail, because it comes from the enum itself.
                if (jo.GetBoolean(key))
                {
                    LogLevel lv;
                    Enum.TryParse(key, out lv);
                    mask = mask | (int) lv;
                }
            }
            SetLogMask(mask);
        }

        /// <summary>
        /// The log mask for everything except INFO
        /// </summary>
        /// <returns></returns>
        public static int GetFullLogMask()
        {
            // Sets the bits of ERROR through LARGELOG, which gives 2047.
            int mask = 0;
            mask = mask | (int)LogLevel.ERROR;
            mask = mask | (int)LogLevel.WARN;
            mask = mask | (int)LogLevel.INFO;
            mask = mask | (int)LogLevel.DEBUG;
            mask = mask | (int)LogLevel.TRACE;
            mask = mask | (int)LogLevel.API;
            mask = mask | (int)LogLevel.STATUS;
            mask = mask | (int)LogLevel.SCRIPT;
            mask = mask | (int)LogLevel.NETWORK;
            mask = mask | (int)LogLevel.ESB;
            mask = mask | (int)LogLevel.LARGELOG;
            return mask;
        }

        public static int GetLogMask()
        {
            return GetLogWriter().GetLogMask();
        }

        public static void SetKeepDays(int keepDays)
        {
            GetLogWriter().SetKeepDays(keepDays);
        }
        
        public static int GetKeepDays()
        {
            return GetLogWriter().GetKeepDays();
        }
        
        public static void LogException(string message, Exception ex)
        {
            // LogEx skips the mask check, so exceptions are written even when ERROR is masked out.
            GetLogWriter().LogEx(message, ex);
        }

        public static void LogInfo(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.INFO, format, objects);
        }

        public static void LogDebug(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.DEBUG, format, objects);
        }

        public static void LogTrace(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.TRACE, format, objects);
        }

        public static void LogWarning(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.WARN, format, objects);
        }

        public static void LogError(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.ERROR, format, objects);
        }

        public static void LogApi(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.API, format, objects);
        }
        
        public static void LogStatus(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.STATUS, format, objects);
        }
        
        public static void LogNetwork(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.NETWORK, format, objects);
        }
        
        public static void LogESB(string format, params object[] objects)
        {
            GetLogWriter().Log(LogLevel.ESB, format, objects);
        }

        public static void LogScript(string message, string id, params object[] objects)
        {
            // The id goes in square brackets before the message, which is still used as the format
            // string; id 7 with "step {0}" and argument 2 gives "[7] step 2".
            GetLogWriter().Log(LogLevel.SCRIPT, "[" + id + "] " + message, objects);
        }

        public static void CloseLog()
        {
            // Returns only once the writer has stopped and its queue has been written out.
            GetLogWriter().CloseLog();
        }
    }
}
