using System;
using Newtonsoft.Json;

namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class ProductionUtilityHelper
    {
        /// <summary>
        /// Validates an ION serial number of the for '{Prefix}-{MMyy}'
        /// </summary>
        /// <param name="value">The serial number to validate</param>
        /// <returns>bool indiciating the serial number was valid</returns>
        public static bool ValidateIONSerialNo(string value)
        {
            if (string.IsNullOrEmpty(value))
            { return false; }

            // Only lengths are checked: exactly one hyphen, a 5 or 6 character prefix and a 5
            // character suffix. Example: ABCDE-12345 passes.
            var split = value.Split("-");
           
            if(split.Length != 2) { return false; }
            if(split[0].Length < 5 || split[0].Length > 6) { return false; }
            if(split[1].Length != 5) { return false; }
            return true;
        }
    }
}
