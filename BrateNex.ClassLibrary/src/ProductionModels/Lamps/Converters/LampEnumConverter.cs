/*
 * Translates lamp labels to and from the integer codes or fixed jig identifiers that stand for
 * them. Every string match ignores case under the invariant culture. The static string.Equals
 * returns false when only one side is null, so a null input falls through to each method's
 * default. The pairs are not exact inverses: several labels share a code, some codes have no
 * label, and unknown text gets a fallback instead of an error, so a round trip can change the
 * value.
 */
using System;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps.Converters
{
    public static class LampEnumConverter
    {
        /// <summary>
        /// Checks labels in order and returns the code of the first match. An unmatched label, an
        /// empty string or null returns 13.
        /// </summary>
        public static int ConvertStringToLampFailReason(string _input)
        {
            int result;

            if (string.Equals("Cracked Lamp", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 1;
            }
            else if (string.Equals("Engraving Fail", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 2;
            }
            else if (string.Equals("Getter Fail", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 3;
            }
            else if (string.Equals("Bent Stem", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 4;
            }
            else if (string.Equals("Sinter Fail", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 5;
            }
            else if (string.Equals("Burn-In Fail", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 6;
            }
            else if (string.Equals("Part Off Fail", _input, StringComparison.InvariantCultureIgnoreCase) || string.Equals("Missing", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 7;
            }
            else if (string.Equals("No Window", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 8;
            }
            else if (string.Equals("Offset Window", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 9;
            }
            else if (string.Equals("Low Output", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 10;
            }
            else if (string.Equals("No Strike", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 11;
            }
            else if (string.Equals("Shave Fail", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 12;
            }
            else if (string.Equals("Dead", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                // No label maps to 13; only the final else produces it.
                result = 14;
            }
            else if (string.Equals("Cracked Window", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 15;
            }
            else if (string.Equals("Cosmetic Fails", _input, StringComparison.InvariantCultureIgnoreCase) || string.Equals("Cosmetic", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 16;
            }
            else if (string.Equals("Black Getter", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = 17;
            }
            else if (string.Equals("Failed", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                // Failed gives -1, which the reverse method has no case for, so it reads back as
                // NONE.
                result = -1;
            }
            else if (string.Equals("All", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                // All gives 101, which also reads back as NONE.
                result = 101;
            }
            else
            {
                // Nothing is trimmed first, so a label with an extra space, such as " Cracked
                // Lamp", ends up here as 13.
                result = 13;
            }
            return result;
        }

        /// <summary>
        /// Maps codes back to labels. Both 0 and 13 become Pass, and any code without a case, such
        /// as -1 or 101, becomes NONE.
        /// </summary>
        public static string ConvertLampFailReasonToString(int _input)
        {
            string result;
            switch (_input)
            {
                case 1: result = "Cracked Lamp";
                    break;
                case 2: result = "Engraving Fail";
                    break;
                case 3: result = "Getter Fail";
                    break;
                case 4: result = "Bent Stem";
                    break;
                case 5: result = "Sinter Fail";
                    break;
                case 6: result = "Burn-In Fail";
                    break;
                case 7: result = "Missing";
                    break;
                case 8: result = "No Window";
                    break;
                case 9: result = "Offset Window";
                    break;
                case 10: result = "Low Output";
                    break;
                case 11: result = "No Strike";
                    break;
                case 12: result = "Shave Fail";
                    break;
                case 13: result = "Pass";
                    break;
                case 14: result = "Dead";
                    break;
                case 15: result = "Cracked Window";
                    break;
                case 16: result = "Cosmetic Fails";
                    break;
                case 17: result = "Black Getter";
                    break;
                // No label produces zero, yet it reads as Pass, so an int field left at its
                // default value shows as Pass.
                case 0: result = "Pass";
                    break;
                default: result = "NONE";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps one of two fixed jig identifiers to a colour name. Any other value, null included,
        /// gives All.
        /// </summary>
        public static string ConvertLampOutputStrikeJigNamesV2(string input)
        {
            string result;
            // Case is ignored, so the identifier matches in lower or upper case.
            if (string.Equals("1cef989f729feed312e994a57cdfee", input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = "BLUE";
            }
            else if (string.Equals("1c2eb1cd929ff2d31229add19cdff2", input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = "RED";
            }
            else
            {
                result = "All";
            }

            return result;
        }

        /// <summary>
        /// Reverse of the method above: BLUE and RED give their identifiers and anything else gives
        /// All, so All maps back to All in both methods.
        /// </summary>
        public static string InvertLampOutputStrikeJigNamesV2(string input)
        {
            string result;
            if (string.Equals("BLUE", input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = "1cef989f729feed312e994a57cdfee";
            }
            else if (string.Equals("RED", input, StringComparison.InvariantCultureIgnoreCase))
            {
                result = "1c2eb1cd929ff2d31229add19cdff2";
            }
            else
            {
                result = "All";
            }

            return result;
        }

        /// <summary>
        /// Returns a jig code for a jig name. All returns -1, and any unmatched name, null
        /// included, returns 23.
        /// </summary>
        public static int ConvertStringToLampProcessJig(string _input)
        {
            if (string.Equals("Engraver 1", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }
            if (string.Equals("Engraver 2", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 2;
            }
            if (string.Equals("Sid", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 3;
            }
            // This check returns 5 and the next returns 4, out of numeric order. Each name is
            // distinct, so the order of checks does not change any result, and the reverse switch
            // pairs the same names with the same codes.
            if (string.Equals("Nancy", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 5;
            }
            if (string.Equals("Vicky", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 4;
            }
            if (string.Equals("Hermes I", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 6;
            }
            if (string.Equals("Hermes IIA", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 7;
            }
            if (string.Equals("Hermes IIB", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 8;
            }
            if (string.Equals("Hermes IIIA", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 9;
            }
            if (string.Equals("Hermes IIIB", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 10;
            }
            // Jig 1 gives 11 and Jig 3 gives 12. There is no Jig 2 entry, so that name falls
            // through to 23.
            if (string.Equals("Jig 1", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 11;
            }
            if (string.Equals("Jig 3", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 12;
            }
            // The ten numbered Burnie names map to 13 through 22: name n gives n plus 12, so
            // Burnie 4 gives 16.
            if (string.Equals("Burnie 1", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 13;
            }
            if (string.Equals("Burnie 2", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 14;
            }
            if (string.Equals("Burnie 3", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 15;
            }
            if (string.Equals("Burnie 4", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 16;
            }
            if (string.Equals("Burnie 5", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 17;
            }
            if (string.Equals("Burnie 6", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 18;
            }
            if (string.Equals("Burnie 7", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 19;
            }
            if (string.Equals("Burnie 8", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 20;
            }
            if (string.Equals("Burnie 9", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 21;
            }
            // The whole string is compared, so Burnie 1 never matches Burnie 10 by prefix.
            if (string.Equals("Burnie 10", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 22;
            }
            // ConvertLampProcessJigToString has no case for -1, so All reads back as UNKNOWN.
            if (string.Equals("All", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return -1;
            }
            else
            {
                // Code 23 has no reverse case either, so an unmatched name reads back as UNKNOWN,
                // not as its own text.
                return 23;
            }
        }

        /// <summary>
        /// Maps jig codes 1 to 22 back to names. 0, -1, 23 and any other code give UNKNOWN.
        /// </summary>
        public static string ConvertLampProcessJigToString(int _input)
        {
            string result;
            switch (_input)
            {
                case 1: result = "Engraver 1";
                    break;
                case 2: result = "Engraver 2";
                    break;
                case 3: result = "Sid";
                    break;
                case 4: result = "Vicky";
                    break;
                case 5: result = "Nancy";
                    break;
                case 6: result = "Hermes I";
                    break;
                case 7: result = "Hermes IIA";
                    break;
                case 8: result = "Hermes IIB";
                    break;
                case 9: result = "Hermes IIIA";
                    break;
                case 10: result = "Hermes IIIB";
                    break;
                case 11: result = "Jig 1";
                    break;
                case 12: result = "Jig 3";
                    break;
                case 13: result = "Burnie 1";
                    break;
                case 14: result = "Burnie 2";
                    break;
                case 15: result = "Burnie 3";
                    break;
                case 16: result = "Burnie 4";
                    break;
                case 17: result = "Burnie 5";
                    break;
                case 18: result = "Burnie 6";
                    break;
                case 19: result = "Burnie 7";
                    break;
                case 20: result = "Burnie 8";
                    break;
                case 21: result = "Burnie 9";
                    break;
                case 22: result = "Burnie 10";
                    break;
                default: result = "UNKNOWN";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns 2 only for Tiger. LL, any other text and null all return 1, so an unknown type
        /// is treated like LL.
        /// </summary>
        public static int ConvertStringToLampOutputType(string _input)
        {
            if (string.Equals("LL", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }
            if (string.Equals("Tiger", _input, StringComparison.InvariantCultureIgnoreCase))
            {
                return 2;
            }
            else
            {
                // The first check already returns 1 for LL, and this branch returns the same 1 for
                // every other non-Tiger input.
                return 1;
            }
        }

        /// <summary>
        /// Works out a lamp type from batch size: 40 gives Tiger and every other size gives LL.
        /// </summary>
        public static string ConvertBatchSizeToLampTypeString(int _batchSize)
        {
            switch (_batchSize)
            {
                case 40: return "Tiger";
                // Case 50 leaves the switch and reaches the same LL return as a size with no case,
                // such as 30 or 0.
                case 50: break;
            }
            return "LL";
        }
    }
}
