/*
 * Implements "shutdown": it logs an error and throws FatalException, which CliParser rethrows
 * instead of logging, so it reaches whoever called ProcessCommand.
 */
using MelreLio.Logging;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class ShutdownCommand : CliCommand
    {
        public ShutdownCommand() : base("shutdown", "stops this service by throwing a ShutdownException")
        {
        }

        public override List<string> ProcessCommand(CliParams cliParams)
        {
            Log.LogError("shutdown from CLI throwing shutdown exception");
            throw new FatalException();
        }
    }
}
