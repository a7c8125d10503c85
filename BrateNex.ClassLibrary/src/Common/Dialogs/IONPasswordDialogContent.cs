/*
 * Groups three password strings as plain settable properties, one each for admin, test and service
 * modes.
 */
namespace BrateNex.ClassLibrary.Common.Dialogs
{
    public class IONPasswordDialogContent
    {
        public string AdminPassword { get; set; }
        public string TestPassword { get; set; }
        public string PantherServicePassword { get; set; }
    }
}
