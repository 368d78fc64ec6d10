using System.Collections.Generic;
using System.Diagnostics;

namespace MelreLio.CLI.Commands
{
    public class MemoryStatsCommand : CliCommand
    {
        public MemoryStatsCommand() : base("mem", "Displays memory statistics")
        {
        }

        public override List<System.String> ProcessCommand(CliParams cliParams)
        {
            List<string> result = new List<string>();
            using (Process proc = Process.GetCurrentProcess())
            {
                // This holds 1048576, bytes per MB, despite the name. For example, 209715200 bytes
                // shows as 200 MB.
                int KB = 1024 * 1024;

                result.Add("Used Memory: " + ( proc.PrivateMemorySize64 / KB ) + " MB");
            }

            return result;
        }
    }
}
