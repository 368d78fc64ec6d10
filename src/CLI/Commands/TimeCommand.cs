/*
 * Implements "time", returning the current UTC time as one line in DateTime's default string
 * format for the current culture.
 */
using System;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class TimeCommand : CliCommand
    {
        public TimeCommand() : base("time", "Display the time")
        {
        }

        public override List<String> ProcessCommand(CliParams cliParams)
        {
            var result = new List<String>();
            result.Add(DateTime.UtcNow.ToString());
            return result;
        }
    }
}
