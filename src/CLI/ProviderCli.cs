/*
 * What the CLI needs from a provider: its configuration and statistics lines.
 */
using MelreLio.ESB;
using System.Collections.Generic;

namespace MelreLio.CLI
{
    public interface ProviderCli
    {
        Configuration GetConfig();
        IEnumerable<string> GetStats();
    }
}
