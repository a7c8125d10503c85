/*
 * Renders a Blazor page that lists the gas table for the connected Panther, loaded from the
 * database by version, and lets the user pick another stored version or send the shown table to
 * the instrument. The transfer is driven by instrument replies. UpdatePanther builds the entry
 * list and sends only the table command. Each Send_Custom_Table or Send_Gas_Entry reply that
 * reaches OnPantherResponse makes SendNextGastableEntry send one more entry, until it sends
 * Gastable_Done. CanNavigate is shared with the NavigationLock handler and blocks internal
 * navigation while a transfer runs. The response handler is attached in OnInitialized and detached
 * in Dispose.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Library.Dialogs.Panther;
using BrateNex.Library.Helpers;
using BrateNex.Library.Helpers.Panther;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Data;
using System.Globalization;
using BrateNex.Connectivity.Helpers;
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using InstrumentCommand = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums.InstrumentCommand;
using ResponseFormat = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums.ResponseFormat;

namespace BrateNex.Library.Pages.Panther
{
    [Route("/panthergastable")]
    public class PantherGastable:ComponentBase,IDisposable
    {
        #region Instances

        /// <summary>
        /// Items source of the grid. PopulateDetectionGases appends to it, so LoadGastable clears
        /// it before loading another version.
        /// </summary>
        List<PantherGastableGridModel> GastableGridModels = [];
        /// <summary>
        /// Assigned through the component reference capture in BuildRenderTree.
        /// </summary>
        MudTable<PantherGastableGridModel> GastableTable;
       
        GastableHelper GastableHelper;

        [Inject] ISnackbar Snackbar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
        [Inject] PageNavigationService pageNavService { get; set; }
        [Inject] private ISQLCytaRenRepo dbContext { get; set; }
        [Inject] IConnectionManager connectionManager { get; set; }
        [Inject] IDialogService DialogService { get; set; } = default!;

        #endregion

        #region Properties
        /// <summary>
        /// Table read from the database for one version; PopulateDetectionGases reads its columns
        /// by position, not by name.
        /// </summary>
        DataTable ActiveGastable;
        /// <summary>
        /// Version text shown in the status bar, sent as the data of Send_Custom_Table, and copied
        /// into the Panther metadata once Gastable_Done has been sent.
        /// </summary>
        string SelectedGastableVersion;

        /// <summary>
        /// Percentage of entries sent, from 0 to 100, drawn by the progress bar.
        /// </summary>
        int GastableProgress;
        bool ShowGastableProgress;

        /// <summary>
        /// False from the start of UpdatePanther until SendNextGastableEntry sends Gastable_Done;
        /// OnBeforeInternalNavigation cancels navigation while it is false.
        /// </summary>
        bool CanNavigate;
        List<PantherGastableEntry> GastableEntries = [];
        /// <summary>
        /// Index of the next entry to send, which is also the count already sent; it is reset to 0
        /// by UpdatePanther.
        /// </summary>
        int GastableEntryCounter = 0;

        /// <summary>
        /// Header titles in the same order as the cells written by the RowTemplate.
        /// </summary>
        static readonly string[] GastableHeaders =
        [
            "Gas Name",
            "Chemical Formula",
            "Molecular Weight",
            "Response Factor",
            "ppm",
            "cc/sec",
            "mg/m³",
            "g/yr",
            "Gas Group"
        ];
        #endregion

        #region Layout

        /// <summary>
        /// Builds the markup by hand in three parts: toolbar, status and progress, and grid, plus a
        /// navigation lock. Sequence numbers are fixed literals so that the renderer can diff each
        /// position across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, @"<style>
    .mud-table-root .mud-table-body .mud-table-cell {
        color: inherit;
        font-size: 1.1rem;
        text-align: center;
    }

    .mud-table-sticky-header * .mud-table-root .mud-table-head .mud-table-cell {
        background-color: #18233E;
    }

    .mud-table-header .mud-table-cell {
        color: white !important;
        font-size: 1.1rem;
        text-align: center;
    }

    .align-mid input {
        text-align: center;
    }

</style>

");

            //Toolbar buttons
            builder.OpenComponent<MudStack>(1);
            builder.AddComponentParameter(2, "Row", true);
            builder.AddComponentParameter(3, "Class", "ma-2");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenElement(5, "div");
                toolbar.AddAttribute(6, "class", "d-inline-flex");
                toolbar.AddAttribute(7, "style", "position: sticky; width:30%");

                toolbar.OpenElement(8, "div");
                toolbar.AddAttribute(9, "class", "button-item px-3");
                toolbar.OpenElement(10, "button");
                toolbar.AddAttribute(11, "style", "cursor:pointer");
                // The button starts a transfer of the grid currently shown; it is not disabled
                // while a transfer runs.
                toolbar.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdatePanther));
                toolbar.AddMarkupContent(13, "<span class=\"mingcute--transfer-fill\" aria-hidden=\"true\"></span>Update Panther\r\n            ");
                toolbar.CloseElement();
                toolbar.CloseElement();

                toolbar.AddMarkupContent(14, "\r\n\r\n        ");

                toolbar.OpenElement(15, "div");
                toolbar.AddAttribute(16, "class", "button-item px-3");
                toolbar.OpenElement(17, "button");
                toolbar.AddAttribute(18, "style", "cursor:pointer");
                toolbar.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadGastable));
                toolbar.AddMarkupContent(20, "<span class=\"icon-park-solid--folder-upload\" aria-hidden=\"true\"></span>Load Gas table\r\n            ");
                toolbar.CloseElement();
                toolbar.CloseElement();

                toolbar.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(21, "\r\n\r\n");

            //Version and transfer progress
            builder.OpenComponent<MudStack>(22);
            builder.AddComponentParameter(23, "Row", true);
            builder.AddComponentParameter(24, "Class", "ma-2");
            builder.AddComponentParameter(25, "Style", "height: 4vh");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(status =>
            {
                status.OpenElement(27, "span");
                status.AddAttribute(28, "class", "ion-orange-text align-center");
                status.OpenElement(29, "b");
                status.AddContent(30, "Gas table version: ");
                status.AddContent(31, SelectedGastableVersion);
                status.CloseElement();
                status.CloseElement();

                // The bar is only rendered once UpdatePanther has set ShowGastableProgress.
                if (ShowGastableProgress)
                {
                    status.OpenElement(32, "div");
                    status.AddAttribute(33, "style", "width: 20vw");
                    status.OpenComponent<MudProgressLinear>(34);
                    status.AddComponentParameter(35, "Color", Color.Primary);
                    status.AddComponentParameter(36, "Value", (double)GastableProgress);
                    status.AddComponentParameter(37, "Style", "height: 100%; width: 76%;");
                    status.AddComponentParameter(38, "Rounded", false);
                    status.AddAttribute(39, "ChildContent", (RenderFragment)(progress =>
                    {
                        progress.OpenComponent<MudText>(40);
                        progress.AddComponentParameter(41, "Style", "color:white");
                        progress.AddAttribute(42, "ChildContent", (RenderFragment)(text =>
                        {
                            text.OpenElement(43, "b");
                            text.AddContent(44, GastableProgress.ToString());
                            text.AddContent(45, "%");
                            text.CloseElement();
                        }));
                        progress.CloseComponent();
                    }));
                    status.CloseComponent();
                    status.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(46, "\r\n\r\n\r\n");

            //Gas table grid
            builder.OpenComponent<MudTable<PantherGastableGridModel>>(47);
            builder.AddComponentParameter(48, "Class", "overflow-y-auto mt-1 ma-2");
            builder.AddComponentParameter(49, "Height", "86.5vh");
            builder.AddComponentParameter(50, "Items", (IEnumerable<PantherGastableGridModel>)GastableGridModels);
            builder.AddComponentParameter(51, "Hover", true);
            builder.AddComponentParameter(52, "HorizontalScrollbar", true);
            builder.AddComponentParameter(53, "FixedHeader", true);
            builder.AddComponentParameter(54, "Bordered", true);
            builder.AddComponentParameter(55, "HeaderClass", "mud-table-header");
            builder.AddAttribute(56, "HeaderContent", (RenderFragment)(header =>
            {
                // Writes one MudTh per title. Reusing sequence 57 inside the loop is allowed
                // because each iteration produces a sibling of the same shape.
                foreach (string title in GastableHeaders)
                {
                    header.OpenComponent<MudTh>(57);
                    header.AddAttribute(58, "ChildContent", (RenderFragment)(cell => cell.AddContent(59, title)));
                    header.CloseComponent();
                }
            }));
            // Nine cells per row. The abbreviation and the two conductivity values are held on the
            // model but not displayed.
            builder.AddAttribute(92, "RowTemplate", (RenderFragment<PantherGastableGridModel>)(gas => row =>
            {
                AddGastableCell(row, "GasName", gas.GasName);
                AddGastableCell(row, "Chemical Formula", gas.ChemicalFormula);
                AddGastableCell(row, "Molecular Weight", gas.MolecularWeight);
                AddGastableCell(row, "Response Factor", gas.ResponseFactor);
                AddGastableCell(row, "ppm", gas.PPM);
                AddGastableCell(row, "cc/sec", gas.CCSEC);
                AddGastableCell(row, "mg/m3", gas.MgM3);
                AddGastableCell(row, "g/yr", gas.GYr);
                AddGastableCell(row, "Gas Group", gas.GasGroup);
            }));
            builder.AddComponentReferenceCapture(137, table => GastableTable = (MudTable<PantherGastableGridModel>)table);
            builder.CloseComponent();
            // Routes every internal navigation through OnBeforeInternalNavigation so it can be
            // cancelled during a transfer.
            builder.OpenComponent<NavigationLock>(138);
            builder.AddComponentParameter(139, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeInternalNavigation));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes one MudTd whose DataLabel is the given label and whose content is the value. The
        /// same sequence numbers are used for every call, so every cell has an identical shape.
        /// </summary>
        static void AddGastableCell(RenderTreeBuilder row, string label, string value)
        {
            row.OpenComponent<MudTd>(93);
            row.AddComponentParameter(94, "DataLabel", label);
            row.AddAttribute(95, "ChildContent", (RenderFragment)(cell => cell.AddContent(96, value)));
            row.CloseComponent();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Runs as async void, so the framework does not wait for InitialiseGastable. The first
        /// render can show an empty grid, and PopulateDetectionGases re-renders once the rows are
        /// added.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            CanNavigate = true;
            pageNavService.PageTitle = "Panther Gas Table";
            GastableHelper = new GastableHelper(dbContext);
            // The response handler is attached before the table is loaded and shown.
            connectionManager.PantherResponseReceivedEvent += OnPantherResponse;
            await InitialiseGastable();
        }

    
        /// <summary>
        /// Makes sure the database is ready, then loads the table whose version matches the
        /// connected Panther's metadata. The version is parsed with the invariant culture, so "2.1"
        /// becomes 2.1 whatever the UI culture is.
        /// </summary>
        async Task InitialiseGastable()
        {
            await GastableHelper.CheckDatabaseInit();
            ActiveGastable = await GastableHelper.LoadGastableFromDatabaseAsync(Convert.ToDouble(connectionManager.ConnectedPanther.PantherMetaData.GastableVersion, CultureInfo.InvariantCulture));

            SelectedGastableVersion = connectionManager.ConnectedPanther.PantherMetaData.GastableVersion ?? "1";

            await PopulateDetectionGases();
        }
       
        async Task PopulateDetectionGases()
        {
            // When no table was loaded, the grid is left as it is and no re-render is requested.
            if (ActiveGastable != null)
            {
                foreach (DataRow row in ActiveGastable.Rows)
                {
                    // Columns 1 to 9 map to name through g/yr, column 11 to the gas group, and
                    // columns 12 and 13 to the conductivities. Columns 0 and 10 are not read, so
                    // reordering the table's columns changes what every field holds.
                    PantherGastableGridModel newLine = new PantherGastableGridModel()
                    {
                        GasName = row[1].ToString(),
                        Abbreviation = row[2].ToString(),
                        ChemicalFormula = row[3].ToString(),
                        MolecularWeight = row[4].ToString(),
                        ResponseFactor = row[5].ToString(),
                        PPM = row[6].ToString(),
                        CCSEC = row[7].ToString(),
                        MgM3 = row[8].ToString(),
                        GYr = row[9].ToString(),
                    
                        GasGroup = row[11].ToString(),
                    
                        Conductivity400K = row[12].ToString(),
                        ConductivityAir = row[13].ToString()
                    };

                    GastableGridModels.Add(newLine);
                }

                // The re-render is requested through InvokeAsync so that it runs on the renderer's
                // synchronization context.
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }
       
        /// <summary>
        /// Builds the entries and sends only the table command. The entries themselves go out
        /// later, one per instrument reply, through OnPantherResponse and SendNextGastableEntry.
        /// </summary>
        private async void UpdatePanther()
        {
            CanNavigate = false;

            //Prepare gas entries for transfer to Panther
            if (GastableEntries.Any()) //Clear entries if they exist
            {
                GastableEntries.Clear();
            }

            //Format data for transfer 
            foreach (PantherGastableGridModel gas in GastableGridModels)
            {
                // Commas are turned into dots before invariant parsing, e.g. "1,25" becomes "1.25"
                // and then 1.25.
                string parsedRF = gas.ResponseFactor.ToString().Replace(",", ".");
                string parsedMW = gas.MolecularWeight.Replace(",", ".");

                // A 33-character name is sent as it is, while a 34-character name is replaced by
                // the trimmed abbreviation. The length is checked before trimming.
                if (gas.GasName.Length <= 33)  //Transfers to Panther will fail if full gas name is over 33 chars, Use Abbreviations then.
                {
                    GastableEntries.Add(new PantherGastableEntry(gas.GasName.Trim(), Convert.ToDouble(parsedRF, CultureInfo.InvariantCulture), Convert.ToDouble(parsedMW, CultureInfo.InvariantCulture)));
                }
                else
                {
                    GastableEntries.Add(new PantherGastableEntry(gas.Abbreviation.Trim(), Convert.ToDouble(parsedRF, CultureInfo.InvariantCulture), Convert.ToDouble(parsedMW, CultureInfo.InvariantCulture)));
                }
            }

            //Show Panther Update Progress
            ShowGastableProgress = true;
            // The progress value and the counter are reset so that the first reply starts at entry
            // 0 with an empty bar.
            GastableProgress = 0;

            GastableEntryCounter = 0;

            // The table command carries the selected version. The instrument's Send_Custom_Table
            // reply then triggers the first entry.
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
            {
                Command = InstrumentCommand.Send_Custom_Table,
                Data = SelectedGastableVersion
            });

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
       
        /// <summary>
        /// Offers every stored version in a dialog. On confirmation, the grid is replaced by the
        /// chosen version. That version is parsed with the current culture, unlike the invariant
        /// parse in InitialiseGastable.
        /// </summary>
        private async void LoadGastable()
        {
            List<string> gastableVersions = await GastableHelper.GetAllGastableVersions();

            var parameters = new DialogParameters<LoadPantherGastableDialog> {
                { x => x.GastableVersions, gastableVersions }
            };

            var dialog = await DialogService.ShowAsync<LoadPantherGastableDialog>("Load Gas table", parameters);
            var result = await dialog.Result;

            // Cancelling, or confirming with no data, leaves the grid and the selected version
            // unchanged.
            if (!result.Canceled)
            {
                if (result.Data != null)
                {
                    //Clear the grid
                    GastableGridModels.Clear();

                    ActiveGastable = await GastableHelper.LoadGastableFromDatabaseAsync(Convert.ToDouble(result.Data.ToString()));
                    SelectedGastableVersion = result.Data.ToString(); 

                    await PopulateDetectionGases();
                }

            }
        }

        /// <summary>
        /// Sends exactly one entry per call, or finishes the transfer once all entries have gone
        /// out.
        /// </summary>
        private async Task SendNextGastableEntry()
        {
            // With 3 entries, the third call leaves the counter at 3, so the next reply sends
            // Gastable_Done. With an empty list, the first reply finishes at once.
            if (GastableEntryCounter == GastableEntries.Count)
            {
                await connectionManager.WriteResponseToPanther(new ResponsePacketFormat()
                {
                    Command = InstrumentCommand.Gastable_Done,
                    Response = ResponseFormat.Acknowledge,
                });

                //Store the Gatable version 
                connectionManager.ConnectedPanther.PantherMetaData.GastableVersion =SelectedGastableVersion;
                CanNavigate = true;

                return;
            }


            //Check for special chars in GasName, otherwise we need to encode those chars before transmit
            //Occurs when dealing with subscript numbers
            if (char.IsNumber(GastableEntries[GastableEntryCounter].GasName, 0) || char.IsUpper(GastableEntries[GastableEntryCounter].GasName, 0))
            {
             //Do nothing its escape chars
            }
            else
            {
                // Reached only when the first character is neither a digit nor upper case; that
                // character is upper-cased. For example, "methane" becomes "Methane" and "h"
                // becomes "H". The entry is changed in place. An empty name would throw here
                // because index 0 is read.
                if (GastableEntries[GastableEntryCounter].GasName.Length == 1)
                {
                    GastableEntries[GastableEntryCounter].GasName = char.ToUpper(GastableEntries[GastableEntryCounter].GasName[0]).ToString();
                }
                else
                {
                    GastableEntries[GastableEntryCounter].GasName = $"{char.ToUpper(GastableEntries[GastableEntryCounter].GasName[0])}{GastableEntries[GastableEntryCounter].GasName.Substring(1)}";
                }
            }
        
            //Serialize and send next gastable entry
            string serialized = await GastableEntries[GastableEntryCounter].StringifyAsync();

            // The instrument's Send_Gas_Entry reply to this packet causes the next call.
            await connectionManager.WriteDataToPanther(new DataPacketFormat()
            {
                Command = InstrumentCommand.Send_Gas_Entry,
                Data = serialized
            });

            // Advanced after the write, so it counts entries already sent.
            GastableEntryCounter++;

            //Update progress
            decimal Progress = (decimal)GastableEntryCounter / GastableEntries.Count;
            // Example: 2 of 3 sent gives 66.67, which rounds to 67; 1 of 8 gives 12.5, which
            // rounds away from zero to 13.
            GastableProgress = (int)Decimal.Round(Progress * 100, MidpointRounding.AwayFromZero);

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Re-renders first, then cancels the navigation only while CanNavigate is false; it is not
        /// consulted for external navigation.
        /// </summary>
        private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
        {
            await InvokeAsync(StateHasChanged);

            // Checks if the CanNavigate flag is false to prevent navigation    
            if (!CanNavigate)
            {
                // Prevents navigation while a transfer is in progress
                locationChangingContext.PreventNavigation();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs as async void from the connection manager's event. Commands that cannot be parsed,
        /// and those not listed in the switch, are ignored.
        /// </summary>
        private async void OnPantherResponse(object sender, ResponsePacket e)
        {
            //Use a switch statement but we need to parse our command to the correct PantherEnum
            if(Enum.TryParse(e.Cmd, out InstrumentCommand cmd))
            {
                // The reply to the table command and the reply to each entry both advance the
                // transfer by one step.
                switch (cmd)
                {
                    case InstrumentCommand.Send_Custom_Table:
                    case InstrumentCommand.Send_Gas_Entry:
                        await SendNextGastableEntry();
                        break;

                }
            }

        }

        #endregion

        #region Dispose of Resources

        /// <summary>
        /// Detaches the handler so that later instrument replies no longer reach this page.
        /// </summary>
        void IDisposable.Dispose()
        {
          connectionManager.PantherResponseReceivedEvent -= OnPantherResponse;
          
        }

        #endregion
    }
}
