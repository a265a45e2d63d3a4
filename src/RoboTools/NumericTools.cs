using System;

namespace RoboTools
{
    public static class NumericTools
    {
        /// <summary>
        /// Rounds to that many significant digits, midpoints away from zero; 0 stays 0. For
        /// example, 0.012345 with 3 digits gives 0.0123.
        /// </summary>
        public static double RoundSignificantDigits(double value, int digits)
        {
            if (value == 0.0)
                return (0.0);
            double factor = Math.Pow(10.0, digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value))));
            return (Math.Round(value * factor, MidpointRounding.AwayFromZero) / factor);
        }
    }
}
