/*
 * Implemented by CliParser: runs command text and holds its provider.
 */
using MelreLio.CLI;
using MelreLio.Threads;
using System.Collections.Generic;

namespace MelreLio.ESB
{
    public interface CliProvider
    {
        List<string> ProcessCommand(string command);
        ProviderCli Provider { get; set; }
    }
}
