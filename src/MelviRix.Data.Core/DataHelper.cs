using System;

namespace MelviRix.Data.Core
{
    public static class DataHelper
    {
        private static readonly string[] prefixes = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };

        /// <summary>
        /// Gives a faulty sample's status label, or a good value scaled to a metric prefix of its
        /// unit with decimalPoint decimals: 1500 with unit "V" and 2 decimals gives "1.50 kV".
        /// </summary>
        /// <param name="unitPower">The power of the unit, 1 for V and 2 for m²: one prefix step
        /// scales the value by 1000 to this power.</param>
        public static string ConvertValueToString(double value, DataStatus status, int decimalPoint, string unit, int unitPower)
        {
            if (status != DataStatus.Normal)
            {
                return DataStatusHelper.GetStatusLabel(status);
            }
            int step = 0;
            if (value != 0)
            {
                step = (int)Math.Floor(Math.Log10(Math.Abs(value)) / (3 * unitPower));
                step = Math.Max(-4, Math.Min(4, step));
            }
            double scaled = value / Math.Pow(1000, step * unitPower);
            return (scaled.ToString("F" + decimalPoint) + " " + prefixes[step + 4] + unit).TrimEnd();
        }
    }
}
