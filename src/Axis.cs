/*
 * Holds the minimum, maximum, quantity name and unit of a data axis. The raw unit string is parsed
 * into a Unit value during construction, so an unsupported unit stops creation at once.
 */
namespace ChromeleonDownloader
{
    internal class Axis
    {
        public Axis(double min, double max, string quantity, string unit)
        {
            this.Min = min;
            this.Max = max;
            this.Quantity = quantity;
            this.OriginalUnit = unit;
            // Matching ignores case, so "Min" and "SEC" are both accepted, while OriginalUnit
            // keeps the spelling as given.
            switch (unit.ToLower())
            {
                case "min":
                    Unit = Unit.Minute;
                    break;
                case "sec":
                    Unit = Unit.Second;
                    break;
                default:
                    // Any other unit, such as "hr", throws, so every constructed Axis has either
                    // Minute or Second as its Unit.
                    throw new System.Exception("Unexpected unit: " + unit);
            }
        }

        public double Min { get; private set; }

        public double Max { get; private set; }

        // Example: "Actual time"
        public string Quantity { get; private set; }

        //// Raw unit from unit converter. Example: "min"
        public string OriginalUnit { get; private set; }

        //// Converted unit reference
        public Unit Unit { get; private set; }

        public override string ToString()
        {
            // Prints the raw OriginalUnit string rather than the parsed Unit value.
            return string.Format(
                "Axis (Min: {0}, Max: {1}, Quantity: {2}, Unit: {3})",
                Min, Max, Quantity, OriginalUnit);
        }
    }
}
