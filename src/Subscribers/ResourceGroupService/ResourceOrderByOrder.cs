/*
 * Sort direction, ascending or descending; members carry no attributes.
 */
using MelreLio.EnumPattern;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public enum ResourceOrderByOrder
    {
        asc,
        desc
    }
}
