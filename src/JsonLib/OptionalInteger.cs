/*
 * Wraps an int together with a presence flag. The only constructor sets the flag to true, so every
 * instance reports IsPresent as true and returns the value it was given.
 */
namespace MelreLio.JsonLib
{
    /// <summary>
    /// An integer that is present, for AddOptionalInteger.
    /// </summary>
    public class OptionalInteger
    {
        private bool isPresent;
        private int value;

        public OptionalInteger(int value)
        {
            this.isPresent = true;
            this.value = value;
        }

        public bool IsPresent()
        {
            return this.isPresent;
        }

        public int GetValue()
        {
            return this.value;
        }
    }
}
