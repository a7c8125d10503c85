/*
 * Formats a DateTime day first with 24-hour time; the "/" and ":" separators follow the current
 * culture.
 */
namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class DateTimeFormatter
    {
        public static string ConvertDateToBritishCulture(DateTime date)
        {
            return date.ToString("dd/MM/yyyy HH:mm:ss");
        }
    }
}
