/*
 * Tests log housekeeping and writing. Setting the file name runs a pass that zips this service's
 * logs older than the zip age and deletes zips older than the keep age. Lines logged under
 * different masks are then checked in today's file. Other tests cover building masks from bits and
 * from JSON, and looking levels up. Each test that changes the global mask saves it first and sets
 * it back at the end.
 */
using System;
using System.IO;
using MelreLio.JsonLib;
using MelreLio.Logging;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class LoggingTests
    {
        private const string Folder = "/var/log/examplecorp";
        private const string Name = "melrelioLogTest";

        /// <summary>
        /// Writes a small file in the log folder and moves its creation time back by daysOld days,
        /// since the age checks go by creation time.
        /// </summary>
        private static string OldLog(string name, int daysOld)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, "old");
            File.SetCreationTimeUtc(path, DateTime.UtcNow.AddDays(-daysOld));
            return path;
        }

        [Fact]
        public void LinesReachTheDaysFileAndOldLogsAreZippedThenDeleted()
        {
            int mask = Log.GetLogMask();
            Directory.CreateDirectory(Folder);
            string old = OldLog(Name + "_20200101.log", 10);
            string recent = OldLog(Name + "_20200102.log", 3);
            string otherService = OldLog("otherService_20200101.log", 10);

            // The ten-day-old log passes the 7-day zip age and is zipped, and the three-day-old
            // one is not. The file under another service's name is left alone, even though it is
            // just as old.
            Log.SetZipAfter(7);
            Log.SetFileName(Name);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(old + ".zip"));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(otherService));

            File.SetCreationTimeUtc(old + ".zip", DateTime.UtcNow.AddDays(-40));
            // The zip is now 40 days old, past the 30-day keep age, so it is deleted, while the
            // recent log stays.
            Log.SetKeepDays(30);
            Assert.False(File.Exists(old + ".zip"));
            Assert.True(File.Exists(recent));

            // 4095 sets one bit above the full mask of 2047. Across the two masks, the asserts
            // expect one copy of the 3000-character line written whole and one line cut short with
            // a length note.
            Log.SetLogMask(4095);
            string marker = "marker " + Guid.NewGuid();
            string longLine = new string('x', 3000);
            Log.LogInfo(marker);
            Log.LogInfo("{0}", longLine);
            Log.SetLogMask(Log.GetFullLogMask());
            Log.LogInfo("cut {0}", longLine);
            Log.SetLogMask((int)LogLevel.INFO);
            // Under an INFO-only mask the debug line is not written, and the last assert checks
            // this.
            Log.LogDebug("{0} hidden", marker);
            Log.LogInfo("{0} done", marker);

            // Today's file is named by the local date.
            string today = Path.Combine(Folder, Name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The file may be written after the log calls return, so this polls until the final
            // line arrives.
            Assert.True(TestSupport.WaitFor(() => File.Exists(today) && File.ReadAllText(today).Contains(marker + " done")));
            string written = File.ReadAllText(today);
            Assert.Contains(marker, written);
            Assert.Contains(longLine, written);
            Assert.Contains("...(length=", written);
            Assert.DoesNotContain(marker + " hidden", written);

            Log.SetLogMask(mask);
            File.Delete(recent);
            File.Delete(otherService);
        }

        [Fact]
        public void MasksComeFromBitsAndFromJson()
        {
            int mask = Log.GetLogMask();
            // 0x5 turns ERROR and INFO on but not WARN.
            Log.SetLogMask(0x5);
            Assert.True(Log.IsLoggingAt(LogLevel.ERROR));
            Assert.False(Log.IsLoggingAt(LogLevel.WARN));
            Assert.True(Log.IsLoggingAt(LogLevel.INFO));

            // Keys set to true add their bits and keys set to false add none: 0x200 | 0x8 | 0x800
            // is 0xA08.
            Log.SetLogMask(JsonObject.MakeFromString("{\"ESB\":true,\"DEBUG\":true,\"INFO\":false,\"VERBOSE\":true}"));
            Assert.Equal(0x200 | 0x8 | 0x800, Log.GetLogMask());
            Assert.Equal(2047, Log.GetFullLogMask());
            Log.SetLogMask(mask);
        }

        [Fact]
        public void LevelsAreFoundByLabelAndByPosition()
        {
            // Matches the label "Debug" or the name "VERBOSE", but the lookup is case-sensitive,
            // so "debug" gives UNKNOWN.
            Assert.Equal(LogLevel.DEBUG, LogLevelLookup.FromString("Debug"));
            Assert.Equal(LogLevel.VERBOSE, LogLevelLookup.FromString("VERBOSE"));
            Assert.Equal(LogLevel.UNKNOWN, LogLevelLookup.FromString("debug"));
            Assert.Equal(LogLevel.WARN, LogLevelLookup.FromLevel(2));
            Assert.Equal("Verbose", LogLevel.VERBOSE.GetAttr().Label);
        }
    }
}
