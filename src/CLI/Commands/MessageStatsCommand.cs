/*
 * Implements "esbstats", which copies the attached provider's statistics lines into its output, or
 * gives a notice when the parser has no provider attached.
 */
using MelreLio.ESB;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class MessageStatsCommand : CliCommand
    {
        CliParser cliParser;

        public MessageStatsCommand(CliParser cliParser) : base("esbstats", "displays the esb statistics for this service")
        {
            this.cliParser = cliParser;
        }

        /// <summary>
        /// The provider's statistics, or a notice if no provider is attached.
        /// </summary>
        public override List<string> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();
            if (cliParser != null && cliParser.Provider != null)
            {
                // GetStats returns an enumerable, so AddRange copies each line into the new list.
                result.AddRange(cliParser.Provider.GetStats());
            }
            else
            {
                result.Add("this cli is not associated with a provider");
            }

            return result;
        }
    }
}
