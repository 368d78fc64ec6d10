/*
 * Base for CLI commands: each holds the name it is typed as and a one-line help text, and
 * subclasses turn parsed options into output lines through ProcessCommand.
 */
using System.Collections.Generic;

namespace MelreLio.CLI
{
    public abstract class CliCommand
    {
        readonly string command;
        readonly string helpLine;

        public abstract List<string> ProcessCommand(CliParams cliParams);

        public CliCommand(string command, string helpLine)
        {
            this.command = command;
            this.helpLine = helpLine;
        }

        public string GetHelp()
        {
            return helpLine;
        }

        public string GetCommand()
        {
            return command;
        }
    }
}
