using MelreLio.EnumPattern;

namespace MelreLio.ESB
{
    // Attribute labelling the different provider states.
    public class ProviderStateAttr : EnumAttr
    {
        /// <summary>
        /// Text label carried by each provider state value.
        /// </summary>
        public string Label { get; set; }
    }
}
