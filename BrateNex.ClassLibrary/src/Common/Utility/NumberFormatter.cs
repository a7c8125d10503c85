using System;
using System.Text.RegularExpressions;

namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class NumberFormatter
    {        
        /// <summary>
        /// Converts a double to scientific notation while reserving 2 decimal places
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static string FormatScientific(double number, int decimalPlaces = 2)
        {
            // Strips leading zeros from the exponent. Example: 12345 gives 1.23E+4 rather than
            // 1.23E+004.
            var result = Regex.Replace(number.ToString($"E{decimalPlaces}"), @"E([-+])0+(\d+)", @"E$1$2");
            return result;
        }
    }
}
