/*
 * Implements "mem", which reports the current process's private memory in whole megabytes; the
 * Process handle is disposed by the using block.
 */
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
                // Bytes per MB; for example, 209715200 bytes shows as 200 MB.
                int MB = 1024 * 1024;

                // Integer division truncates, so anything under 1 MB shows as 0 MB.
                result.Add("Used Memory: " + ( proc.PrivateMemorySize64 / MB ) + " MB");
            }

            return result;
        }
    }
}
