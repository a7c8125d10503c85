/*
 * A Blazor dialog, with its markup built by hand in BuildRenderTree, lets the user pick a date
 * range, a start and end time of day and a file name, then export the matching telemetry records
 * to Excel or delete them. Each setter of DateRange, StartTime and EndTime starts GetRecords,
 * which queries the repository and stores the rows in TelemetryRecords and their count in
 * DataPointsNo. Export and DeleteLogs both work on that shared list, so they act on whatever
 * GetRecords assigned most recently. The flags set by Export and GetRecords switch error and count
 * labels on at the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BrateNex.Database;
using Microsoft.Extensions.Localization;
using BrateNex.ClassLibrary.Common.Dialogs;
using BrateNex.Library.Dialogs.Common;
using BrateNex.Database.Models.ZalbeVex;
using BrateNex.Library.Helpers.ConnectION;
using BrateNex.Library.Resources.Languages;
using static MudBlazor.Defaults;
using System.Collections.Immutable;

namespace BrateNex.Library.Dialogs.ConnectION
{
    public class IONConnectExportExcelDialog: ComponentBase
    {
        /// <summary>
        /// Raw CSS emitted at the top of the dialog. The inline-field class keeps the two time
        /// pickers on one line, and the toolbar rules shrink the picker and button label text.
        /// </summary>
        private const string DialogStyle =
            "<style>\r\n    .inline-field {\r\n    display: inline-flex;\r\n    vertical-align: baseline;\r\n    margin: 0;\r\n    padding: 0;\r\n    }\r\n\r\n" +
            "    .custom-toolbar .mud-toolbar .mud-button-label {\r\n    font-size: 0.7rem;\r\n    }\r\n\r\n" +
            "    .mud-picker-toolbar {\r\n    font-size: 0.9rem; /* Adjust the font size */\r\n    }\r\n\r\n" +
            "    .mud-picker-toolbar .mud-button-label {\r\n    font-size: inherit; /* Ensure all button text respects the parent font size */\r\n    }\r\n\r\n</style>\r\n\r\n";

        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter] public TimeSpan? TestStartTime { get; set; }

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; }

        [Inject]
        private ISQLCytaRenRepo dbContext { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        /// <summary>
        /// Holds the rows from the latest query. Export writes these rows out, and DeleteLogs
        /// removes them from the database and then empties the list.
        /// </summary>
        private List<IONConnectTelemetry> TelemetryRecords = new List<IONConnectTelemetry>();

        private DateRange _dateRange;
        /// <summary>
        /// The setter starts GetRecords without awaiting it, because the returned Task is
        /// discarded. Changing the range therefore starts a new query straight away, and the render
        /// that follows can run before the count updates.
        /// </summary>
        private DateRange DateRange
        {
            get => _dateRange;
            set
            {
                _dateRange = value;
                GetRecords();
            }
        }

        private TimeSpan? _startTime;
        /// <summary>
        /// Same pattern as DateRange: storing a new start time also starts a new query.
        /// </summary>
        private TimeSpan? StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                GetRecords();
            }
        }
        private TimeSpan? _endTime;
        private TimeSpan? EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                GetRecords();
            }
        }

        /// <summary>
        /// Count of queried rows, kept as text. Export turns it back into a number with
        /// Convert.ToInt32, which gives 0 for null, so nothing can be exported before the first
        /// query completes.
        /// </summary>
        private string DataPointsNo;
        private string FileNameString;
        private bool _ShowDateError;
        private bool _ShowFileNameError;
        private bool _ShowRecordsNo;
        private bool _ShowTimeError;

        /// <summary>
        /// Sequence numbers must stay fixed and unique for Blazor's diffing. AddLabel uses four
        /// numbers starting at the one passed in, which is why the numbers jump by four after each
        /// label (3 to 7, 15 to 19 and so on).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DialogStyle);
            builder.OpenComponent<MudBlazor.MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                AddLabel(content, 3, "ion-blue-text", GetLocalised["DateRange"]);
                content.AddMarkupContent(7, "\r\n        ");

                content.OpenElement(8, "div");
                content.OpenComponent<MudDateRangePicker>(9);
                content.AddComponentParameter(10, "PickerVariant", PickerVariant.Dialog);
                content.AddComponentParameter(11, "Style", "background-color:white;");
                content.AddComponentParameter(12, "Color", Color.Secondary);
                content.AddComponentParameter(13, "DateRange", DateRange);
                // The callback assigns through the property rather than the field, so picking a
                // range also runs a new query.
                content.AddComponentParameter(14, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => DateRange = value));
                content.CloseComponent();
                content.CloseElement();

                if (_ShowDateError)
                {
                    AddLabel(content, 15, "ion-error-text", GetLocalised["DateRangeErrorText"]);
                }

                AddLabel(content, 19, "ion-blue-text", GetLocalised["TimeRange"]);
                content.AddMarkupContent(23, "\r\n\r\n        ");

                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "inline-field");
                content.OpenComponent<MudTimePicker>(26);
                content.AddComponentParameter(27, "Style", "width: 300px; background-color:white");
                content.AddComponentParameter(28, "Color", Color.Secondary);
                content.AddComponentParameter(29, "AmPm", true);
                content.AddComponentParameter(30, "Time", StartTime);
                // Each time picker writes back through its property, so editing either time runs a
                // new query.
                content.AddComponentParameter(31, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => StartTime = value));
                content.CloseComponent();
                content.AddMarkupContent(32, "\r\n            ");
                content.AddMarkupContent(33, "<span class=\"ion-blue-text mx-4\"> - </span>\r\n            ");
                content.OpenComponent<MudTimePicker>(34);
                content.AddComponentParameter(35, "Style", "width: 300px; background-color:white");
                content.AddComponentParameter(36, "Color", Color.Secondary);
                content.AddComponentParameter(37, "AmPm", true);
                content.AddComponentParameter(38, "Time", EndTime);
                content.AddComponentParameter(39, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => EndTime = value));
                content.CloseComponent();
                content.CloseElement();

                if (_ShowTimeError)
                {
                    AddLabel(content, 40, "ion-error-text", GetLocalised["DateRangeErrorText"]);
                }

                AddLabel(content, 44, "ion-blue-text", GetLocalised["FileName"]);
                content.AddMarkupContent(48, "\r\n        ");

                content.OpenComponent<MudTextField<string>>(49);
                content.AddComponentParameter(50, "FullWidth", false);
                content.AddComponentParameter(51, "Value", FileNameString);
                content.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => FileNameString = value));
                content.CloseComponent();

                if (_ShowFileNameError)
                {
                    AddLabel(content, 53, "ion-error-text", GetLocalised["FileNameEmptyError"]);
                }

                // The count and the delete button appear only after one query has fully completed.
                // Nothing in this class sets the flag back to false.
                if (_ShowRecordsNo)
                {
                    AddLabel(content, 57, "ion-blue-text", GetLocalised["DataPointsFound"]);
                    AddLabel(content, 61, "ion-orange-text", DataPointsNo);

                    content.OpenComponent<MudButton>(65);
                    content.AddComponentParameter(66, "Color", Color.Error);
                    content.AddComponentParameter(67, "Variant", Variant.Filled);
                    content.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteLogs));
                    content.AddAttribute(69, "ChildContent", (RenderFragment)(label => label.AddContent(70, GetLocalised["Delete"])));
                    content.CloseComponent();
                }
            }));
            builder.AddAttribute(71, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(72);
                actions.AddComponentParameter(73, "Color", Color.Error);
                actions.AddComponentParameter(74, "Variant", Variant.Filled);
                actions.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(76, "ChildContent", (RenderFragment)(label => label.AddContent(77, GetLocalised["Cancel"])));
                actions.CloseComponent();
                actions.AddMarkupContent(78, "\r\n        ");

                actions.OpenComponent<MudButton>(79);
                actions.AddComponentParameter(80, "Color", Color.Success);
                actions.AddComponentParameter(81, "Variant", Variant.Filled);
                actions.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Export));
                actions.AddAttribute(83, "ChildContent", (RenderFragment)(label =>
                {
                    label.OpenComponent<MudText>(84);
                    label.AddAttribute(85, "ChildContent", (RenderFragment)(text => text.AddContent(86, GetLocalised["Export"])));
                    label.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes a div that wraps a span with the given CSS class and text. It uses sequence
        /// through sequence + 3, so callers must leave that gap before their next number.
        /// </summary>
        private static void AddLabel(RenderTreeBuilder builder, int sequence, string cssClass, string text)
        {
            builder.OpenElement(sequence, "div");
            builder.OpenElement(sequence + 1, "span");
            builder.AddAttribute(sequence + 2, "class", cssClass);
            builder.AddContent(sequence + 3, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each assignment goes through a setter, so up to three queries start here. The first two
        /// calls find StartTime still null and set the date error. The last call has all four
        /// values, runs the query and clears the flag when it completes. Example: opened at 14:30
        /// without TestStartTime, the query covers today from 00:00 to 14:30.
        /// </summary>
        protected override void OnInitialized() 
        {
            DateRange = new DateRange(DateTime.Today, DateTime.Today);

            EndTime = DateTime.Now.TimeOfDay;

            if (TestStartTime != null)
            {
                StartTime = TestStartTime;
            }
            else 
            {
                StartTime = TimeSpan.Zero; 
            }

            StateHasChanged();
        }

        /// <summary>
        /// Closes the dialog with a cancelled result; no records are changed.
        /// </summary>
        private async void Cancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// The export runs only when a file name is set and the count is above zero. With
        /// DataPointsNo at "0", the export is skipped and no error label is set for the zero count.
        /// The error flags below are only ever set here, never cleared, and are checked whether or
        /// not the export ran.
        /// </summary>
        private async Task Export()
        {
            if (!string.IsNullOrEmpty(FileNameString) && Convert.ToInt32(DataPointsNo) > 0) 
            {
                try
                {
                    if (await ConnectIONExcelExportHelper.ExportDataToExcel(TelemetryRecords, FileNameString))
                    {
                        // On success the dialog closes with an Ok result. If the export returns false
                        // or throws, the dialog stays open.
                        MudDialog.Close(DialogResult.Ok(true));
                    }
                }
                catch (Exception ex) 
                {
                
                }
                
            }

            if (string.IsNullOrEmpty(FileNameString)) 
            {
                _ShowFileNameError = true;
            }

            // Shows the date error when either end of the range is unset, even if the export above
            // succeeded.
            if (DateRange.Start == null || DateRange.End == null) 
            {
                _ShowDateError = true;
            }
        }

        /// <summary>
        /// Builds one continuous window from the start day plus the start time to the end day plus
        /// the end time. It does not build a daily window. Example: a range of day A to day B with
        /// times 08:00 and 17:30 queries from day A at 08:00 through day B at 17:30.
        /// </summary>
        private async Task GetRecords() 
        {
            if (DateRange.Start != null) 
            {
                if (DateRange.End != null)
                {
                    if (StartTime != null) 
                    {
                        if (EndTime != null) 
                        {
                            // The query result replaces the shared list, so any earlier selection
                            // is dropped.
                            TelemetryRecords = await dbContext.IONConnectTelemetry.GetByDateTime(
                                DateRange.Start.Value.Add(StartTime.Value), 
                                DateRange.End.Value.Add(EndTime.Value)
                            );

                            _ShowRecordsNo = true;
                            DataPointsNo = TelemetryRecords.Count().ToString();
                            _ShowDateError = false;
                            // The setters do not await this method, so the re-render is scheduled
                            // through InvokeAsync on the component's dispatcher.
                            await InvokeAsync(StateHasChanged);
                            return;
                        }
                    }
                }
            }

            // Reached when any of the four values is null. No re-render is requested here, so the
            // error label appears at the next render.
            _ShowDateError = true;
        }

        /// <summary>
        /// Asks for confirmation before deleting the current query result, and does nothing when
        /// the list is empty.
        /// </summary>
        private async Task DeleteLogs() 
        {
            if (TelemetryRecords.Any()) 
            {
                var parameters = new DialogParameters<AreYouSureDialog>
                {
                    {x => x.DialogTitleContent, new DialogTitleContent
                        { Content = GetLocalised["AYSDeleteRecords"],
                            Title = GetLocalised["AYSDeleteRecordsTitle"]
                        }
                    }
                };

                // ShowAsync returns a reference to the open dialog. Its Result task completes only
                // when the user closes the confirmation, which is why there are two awaits.
                var result = await (await DialogService.ShowAsync<AreYouSureDialog>("AYS", parameters)).Result;
                if (!result.Canceled)
                {
                    // The list and count are reset only when the repository reports success.
                    // Setting the count to "0" also blocks Export until a new query returns rows.
                    if (await dbContext.IONConnectTelemetry.DeleteRecords(TelemetryRecords)) 
                    {
                        TelemetryRecords.Clear();
                        DataPointsNo = "0";
                        await InvokeAsync(StateHasChanged);

                    }
                }
            }
        }
    }
}
