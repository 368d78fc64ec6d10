/*
 * Comparison operators, ordering, equality, like and regex, with no attributes.
 */
using MelreLio.EnumPattern;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public enum ResourceComparator
    {
        lt,
        lte,
        gt,
        gte,
        eq,
        like,
        regex
    }
}
