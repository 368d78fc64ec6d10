/*
 * Provider states, each tagged through ProviderStateAttr with a Label equal to its member name, so
 * labels and enum names match.
 */
using MelreLio.EnumPattern;

namespace MelreLio.ESB
{
    public enum ProviderState
    {
        [ProviderStateAttr(Label = "nocomms")]
        nocomms,
        [ProviderStateAttr(Label = "active")]
        active,
        [ProviderStateAttr(Label = "standby")]
        standby,
        [ProviderStateAttr(Label = "offline")]
        offline,
        [ProviderStateAttr(Label = "online")]
        online
    }
}
