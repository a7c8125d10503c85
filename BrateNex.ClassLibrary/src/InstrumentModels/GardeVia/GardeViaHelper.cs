/*
 * Converts GardeVia sensor ranges between display text, enum values and item codes, and checks the
 * shape of serial number text for boards, products and parts. The text lists and the enum share
 * one order, so a list index, a GardeViaTypes value and its text line up, and the string
 * converters carry a selection to and from that enum. ValidateVariantWithItemCode and
 * ValidateVariantWithSpanCylinders both parse the variant text first, then test it against an item
 * code or against the span gases available. The serial checks look only at lengths and the dash
 * count, never at which characters appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BrateNex.ClassLibrary.InstrumentModels.GardeVia
{
    public static class GardeViaHelper
    {
        /// <summary>
        /// Values 0 to 4 follow the order of GetGardeViaVariants, so index 2 gives "40 ppm" and
        /// PPM_40 = 2. ALL = 255 sits outside that range.
        /// </summary>
        public enum GardeViaTypes
        {
            PPM_3 = 0,
            PPM_10 = 1,
            PPM_40 = 2,
            PPM_4000 = 3,
            PPM_10000 = 4,
            ALL = 255
        }

        /// <summary>
        /// Each call builds a new list, so a caller may change it without affecting other callers.
        /// A new range must go in at the same position here, in GetGardeViaVariantsCollection, in
        /// GetGardeViaEnumVariants and in both converters.
        /// </summary>
        public static List<string> GetGardeViaVariants()
        {
            return new List<string> { "3 ppm", "10 ppm", "40 ppm", "4000 ppm", "10000 ppm" };
        }

        /// <summary>
        /// Same list as GetGardeViaVariants with "All" added as the last entry.
        /// </summary>
        public static List<string> GetGardeViaVariantsCollection()
        {
            return new List<string> { "3 ppm", "10 ppm", "40 ppm", "4000 ppm", "10000 ppm", "All" };
        }

        /// <summary>
        /// ALL is left out, matching GetGardeViaVariants.
        /// </summary>
        public static List<GardeViaTypes> GetGardeViaEnumVariants()
        {
            // Element i here converts to element i of GetGardeViaVariants through
            // ConvertGardeViaTypeEnumToString.
            return new List<GardeViaTypes>
            {
                GardeViaTypes.PPM_3,
                GardeViaTypes.PPM_10,
                GardeViaTypes.PPM_40,
                GardeViaTypes.PPM_4000,
                GardeViaTypes.PPM_10000
            };
        }

        public static string ConvertGardeViaTypeEnumToString(GardeViaTypes type)
        {
            // A cast value outside the declared members, such as (GardeViaTypes)7, reaches the
            // default and reads as "3 ppm", the same text as PPM_3.
            switch (type)
            {
                case GardeViaTypes.PPM_3:
                    return "3 ppm";
                case GardeViaTypes.PPM_10:
                    return "10 ppm";
                case GardeViaTypes.PPM_40:
                    return "40 ppm";
                case GardeViaTypes.PPM_4000:
                    return "4000 ppm";
                case GardeViaTypes.PPM_10000:
                    return "10000 ppm";
                case GardeViaTypes.ALL:
                    return "All";
                default:
                    return "3 ppm";
            }
        }

        /// <summary>
        /// The text keeps the enum name with a dot in place of the underscore, so LA4SXL3_6 gives
        /// "LA4SXL3.6". Any undeclared value falls back to "LA4SXL3.0".
        /// </summary>
        public static string ConvertLampVariantEnumToString(LampVariant type)
        {
            switch (type)
            {
                case LampVariant.LA4SXL3_0:
                    return "LA4SXL3.0";
                case LampVariant.LA4SXL3_2:
                    return "LA4SXL3.2";
                case LampVariant.LA4SXL3_6:
                    return "LA4SXL3.6";
                case LampVariant.LA4AXL3_0:
                    return "LA4AXL3.0";
                case LampVariant.LA4SFL3_2:
                    return "LA4SFL3.2";
                case LampVariant.LA4STL3_2:
                    return "LA4STL3.2";
                case LampVariant.LA4DXL3_2:
                    return "LA4DXL3.2";
                default:
                    return "LA4SXL3.0";
            }
        }

        /// <summary>
        /// Null and any unmatched text, such as "3ppm" or "3 PPM", map to PPM_3.
        /// </summary>
        public static GardeViaTypes ConvertGardeViaTypeStringToEnum(string str)
        {
            // Both switches use identical strings, so passing the output of
            // ConvertGardeViaTypeEnumToString back in returns the same value for every declared
            // member.
            switch (str)
            {
                case "3 ppm":
                    return GardeViaTypes.PPM_3;
                case "10 ppm":
                    return GardeViaTypes.PPM_10;
                case "40 ppm":
                    return GardeViaTypes.PPM_40;
                case "4000 ppm":
                    return GardeViaTypes.PPM_4000;
                case "10000 ppm":
                    return GardeViaTypes.PPM_10000;
                case "All":
                    return GardeViaTypes.ALL;
                default:
                    return GardeViaTypes.PPM_3;
            }
        }

        /// <summary>
        /// FAIL is 0, so default(TestResult) and an unset field read as FAIL.
        /// </summary>
        public enum TestResult
        {
            FAIL,
            PASS,
            NOTEST,
            SKIP
        }

        public enum GardeViaPCBType
        {
            BOTTOM,
            MIDDLE,
            TOP
        }

        /// <summary>
        /// These are short labels. A value outside the three members gives an empty string.
        /// </summary>
        public static string ConvertGardeViaPCBTypeToString(GardeViaPCBType type)
        {
            switch (type)
            {
                case GardeViaPCBType.BOTTOM:
                    return "Bot";
                case GardeViaPCBType.MIDDLE:
                    return "Mid";
                case GardeViaPCBType.TOP:
                    return "Top";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// INITIAL is the only member and is 0, so it is also the default.
        /// </summary>
        public enum GardeViaElectrodeStackType
        {
            INITIAL
        }

        /// <summary>
        /// The ISPID codes take 0 to 4. The lamp codes count up from 127, so LA4SXL3_2 is 128 and
        /// LA4DXL3_2 is 133. A_911215 is 224.
        /// </summary>
        public enum GardeViaItemCode
        {
            ISPID1N36KAU,
            ISPID1N36KAX,
            ISPID1N106KAX,
            ISPID1N406KAU,
            ISPID1N4K6KAU,
            LA4SXL3_0 = 127,
            LA4SXL3_2,
            LA4SXL3_6,
            LA4AXL3_0,
            LA4SFL3_2,
            LA4STL3_2,
            LA4DXL3_2,
            A_911215 = 224
        }

        public static GardeViaItemCode ConvertVariantToItemCode(GardeViaTypes type)
        {
            switch (type)
            {
                case GardeViaTypes.PPM_3:
                    break;
                case GardeViaTypes.PPM_10:
                    break;
                case GardeViaTypes.PPM_40:
                    break;
                case GardeViaTypes.PPM_4000:
                    break;
                case GardeViaTypes.PPM_10000:
                    break;
            }

            return GardeViaItemCode.ISPID1N36KAU;
        }

        /// <summary>
        /// These members are numbered 0 to 6, unlike the same-named GardeViaItemCode members at 127
        /// to 133, so a cast between the two enums does not keep the name.
        /// </summary>
        public enum LampVariant
        {
            LA4SXL3_0,
            LA4SXL3_2,
            LA4SXL3_6,
            LA4AXL3_0,
            LA4SFL3_2,
            LA4STL3_2,
            LA4DXL3_2
        }

        /// <summary>
        /// The ISPID item codes map to "01" through "05" in declaration order. Lamp codes, A_911215
        /// and any other value give an empty string.
        /// </summary>
        public static string GetSerialNoPrefix(GardeViaItemCode itemCode)
        {
            switch (itemCode)
            {
                case GardeViaItemCode.ISPID1N36KAU:
                    return "01";
                case GardeViaItemCode.ISPID1N36KAX:
                    return "02";
                case GardeViaItemCode.ISPID1N106KAX:
                    return "03";
                case GardeViaItemCode.ISPID1N406KAU:
                    return "04";
                case GardeViaItemCode.ISPID1N4K6KAU:
                    return "05";
                case GardeViaItemCode.A_911215:
                case GardeViaItemCode.LA4SXL3_0:
                case GardeViaItemCode.LA4SXL3_2:
                case GardeViaItemCode.LA4SXL3_6:
                case GardeViaItemCode.LA4AXL3_0:
                case GardeViaItemCode.LA4SFL3_2:
                case GardeViaItemCode.LA4STL3_2:
                case GardeViaItemCode.LA4DXL3_2:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Example: "AB123-CD4567" splits into parts of length 5 and 6 and passes. "12345-67890-1"
        /// has three parts and "12345-" has an empty second part, so both fail.
        /// </summary>
        public static bool ValidateGardeViaPCBSerialNo(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            //Two parts of 5 or 6 characters separated by a dash
            var splitSerial = str.Split("-");
            if (splitSerial.Count() != 2)
                return false;

            if (splitSerial[0].Length == 5 || splitSerial[0].Length == 6)
            {
                if (splitSerial[1].Length == 5 || splitSerial[1].Length == 6)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Count() over a string counts its characters, so the text needs at least 10 characters.
        /// There is no upper limit and no check on content.
        /// </summary>
        public static bool ValidateGardeViaProductSerialNo(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            if (str.Count() <= 9)
                return false;

            return true;
        }

        /// <summary>
        /// Any text of exactly 5 or 6 characters passes, including spaces or symbols.
        /// </summary>
        public static bool ValidateIONTransformerSerialNo(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            if (str.Length != 5 && str.Length != 6)
                return false;

            return true;
        }


        /// <summary>
        /// This follows the same 5 or 6 character rule as ValidateIONTransformerSerialNo.
        /// </summary>
        public static bool ValidateElectrodeStackSerialNo(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            if (str.Length != 5 && str.Length != 6)
                return false;

            return true;
        }

        /// <summary>
        /// This follows the same 5 or 6 character rule as ValidateIONTransformerSerialNo.
        /// </summary>
        public static bool ValidateIONLampSerialNo(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            if (str.Length != 5 && str.Length != 6)
                return false;

            return true;
        }

        /// <summary>
        /// Unrecognised variant text parses as PPM_3, so it still matches ISPID1N36KAU and
        /// ISPID1N36KAX. No item code accepts PPM_10000 or ALL, and the lamp codes and A_911215
        /// always give false. Example: "40 ppm" with ISPID1N406KAU is true, and with ISPID1N106KAX
        /// it is false.
        /// </summary>
        public static bool ValidateVariantWithItemCode(string variant, GardeViaItemCode itemCode)
        {
            GardeViaTypes varEnum = ConvertGardeViaTypeStringToEnum(variant);
            switch (itemCode)
            {
                case GardeViaItemCode.ISPID1N36KAU:
                case GardeViaItemCode.ISPID1N36KAX:
                    return varEnum == GardeViaTypes.PPM_3;
                case GardeViaItemCode.ISPID1N106KAX:
                    return varEnum == GardeViaTypes.PPM_10;
                case GardeViaItemCode.ISPID1N406KAU:
                    return varEnum == GardeViaTypes.PPM_40;
                case GardeViaItemCode.ISPID1N4K6KAU:
                    return varEnum == GardeViaTypes.PPM_4000;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the first entry in gases whose Variant equals the parsed variant is checked. A
        /// missing entry, ALL, or a required span that is zero or negative gives false. The three
        /// lower ranges need Span1, 4000 ppm needs Span1 and Span2, and 10000 ppm needs all three.
        /// FirstOrDefault throws ArgumentNullException if gases is null.
        /// </summary>
        public static bool ValidateVariantWithSpanCylinders(string variant, List<ProductionModels.GardeVia.ResponseGasSpans> gases)
        {
            GardeViaTypes sensorVariant = ConvertGardeViaTypeStringToEnum(variant);

            //get cylinders
            var cylinderGases = gases.FirstOrDefault(x => x.Variant == sensorVariant);

            if (cylinderGases != null)
            {
                switch (sensorVariant)
                {
                    case GardeViaTypes.PPM_3:
                        if (cylinderGases.Span1 > 0)
                            return true;
                        break;
                    case GardeViaTypes.PPM_10:
                        if (cylinderGases.Span1 > 0)
                            return true;
                        break;
                    case GardeViaTypes.PPM_40:
                        if (cylinderGases.Span1 > 0)
                            return true;
                        break;
                    case GardeViaTypes.PPM_4000:
                        if (cylinderGases.Span1 > 0 && cylinderGases.Span2 > 0)
                            return true;
                        break;
                    case GardeViaTypes.PPM_10000:
                        if (cylinderGases.Span1 > 0 && cylinderGases.Span2 > 0 && cylinderGases.Span3 > 0)
                            return true;
                        break;
                }
            }

            return false;
        }
    }
}
