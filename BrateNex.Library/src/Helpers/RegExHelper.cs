/*
 * Checks user text in two ways. CheckString accepts letters, digits and whitespace as Unicode
 * defines them. CheckStringForNonAlphaNumerics requires a non-empty string of only ASCII letters,
 * digits, spaces, hyphens and underscores.
 */
using System.Text.RegularExpressions;

namespace BrateNex.Library.Helpers
{
    public static class RegExHelper
    {
        private static readonly Regex asciiAlphaNumRx = new("^[-_ a-zA-Z0-9]*$");
        private static readonly HashSet<char> asciiAlphaNum = new("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789");
        public static bool CheckString(string str)
        {
            // Keeps only the allowed characters and compares the result with the input, so any
            // removed character makes the check fail. An empty string passes, and null throws.
            var input = new string(str.Where(c => char.IsLetterOrDigit(c)
                                    || char.IsWhiteSpace(c)).ToArray());
            if (str != input)            
                return false;
            return true;
        }
        public static bool CheckStringForNonAlphaNumerics(string str)
        {
            if(!string.IsNullOrEmpty(str) && asciiAlphaNumRx.IsMatch(str))           
                return true;
            return false;
        }
    }
}
