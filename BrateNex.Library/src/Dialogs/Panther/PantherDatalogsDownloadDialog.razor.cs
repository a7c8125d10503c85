/*
 * Shows the datalogs held on the connected Panther instrument in a multi-select table inside a
 * dialog, and lets the user download or delete the selected rows through the connection manager's
 * datalog downloader. On initialisation the component copies each instrument datalog into a local
 * grid-model list and subscribes to three downloader events. Download and delete disable the
 * action buttons and pass the selected rows to the downloader. The progress, deleted and
 * downloaded events then update row progress, remove rows from the local list and the instrument's
 * list, and re-enable the buttons. Rows are matched across both lists and event arguments by
 * StartTime alone, and disposal removes the event subscriptions.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.ClassLibrary.InstrumentModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Microsoft.AspNetCore.Components.Web;
using BrateNex.ClassLibrary.Common.Utility;
using BrateNex.Connectivity.Services;
using Microsoft.Extensions.Localization;
namespace BrateNex.Library.Dialogs.Panther
{
    /// <summary>
    /// Renders entirely through hand-written RenderTreeBuilder calls, so each sequence number must
    /// stay constant per call site for Blazor's diffing to pair frames correctly between renders.
    /// </summary>
    public class PantherDatalogsDownloadDialog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Cascaded dialog instance, used to close the dialog as cancelled.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
        [Inject] private IStringLocalizer<BrateNex.Library.Resources.Languages.Strings> GetLocalised {get; set;}
        [Inject] private IConnectionManager connectionManager { get; set; }

        /// <summary>
        /// Bound two-way to the switch; it is passed to DownloadPantherDatalogs and also decides,
        /// when the downloaded event arrives, whether downloaded rows leave the table.
        /// </summary>
        private bool DeleteAfterDownload = true;

        /// <summary>
        /// The same list instance is handed to the table as Items, so adding or removing entries
        /// and re-rendering is enough to change the rows.
        /// </summary>
        private List<PantherAvailableDatalogGridModel> PantherAvailableDatalogs { get; set; } = new List<PantherAvailableDatalogGridModel>();

        /// <summary>
        /// Emitted as raw markup ahead of the dialog on every render; its header rules match the
        /// "mud-table-header" class given to the table as HeaderClass.
        /// </summary>
        private const string TableStyle = "<style>\r\n    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {\r\n    background-color: #18233E;\r\n    }\r\n\r\n    .mud-table-header .mud-table-cell {\r\n    color: white !important;\r\n    font-size: 0.8rem;\r\n    text-align: center;\r\n    }\r\n\r\n    /* Apply background color to first column cells */\r\n    /*     .mud-table-sticky-header td:first-child, */\r\n    .mud-table-sticky-header th:first-child {\r\n    background-color: white !important; \r\n    }\r\n\r\n</style>\r\n\r\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, TableStyle);
            builder.OpenComponent<MudBlazor.MudDialog>(1);
            // Both slots are method groups, so MudDialog calls them during its own render and they
            // read the current field values each time.
            builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<PantherAvailableDatalogGridModel>>(0);
            builder.AddComponentParameter(1, "Class", "my-1 pt-1");
            builder.AddComponentParameter(2, "Items", (IEnumerable<PantherAvailableDatalogGridModel>)PantherAvailableDatalogs);
            builder.AddComponentParameter(3, "MultiSelection", true);
            builder.AddComponentParameter(4, "HeaderClass", "mud-table-header");
            builder.AddComponentParameter(5, "FixedHeader", true);
            builder.AddComponentParameter(6, "Bordered", true);
            builder.AddComponentParameter(7, "Dense", true);
            // Header keys are localisation keys, and their order must match the six row cells
            // below so columns line up.
            builder.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 0, "StartTime");
                AddHeaderCell(header, 1, "EndTime");
                AddHeaderCell(header, 2, "TargetGas");
                AddHeaderCell(header, 3, "Peak");
                AddHeaderCell(header, 4, "Average");
                AddHeaderCell(header, 5, "Progress");
            }));
            // Produces one row fragment per item, with the item as context; the DataLabel strings
            // are literal, not localised.
            builder.AddAttribute(9, "RowTemplate", (RenderFragment<PantherAvailableDatalogGridModel>)(context => row =>
            {
                AddRowCell(row, 0, "Start Time", cell => cell.AddContent(0, context.StartTime));
                AddRowCell(row, 1, "End Time", cell => cell.AddContent(0, context.EndTime));
                AddRowCell(row, 2, "Target Gas", cell => cell.AddContent(0, context.TargetGas));
                // Peak and Average are formatted in scientific notation, passing 2 to
                // NumberFormatter.FormatScientific.
                AddRowCell(row, 3, "Peak", cell => cell.AddContent(0, NumberFormatter.FormatScientific(context.Peak, 2)));
                AddRowCell(row, 4, "Average", cell => cell.AddContent(0, NumberFormatter.FormatScientific(context.Average, 2)));
                AddRowCell(row, 5, "Progress", cell =>
                {
                    cell.OpenComponent<MudProgressLinear>(0);
                    cell.AddComponentParameter(1, "Color", Color.Primary);
                    cell.AddComponentParameter(2, "Size", Size.Large);
                    // Progress is cast to double for the bar, and the label prints the same number
                    // followed by "%", so a Progress of 40 reads "40%".
                    cell.AddComponentParameter(3, "Value", (double)context.Progress);
                    cell.AddAttribute(4, "ChildContent", (RenderFragment)(bar =>
                    {
                        bar.OpenComponent<MudText>(0);
                        bar.AddComponentParameter(1, "Color", Color.Secondary);
                        bar.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                        {
                            text.OpenElement(0, "b");
                            text.AddContent(1, context.Progress.ToString());
                            text.AddContent(2, "%");
                            text.CloseElement();
                        }));
                        bar.CloseComponent();
                    }));
                    cell.CloseComponent();
                });
            }));
            // Stores the rendered table in DatalogsTable; Download, DeleteSelected, OpenAYSPrompt
            // and OnPantherDatalogsDownloaded read its SelectedItems, so they depend on the table
            // having rendered.
            builder.AddComponentReferenceCapture(10, value => DatalogsTable = (MudTable<PantherAvailableDatalogGridModel>)value);
            builder.CloseComponent();

            // Nested confirmation dialog, visible while _showDeletePrompt is true; VisibleChanged
            // writes back so a close from inside MudDialog keeps the field in step.
            builder.OpenComponent<MudBlazor.MudDialog>(11);
            builder.AddComponentParameter(12, "Visible", _showDeletePrompt);
            builder.AddComponentParameter(13, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDeletePrompt = value));
            builder.AddAttribute(14, "DialogContent", (RenderFragment)(content =>
                content.AddMarkupContent(0, "<span class=\"ion-blue-text\">Are you sure you want to permanantly delete the selected datalogs?</span>")));
            builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                actions.AddComponentParameter(1, "Color", Color.Error);
                actions.AddComponentParameter(2, "Variant", Variant.Filled);
                // Cancel only hides the prompt; Yes runs DeleteSelected below.
                actions.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAYS));
                actions.AddAttribute(4, "ChildContent", LocalisedText("Cancel"));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(5);
                actions.AddComponentParameter(6, "Color", Color.Success);
                actions.AddComponentParameter(7, "Variant", Variant.Filled);
                actions.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelected));
                actions.AddAttribute(9, "ChildContent", LocalisedText("Yes"));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// All three controls share DisableBtns, set while a download or delete is running and
        /// cleared by the deleted or downloaded event handler.
        /// </summary>
        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Disabled", DisableBtns);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "Variant", Variant.Filled);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAYSPrompt));
            builder.AddComponentParameter(5, "style", "margin-right:auto; margin-left:0");
            builder.AddAttribute(6, "ChildContent", LocalisedText("Delete"));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(7);
            builder.AddComponentParameter(8, "Disabled", DisableBtns);
            builder.AddComponentParameter(9, "Style", "align-content:center; justify-content:center");
            // The thumb icon path and its colour both follow the current DeleteAfterDownload
            // value.
            builder.AddComponentParameter(10, "ThumbIcon", DeleteAfterDownload
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.2L4.8 12l-1.4 1.4L9 19 21 7l-1.4-1.4L9 16.2z\"/>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
            builder.AddComponentParameter(11, "ThumbIconColor", DeleteAfterDownload ? Color.Success : Color.Error);
            builder.AddComponentParameter(12, "Value", DeleteAfterDownload);
            // After the callback updates the field the component re-renders, which refreshes the
            // thumb icon and colour.
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DeleteAfterDownload = value));
            builder.AddAttribute(14, "ChildContent", LocalisedText("DeleteFromUnit"));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(15);
            builder.AddComponentParameter(16, "Disabled", DisableBtns);
            builder.AddComponentParameter(17, "Color", Color.Success);
            builder.AddComponentParameter(18, "Variant", Variant.Filled);
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Download));
            builder.AddAttribute(20, "ChildContent", LocalisedText("Download"));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a localiser lookup in a fragment; the string conversion of LocalizedString gives
        /// the key itself when no resource entry exists.
        /// </summary>
        private RenderFragment LocalisedText(string key) => builder => builder.AddContent(0, (string)GetLocalised[key]);

        private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
        {
            // The region gives each header cell its own sequence space, so the inner 0–3 numbers
            // of sibling cells do not collide.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "Style", "text-align:center");
            builder.AddAttribute(2, "ChildContent", LocalisedText(key));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddRowCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
        {
            // Same region scheme as AddHeaderCell, keeping each row cell's inner sequence numbers
            // independent.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
            builder.AddComponentParameter(2, "Style", "text-align:center");
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // An empty instrument list cancels the dialog at once, and the loop below then adds
            // nothing.
            if (!connectionManager.ConnectedPanther.AvailableDatalogs.Any())
            {
                MudDialog.Cancel();
            }
            foreach (var datalog in connectionManager.ConnectedPanther.AvailableDatalogs)
            {
                // DetectionGas maps to TargetGas and PeakReading to Peak; Progress is left at its
                // default until progress events arrive.
                PantherAvailableDatalogs.Add(new BrateNex.ClassLibrary.InstrumentModels.Panther.PantherAvailableDatalogGridModel()
                {
                    StartTime = datalog.StartTime,
                    EndTime = datalog.EndTime,
                    TargetGas = datalog.DetectionGas,
                    Peak = datalog.PeakReading,
                    Average = datalog.Average
                });
            }
            // Handlers are attached after the list is filled, so incoming events can find the rows
            // they name.
            connectionManager.PantherDatalogDownloader.PantherDatalogProgressUpdateEvent += UpdateDownloadProgress;
            connectionManager.PantherDatalogDownloader.PantherDatalogDeletedEvent += OnPantherDatalogDeleted;
            connectionManager.PantherDatalogDownloader.PantherDatalogsDownloadedEvent += OnPantherDatalogsDownloaded;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Drives the confirmation dialog's Visible parameter.
        /// </summary>
        private bool _showDeletePrompt = false;

        /// <summary>
        /// Hides the confirmation dialog and re-renders; nothing is deleted.
        /// </summary>
        private async void CancelAYS()
        {
            _showDeletePrompt = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Detaches the same three handlers as Dispose before closing the dialog as cancelled.
        /// </summary>
        private async void Cancel()
        {
            connectionManager.PantherDatalogDownloader.PantherDatalogProgressUpdateEvent -= UpdateDownloadProgress;
            connectionManager.PantherDatalogDownloader.PantherDatalogDeletedEvent -= OnPantherDatalogDeleted;
            connectionManager.PantherDatalogDownloader.PantherDatalogsDownloadedEvent -= OnPantherDatalogsDownloaded;
            MudDialog.Cancel();
        }

        /// <summary>
        /// With nothing selected the click does nothing; otherwise buttons are disabled and
        /// rendered before the transfer is awaited, so the disabled state shows while it runs.
        /// </summary>
        private async Task Download()
        {
            if (DatalogsTable.SelectedItems.Any())
            {
                DisableBtns = true;
                await InvokeAsync(StateHasChanged);
                // The selection is copied into a new list before it is passed on; buttons are
                // re-enabled in OnPantherDatalogsDownloaded, not here.
                await connectionManager.PantherDatalogDownloader.DownloadPantherDatalogs(DatalogsTable.SelectedItems.ToList(), DeleteAfterDownload);
            }
        }

        /// <summary>
        /// Closes the prompt and locks the buttons; rows disappear one by one as
        /// OnPantherDatalogDeleted receives events, and the first matching event re-enables the
        /// buttons.
        /// </summary>
        private async void DeleteSelected()
        {
            _showDeletePrompt = false;
            DisableBtns = true;
            await InvokeAsync(StateHasChanged);
            await connectionManager.PantherDatalogDownloader.DeletePantherDatalogs(DatalogsTable.SelectedItems.ToList());
        }

        /// <summary>
        /// True from the start of a download or delete until the matching downloader event handler
        /// clears it.
        /// </summary>
        private bool DisableBtns = false;
        private void OpenAYSPrompt()
        {
            // With an empty selection the prompt stays closed.
            if (!DatalogsTable.SelectedItems.Any())
            {
                return;
            }
            _showDeletePrompt = true;
        }


        private async void Delete(string startTime)
        {
            // A null or empty start time returns at once.
            if (string.IsNullOrEmpty(startTime))
            {
                return;
            }

            // The first row with that StartTime is the one deleted.
            var selected = PantherAvailableDatalogs.FirstOrDefault(x => x.StartTime == startTime);
            if (selected != null)
            {
                DisableBtns = true;
                await InvokeAsync(StateHasChanged);
                await connectionManager.PantherDatalogDownloader.DeleteDatalog(selected);
            }
        }

        /// <summary>
        /// Copies Progress onto the local row whose StartTime matches; events for rows not in the
        /// list are ignored. For example, an event whose StartTime matches a row and whose Progress
        /// is 75 sets that bar to 75 and its label to "75%".
        /// </summary>
        private async void UpdateDownloadProgress(object sender, PantherAvailableDatalogGridModel args)
        {
            var selected = PantherAvailableDatalogs.FirstOrDefault(x => x.StartTime == args.StartTime);
            if (selected != null)
            {
                selected.Progress = args.Progress;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Set by the reference capture in BuildDialogContent.
        /// </summary>
        private MudTable<PantherAvailableDatalogGridModel> DatalogsTable;
        /// <summary>
        /// Removes the datalog from the instrument's list and from the table, but only when the
        /// local list holds a row with that StartTime.
        /// </summary>
        private async void OnPantherDatalogDeleted(object sender, PantherAvailableDatalogGridModel args)
        {
            var datalog = PantherAvailableDatalogs.FirstOrDefault(x => x.StartTime == args.StartTime);
            if (datalog != null)
            {
                var masterDatalog = connectionManager.ConnectedPanther.AvailableDatalogs.FirstOrDefault(x => x.StartTime == args.StartTime);
                if (masterDatalog != null)
                {
                    connectionManager.ConnectedPanther.AvailableDatalogs.Remove(masterDatalog);
                }

                // The local removal, button re-enable and render run together through InvokeAsync,
                // on the renderer's context.
                await InvokeAsync(() =>
                {
                    DisableBtns = false;
                    PantherAvailableDatalogs.Remove(datalog);
                    StateHasChanged();
                });
            }
        }

        /// <summary>
        /// Runs once for the whole batch and works on the table's current selection rather than on
        /// event data.
        /// </summary>
        private async void OnPantherDatalogsDownloaded(object sender, EventArgs args)
        {
            foreach (var datalog in DatalogsTable.SelectedItems.ToList())
            {
                // Entries with that StartTime always leave the instrument's list, whatever the
                // switch says.
                connectionManager.ConnectedPanther.AvailableDatalogs.RemoveAll(x => x.StartTime == datalog.StartTime);
                // The switch is read when the event arrives; when off, downloaded rows stay in the
                // table even though they are gone from the instrument's list.
                if (DeleteAfterDownload)
                {
                    await InvokeAsync(() => PantherAvailableDatalogs.Remove(datalog));
                }
            }

            DisableBtns = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Explicit interface implementation, called when the component is disposed; it detaches
        /// the three downloader handlers attached in OnInitializedAsync.
        /// </summary>
        void IDisposable.Dispose()
        {
            connectionManager.PantherDatalogDownloader.PantherDatalogProgressUpdateEvent -= UpdateDownloadProgress;
            connectionManager.PantherDatalogDownloader.PantherDatalogDeletedEvent -= OnPantherDatalogDeleted;
            connectionManager.PantherDatalogDownloader.PantherDatalogsDownloadedEvent -= OnPantherDatalogsDownloaded;
        }
    }
}
