/*
 * Implements "config", which returns the attached provider's configuration as pretty-printed JSON
 * in one entry, or a notice when the parser has no provider.
 */
using Newtonsoft.Json.Linq;
using MelreLio.ESB;
using System.Collections.Generic;
using System.IO.Compression;

namespace MelreLio.CLI.Commands
{
    public class DisplayConfigCommand : CliCommand
    {
        CliParser cliParser;

        public DisplayConfigCommand(CliParser cliParser) : base("config", "displays the current config for this service")
        {
            this.cliParser = cliParser;
        }

        public override List<string> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();
            // Provider is only set through its public setter, so it may still be null when this
            // runs.
            if (cliParser != null && cliParser.Provider != null)
            {
                result.Add(cliParser.Provider.GetConfig().ToJson().PrettyPrint());
            }
            else
            {
                result.Add("this cli is not associated with a provider");
            }

            return result;
        }
    }
}
