using MelreLio.ESB;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class MessageStatsCommand : CliCommand
    {
        /// <summary>
        /// Produces an empty report; the parser passed in is ignored.
        /// </summary>
        public MessageStatsCommand(CliParser cliParser) : base("esbstats", "displays the esb statistics for this service")
        {
        }

        public override List<string> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();

            return result;
        }
    }
}
