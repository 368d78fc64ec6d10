/*
 * Implements "?", which lists every registered command as its name left-aligned in 12 characters
 * followed by its help line.
 */
using System;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class HelpCommand : CliCommand
    {
        IEnumerable<CliCommand> cliCommands;

        public HelpCommand(IDictionary<string, CliCommand> commands) : base("?", "Displays help")
        {
            // Values is a live view of the dictionary, so commands added later still appear.
            cliCommands = commands.Values;
        }

        public override List<String> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();

            foreach(CliCommand command in cliCommands)
            {
                result.Add(string.Format("{0,-12} {1}", command.GetCommand(), command.GetHelp()));
            }

            return result;
        }
    }
}
