/*
 * Carries a title string and a content string for a dialog.
 */
namespace BrateNex.ClassLibrary.Common.Dialogs
{
    public class DialogTitleContent
    {
        public string Title { get; set; }
        public string Content { get; set; }
	}
}
