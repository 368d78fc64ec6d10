/*
 * Implements "thread", returning the shared ThreadMonitor's statistics list as its output without
 * reading any option.
 */
using MelreLio.Threads;
using System;
using System.Collections.Generic;

namespace MelreLio.CLI.Commands
{
    public class ThreadReportCommand : CliCommand
    {
        public ThreadReportCommand() : base("thread", "Displays a thread report")
        {
        }

        public override List<String> ProcessCommand(CliParams cliParams)
        {
            return ThreadMonitor.Get().GetStats();
        }
    }
}
