/*
 * Implements "ll", which reads and changes the global log mask. Options are checked in the order
 * -r, -f, -l, so the first present wins: -r reloads the mask from the provider's configuration, -f
 * turns full logging on, off or toggles it, and -l sets, clears or toggles named levels. With none
 * of these it only lists each level with whether the current mask enables it. Most paths end by
 * listing the affected or resulting levels.
 */
using MelreLio.EnumPattern;
using MelreLio.Logging;
using System;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class LogLevelCommand : CliCommand
    {
        private CliParser cliParser;
        public LogLevelCommand(CliParser cliParser) : base("ll", "Sets a custom log level. Levels: (-l ...[ESB|INFO|DEBUG] -s [true|false]) Reset: (-r) Full: (-f)")
        {
            this.cliParser = cliParser;
        }

        public override List<String> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();

            if(cliParams.HasParams("r"))
            {
                result.Add("Resetting log level to configured values");
                result.Add("");
                if (cliParser != null && cliParser.Provider != null)
                {
                    ResetLogMask(result);
                }
                else
                {
                    result.Add("this cli is not associated with a provider");
                }
                result.Add("New Log Levels:");
                ListLevels(result);
            }
            else if(cliParams.HasParams("f"))
            {
                result.Add("Changing Full Logging status");
                result.Add("");
                var fullLogging = cliParams.GetStringParam("s");
                if (cliParams.HasParams("s"))
                {
                    // Only the exact lowercase strings count, so "True" falls through to the error
                    // line.
                    if (fullLogging.Equals("true"))
                    {
                        result.Add("Enabling full logging");
                        Log.SetLogMask(Log.GetFullLogMask());
                    }
                    else if(fullLogging.Equals("false"))
                    {
                        result.Add("Disabling full logging");
                        ResetLogMask(result);
                    }
                    else
                    {
                        result.Add("-s must be true or false");
                    }
                }
                else
                {
                    // Toggle: only a mask exactly equal to the full mask counts as on and is reset
                    // to the configured levels; any other mask becomes the full mask.
                    if (Log.GetLogMask() == Log.GetFullLogMask())
                    {
                        result.Add("Disabling full logging");
                        ResetLogMask(result);
                    }
                    else
                    {
                        result.Add("Enabling full logging");
                        Log.SetLogMask(Log.GetFullLogMask());
                    }
                }

                result.Add("");
                result.Add("New Log Levels:");
                ListLevels(result);
            }
            else if (cliParams.HasParams("l"))
            {
                result.Add("Setting specific log levels");
                result.Add("");
                var logLevels = cliParams.GetStringListParam("l");
                // Changes build on the current mask, so levels not named keep their state.
                int newLogMask = Log.GetLogMask();
                if (cliParams.HasParams("s"))
                {
                    var setMask = cliParams.GetStringParam("s");
                    if (setMask.Equals("true") || setMask.Equals("false"))
                    {
                        foreach (var level in logLevels)
                        {
                            Logging.LogLevel logLevel = LogLevelLookup.FromString(level);
                            var attr = logLevel.GetAttr();
                            // XOR runs only when LogIt reports the level on, so it clears the bit
                            // rather than flipping it, and OR runs only when it is off. Example:
                            // with ERROR, INFO and ESB on (0x205), "-l ESB,INFO -s false" gives
                            // 0x205 ^ 0x200 = 0x005, then ^ 0x004 = 0x001.
                            if (setMask.Equals("false") && attr.LogIt(newLogMask))
                            {
                                newLogMask ^= attr.Value;
                            }
                            else if(setMask.Equals("true") && !attr.LogIt(newLogMask))
                            {
                                newLogMask |= attr.Value;
                            }
                            // Each line shows the mask as it stands after this level, while the
                            // mask itself is applied once after the loop.
                            ListLevel(result, logLevel, newLogMask);
                        }
                        Log.SetLogMask(newLogMask);
                    }
                    else
                    {
                        result.Add("-s must be true or false");
                    }
                }
                else if(logLevels.Count == 1)
                {
                    var logLevel = LogLevelLookup.FromString(logLevels[0]);
                    var attr = logLevel.GetAttr();
                    if (attr.LogIt(newLogMask))
                    {
                        newLogMask ^= attr.Value;
                    }
                    else
                    {
                        newLogMask |= attr.Value;
                    }
                    Log.SetLogMask(newLogMask);
                    ListLevel(result, logLevel, newLogMask);
                }
                else
                {
                    result.Add("-s must be provided, unless you are setting one level which will toggle");
                }
            }
            else
            {
                result.Add("Current log levels");
                result.Add("");
                ListLevels(result);
            }

            return result;
        }

        private void ResetLogMask(List<string> result)
        {
            if (cliParser != null && cliParser.Provider != null)
            {
                // Reads the "logLevels" object from the provider's configuration data and hands it
                // straight to Log.SetLogMask.
                var logLevels = cliParser.Provider.GetConfig().GetConfigData().GetObject("logLevels");
                Log.SetLogMask(logLevels);
            }
            else
            {
                result.Add("this cli is not associated with a provider");
            }
        }

        private void ListLevels(List<string> result)
        {
            var levelMask = Log.GetLogMask();

            // Walks every LogLevel member, UNKNOWN included, giving one line each.
            foreach (Logging.LogLevel val in Enum.GetValues(typeof(Logging.LogLevel)))
            {
                ListLevel(result, val, levelMask);
            }
        }

        private void ListLevel(List<string> result, Logging.LogLevel l, int mask)
        {
            var attr = l.GetAttr();
            // Each line is the upper-cased label and True or False, e.g. "ESB True".
            result.Add(string.Format("{0} {1}", attr.Label.ToUpper(), attr.LogIt(mask)));
        }
    }
}
