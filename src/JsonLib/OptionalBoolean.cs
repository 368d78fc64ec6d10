/*
 * Tri-state flag whose zero default, NOT_PRESENT, means no value given.
 */
namespace MelreLio.JsonLib
{
    public enum OptionalBoolean
    {
        NOT_PRESENT = 0x00,
        FALSE = 0x01,
        TRUE = 0x02
    }
}
