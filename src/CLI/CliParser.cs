/*
 * Turns a line of CLI text into a command name plus options and runs the matching registered
 * command, returning its output lines. A single shared instance is made lazily by Get, and its
 * constructor registers the built-in commands; more can be added with AddCommand. The command name
 * is the first word, and every later word starting with a dash and a non-digit opens an option
 * whose value runs to the next such option.
 */
using MelreLio.CLI.Commands;
using MelreLio.ESB;
using MelreLio.Logging;
using MelreLio.Threads;
using System;
using System.Collections.Generic;

namespace MelreLio.CLI
{
    public class CliParser : IntervalThread, CliProvider
    {
        static CliParser cliParser;
        Dictionary<string, CliCommand> commands;

        public static CliParser Get()
        {
            // Created on first use; dispose tidies it up and clears it, so the next Get builds a
            // fresh parser with the built-in commands again.
            if (cliParser == null)
            {
                cliParser = new CliParser();
            }

            return cliParser;
        }
        public static void dispose()
        {
            if (cliParser != null)
            {
                cliParser.TidyUp();
                cliParser = null;
            }
        }

        public ProviderCli Provider { get; set; }

        public CliParser() : base("cli")
        {
            commands = new Dictionary<string, CliCommand>();
            SetInterval(40);
            MakeBasicCommands();
        }

        private void MakeBasicCommands()
        {
            // HelpCommand receives the dictionary itself, so it also lists commands registered
            // after it.
            AddCommand(new HelpCommand(commands));
            AddCommand(new ThreadReportCommand());
            AddCommand(new MemoryStatsCommand());
            AddCommand(new ShutdownCommand());
            AddCommand(new DisplayConfigCommand(this));
            AddCommand(new TimeCommand());
            AddCommand(new MessageStatsCommand(this));
            AddCommand(new LogLevelCommand(this));
        }

        public void AddCommand(CliCommand command)
        {
            // Names are stored lowercased and the typed name is lowercased too, so matching
            // ignores case; registering a name twice throws ArgumentException.
            commands.Add(command.GetCommand().ToLower(), command);
        }

        /// <summary>
        /// Finds where the next option starts in the text after an option, skipping one " -"
        /// followed by a digit as a negative number; returns -1 when there is none, which leaves
        /// the whole remainder as the value.
        /// </summary>
        private int GetNextParam(string param)
        {
            int i = param.IndexOf(" -");
            if(param.Length > i + 2 && char.IsDigit(param[i + 2]))
            {
                i = param.IndexOf(" -", i + 2);
            }
            return i;
        }

        public List<string> ProcessCommand(string inp)
        {
            List<string> result = null;

            string[] splitInput = inp.Split(' ');
            CliParams cliParams = new CliParams();

            if (splitInput.Length > 0)
            {
                string cliCommand = splitInput[0].ToLower();

                foreach (string param in splitInput)
                {
                    // A dash followed by a digit is a negative number, and a lone "-" is a plain
                    // word; neither is an option.
                    if( param.StartsWith("-") && param.Length > 1 && !char.IsDigit(param[1]))
                    {
                        // Example: for "ll -l ESB,INFO -s true", the value of "-l" starts after
                        // "-l " as "ESB,INFO -s true" and is cut at " -s" to "ESB,INFO"; a
                        // trailing flag such as "-r" gets "".
                        int nextIndex = inp.IndexOf(param) + param.Length + 1;
                        string val = "";
                        if (inp.Length > nextIndex)
                        {
                            val = inp.Substring(nextIndex);
                            int nextParm = GetNextParam(val);
                            if (nextParm  > 0)
                            {
                                val = val.Substring(0, nextParm);
                            }
                        }
                        cliParams.addParam(param, val);
                    }
                }

                if (commands.ContainsKey(cliCommand))
                {
                    CliCommand command = commands[cliCommand];
                    try
                    {
                        Log.LogInfo("CLI command {0}", inp);
                        // A FatalException, as thrown by the shutdown command, passes on to the
                        // caller; any other exception is logged and the method returns null.
                        result = command.ProcessCommand(cliParams);
                        Log.LogInfo("CLI result\n {0}", result);
                    }
                    catch (FatalException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.LogException("error processing cli command", e);
                    }
                }
                else
                {
                    result = new List<string>();
                    result.Add(string.Format("command {0} not available use ? to find available commands", cliCommand));
                }
            }

            return result;
        }
    }
}
