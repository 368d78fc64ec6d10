namespace MelreLio.JsonLib
{
    /// <summary>
    /// The value is stored, but IsPresent stays false for every instance the shown constructor
    /// makes.
    /// </summary>
    public class OptionalInteger
    {
        private bool isPresent;
        private int value;

        public OptionalInteger(int value)
        {
            this.isPresent = false;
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
