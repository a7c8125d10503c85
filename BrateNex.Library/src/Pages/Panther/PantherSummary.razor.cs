/*
 * Builds the Panther summary table shown at /panthersummary. On initialization it reads the latest
 * gas table version from the database and the latest firmware version from file storage. It then
 * loads one row per instrument that has a factory calibration record. During rendering, the style
 * methods compare each row with those two stored versions and with its calibration date to pick a
 * cell colour. Rows are only added after both latest versions have been read.
 */
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using BrateNex.Database.Models.Common;
using BrateNex.FileStorage;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using Microsoft.AspNetCore.Components;

using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Pages.Panther
{
    [Route("/panthersummary")]
    public partial class PantherSummary : ComponentBase
    {

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; }

        [Inject]
        private IFileService fileService { get; set; }

        [Inject]
        private PageNavigationService pageNavService { get; set; }

        [Inject]
        private ISQLCytaRenRepo dbContext {  get; set; }
        [Inject]
        private IConnectionManager connectionManager {  get; set; }

        [Inject] private IDialogService DialogService { get; set; }

        /// <summary>
        /// Filled only during initialization. Instruments without factory calibration data are
        /// skipped, so this can hold fewer rows than there are instruments.
        /// </summary>
        private List<PantherSummaryModel> PantherSummaryCollection = new List<PantherSummaryModel>();

        private const string pantherStdCellStyle = "background-color: #585759; color: white; text-align:center; font-size: 0.8rem; font-weight: 600";
        private const string pantherPassCellStyle = "background-color: #006400; color: white; text-align:center; font-size: 0.8rem; font-weight: 600";
        private const string pantherFailCellStyle = "background-color: #b52404; color: white; text-align:center; font-size: 0.8rem; font-weight: 600";
        private const string pantherWarningCellStyle = "background-color: #80620b; color: white; text-align:center; font-size: 0.8rem; font-weight: 600";

        /// <summary>
        /// Stays 0 if the stored firmware string does not parse, so any row with a non-negative
        /// firmware version then gets the pass style.
        /// </summary>
        private double _latestFirmwareVersion = 0;
        private double _latestGastableVersion = 0;


        protected override async Task OnInitializedAsync()
        {
            pageNavService.PageTitle = "Panther Summary";
            this._latestGastableVersion = await dbContext.PantherGastable.GetLatestVersionAsync();

            // Parsing uses the current culture; on failure the firmware target keeps its previous
            // value.
            if (double.TryParse(fileService.PantherStorageHelper.GetLatestFirmwareVersion(), out double val))
            {
                this._latestFirmwareVersion = val;
            }

            await LoadPantherSummary();

            // Requests a re-render now that the collection has been filled.
            await this.InvokeAsync(() => StateHasChanged());
        }

        private async Task LoadPantherSummary()
        {
            var pantherDevices = await dbContext.Instruments.GetListAsync();

            foreach (InstrumentDbModel panther in pantherDevices)
            {
 
                // One storage load per instrument, keyed by serial number; null means no factory
                // calibration exists.
                var factoryCalData =await fileService.PantherStorageHelper.LoadPantherFactoryCalibration(panther.SerialNumber);

                if (factoryCalData != null)
                {
                    // CalibrationDate must use dd/MM/yyyy, so "05/03/2023" is read as 5 March. Any
                    // other form makes ParseExact throw, which ends loading for the remaining
                    // instruments.
                    PantherSummaryModel model = new PantherSummaryModel()
                    {
                        FactoryCalDate = DateTime.ParseExact(factoryCalData.CalibrationDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-gb")),
                        SerialNo = panther.SerialNumber,
                        CustomName = panther.CustomName,
                        FirmwareVersion = (float)panther.FirmwareVersion,
                        GastableVersion = (float)panther.GastableVersion,
                        TargetGas = panther.TargetGas,
                    };

                    // Expiry is one year after calibration, the same span the EXPIRED check uses.
                    model.FactoryExpiryDate = model.FactoryCalDate.AddYears(1);

                    PantherSummaryCollection.Add(model);
                }
            }

        }

        /// <summary>
        /// Neutral style for cells that carry no status.
        /// </summary>
        private string GetPantherStdStyle()
        {
            return pantherStdCellStyle;
        }

        private string GetPantherFactoryCalStyle(PantherSummaryModel model)
        {
            // Runs during rendering, twice per row (once for the date cell and once for the expiry
            // cell), and sets FactCalStatus as a side effect. EXPIRED means more than one year has
            // passed since calibration.
            if (model.FactoryCalDate.AddYears(1) < DateTime.Now)
            {
                model.FactCalStatus = CalStatus.EXPIRED;
                return pantherFailCellStyle;
            }
            else if (model.FactoryCalDate.AddMonths(11) <= DateTime.Now && model.FactoryCalDate.AddMonths(11) >= DateTime.Now.AddMonths(-1))
            {
                model.FactCalStatus = CalStatus.REMINDER;
                return pantherWarningCellStyle;
            }
            else if (model.FactoryCalDate.AddYears(1) >= DateTime.Now)
            {
                model.FactCalStatus = CalStatus.VALID;
                return pantherPassCellStyle;
            }           

            return pantherStdCellStyle;
        }

        private string GetPantherFirmwareStyle(PantherSummaryModel model)
        {
            // Compared as float; a row at 1.2 against a latest of 1.2 passes, while 1.1 fails.
            if(model.FirmwareVersion >= (float)_latestFirmwareVersion)
            {
                return pantherPassCellStyle;
            }

            return pantherFailCellStyle;
        }

        private string GetPantherGasTableStyle(PantherSummaryModel model)
        {
            // The latest gas table version comes from the database, so an empty table query result
            // decides the threshold here.
            if (model.GastableVersion >= (float)_latestGastableVersion)
            {
                return pantherPassCellStyle;
            }

            return pantherFailCellStyle;
        }
    }
}
