/*
 * Runs a background interval thread that writes queued log lines to one file per day. Log and
 * LogEx build a line prefixed with the caller's type and method, and DoLog adds a timestamp and
 * level label, echoes it to standard error, shortens long lines and queues it. On each tick,
 * Execute first checks for a new day, zipping and deleting old files. ProcessLog then waits up to
 * two seconds for a line and appends everything queued in one write. Files are named from the file
 * name key, an underscore and today's short date, in a var/log folder chosen by company.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using MelreLio.FileOperations;
using MelreLio.ESB;
using MelreLio.Threads;
using MelreLio.Time;

namespace MelreLio.Logging
{
    public class LogWriter : IntervalThread
    {
        private const int MAX_LOG_LINE = 2048;
        /// <summary>
        /// The default 4095 sets the low twelve bits, so any level whose value lies in them is
        /// written until SetLogMask narrows it.
        /// </summary>
        private int logMask;
        private int keepDays;
        private int zipAfter;
        private BlockingCollection<string> messages;
        private string logPath;
        private string fileName;
        /// <summary>
        /// Day the current file is named after; CheckDay moves it forward when the day of year
        /// changes.
        /// </summary>
        private DateTime today;
 
        public LogWriter() : base("logging")
        {
            fileName = "";
            logMask = 4095;
            keepDays = 365;
            zipAfter = 7;
            today = DateTime.Now;

            messages = new BlockingCollection<string>();
            // The folder is named after the company when login details exist, or uses a fixed
            // folder name otherwise, and is created at once.
            if (LoginDetails.has())
            {
                LoginDetails ld = LoginDetails.Get();
                logPath = DirectoryOperations.AddPathsRoot("var", "log", ld.GetCompany());
            }
            else
            {
                logPath = DirectoryOperations.AddPathsRoot("var", "log", "zenbenor");
            }

            DirectoryOperations.MakeDirectory(logPath);
            SetInterval(10);
        }

        public void StartLogging()
        {
            // Old files are zipped before the thread starts writing.
            LogZip.DoZip(zipAfter, logPath, fileName);
            StartThread();
        }

        public string GetPrefix()
        {
            // Frame 0 is this method and frame 1 the writer's Log or LogEx, so frame 3 is the code
            // that called the static Log method; Foo.Bar calling Log.LogInfo yields type Foo and
            // "Bar(): ". When the stack has no frame 3, frame 2 is used.
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(3);
            if (sf == null)
            {
                sf = st.GetFrame(2);
            }
            return sf.GetMethod().ReflectedType?.ToString() + "." + sf.GetMethod().Name+ "(): ";
        }

        private void DoLog(LogLevel lev, string message)
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(TimeFunctions.GetNowAsIsoMs());
            sb.Append(" ");
            sb.Append(lev.GetAttr().Label);
            sb.Append(":");
            sb.Append(message);
            // The console gets the full line; only the queued copy is shortened below.
            Console.Error.WriteLine(sb.ToString());
            if (Environment.GetEnvironmentVariable("CSHARP_ENV") != null
                && Environment.GetEnvironmentVariable("CSHARP_ENV").Equals("development"))
            {
            }
            else
            {
                // With the VERBOSE bit off, a line over 2048 characters is cut; a 5000-character
                // line keeps its first 2048 and gains "...(length=5000)...".
                if ((((logMask & (int) LogLevel.VERBOSE)) == 0) && (sb.Length > MAX_LOG_LINE))
                {
                    int was = sb.Length;
                    sb.Length = MAX_LOG_LINE;
                    sb.Append(String.Format("...(length={0})...", was));
                }
            }

            messages.Add(sb.ToString());
        }

        /// <summary>
        /// Log an exception at error level
        /// </summary>
        /// <param name="message">the message to display</param>
        /// <param name="ex">the exception</param>
        public void LogEx(string message, Exception ex)
        {
            DoLog(LogLevel.ERROR, GetPrefix() + message + "\n" + ex.Message + "\n" + ex.StackTrace);
        }

        /// <summary>
        /// Queues a message for the log file if its level is in the mask
        /// </summary>
        /// <param name="format">the message to write</param>
        /// <param name="objects">0 or more objects to insert</param>
        public void Log(LogLevel lev, string format, params object[] objects)
        {
            // Formatting and the stack walk run only for enabled levels, so a disabled level costs
            // just the mask test.
            if (((int)lev & logMask) != 0)
            {
                DoLog(lev, GetPrefix() + string.Format(format, objects));
            }
        }

        private void CheckDay()
        {
            DateTime now = DateTime.Now;
            if (!(now.DayOfYear == today.DayOfYear))
            {
                // The info line is queued after today moves, so it lands in the new day's file.
                today = now;
                this.Log(LogLevel.INFO, "Day change, zipping and deleting old logs");
                LogZip.DoZip(zipAfter, logPath, fileName);
                LogDelete.DoDelete(keepDays, logPath, fileName);
            }
        }
        
        public override void Execute()
        {
            CheckDay();
            ProcessLog();
        }

        private string GetCurrentFilePath()
        {
            // construct the base path 
            StringBuilder sb = new StringBuilder(100);
            sb.Append(fileName);
            sb.Append("_");
            sb.Append(TimeFunctions.GetShortDateString(today));
            sb.Append(".log");
            return DirectoryOperations.AddPaths(logPath, sb.ToString());
        }

        private bool ProcessLog()
        {
            bool didLog = false;
            
            string nextMessage;
            // Blocks up to two seconds for a first line, then drains the rest without waiting, so
            // all queued lines go out in one file open. It returns false when nothing came, which
            // ends the loop in CloseLog.
            bool nextAvailable = messages.TryTake(out nextMessage, 2000);
            if (nextAvailable == true)
            {
                List<string> ls = new List<string>();
                ls.Add(nextMessage);
                while (nextAvailable)
                {
                    nextAvailable = messages.TryTake(out nextMessage);
                    if (nextAvailable)
                    {
                        ls.Add(nextMessage);
                    }
                }
                WriteToFile(GetCurrentFilePath(), ls);
                didLog = true;
            }
            return didLog;
        }

        private void WriteToFile(string filePath, List<string> linesToWrite)
        {
            // Opens in append mode, creating the file on the first write of a day.
            using (var streamWriter = new StreamWriter(filePath, true))
            {
                foreach (var line in linesToWrite)
                {
                    streamWriter.WriteLine(line);
                }
            }
        }

        public void CloseLog()
        {
            // The interval thread is stopped first, so it does not write the same file at the same
            // time; then flushes until a 2 s wait finds nothing in the queue.
            TidyUp();

            while (ProcessLog())
            {
            }
        }

        public void SetFileName(string fileName)
        {
            this.fileName = fileName;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public int GetLogMask()
        {
            return logMask;
        }

        public void SetLogMask(int logMask)
        {
            this.logMask = logMask;
        }

        public int GetKeepDays()
        {
            return keepDays;
        }

        public void SetKeepDays(int keepDays)
        {
            this.keepDays = keepDays;
            // Old files are deleted right away, keyed by whatever file name is set at that moment.
            LogDelete.DoDelete(keepDays, logPath, fileName);
        }

        public int GetZipAfter()
        {
            return zipAfter;
        }

        public void SetZipAfter(int zipAfter)
        {
            this.zipAfter = zipAfter;
        }
    }
}
