/*
 * Backs a fleet page that lists generated instrument rows in a table with two search boxes. On
 * initialisation it sets the page title, fills FleetData with 50 test rows and points
 * FilteredFleetData at that list. Changing either search text re-runs one shared filter that
 * rebuilds FilteredFleetData from FleetData. Disposal clears the source list.
 */
using DevExpress.Blazor;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.Database;
using BrateNex.Library.Resources;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Library.Pages.Jalrevo
{
    [Route("/jalrevoservice")]
    public partial class JalrevoService : IDisposable
    {

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        [Inject]
        private PageNavigationService pageNavService { get; set; } = default!;
        [Inject]
        private ISQLCytaRenRepo dbContext { get; set; }

        List<JalrevoFleetGridModel> FleetData = new();
        List<JalrevoFleetGridModel> FilteredFleetData = new();
        private MudTable<JalrevoFleetGridModel> fleetTbl;
        private string serialNoSearchText;
        /// <summary>
        /// The setter only re-filters when the text actually changes, so assigning the same value
        /// again does no work.
        /// </summary>
        public string SerialNoSearchText
        {
            get => serialNoSearchText;
            set
            {
                if (serialNoSearchText != value)
                {
                    serialNoSearchText = value;
                    FilterSerialNos();
                }
            }
        }
        private string customNameSearchText;
        public string CustomNameSearchText
        {
            get => customNameSearchText;
            set
            {
                if (customNameSearchText != value)
                {
                    customNameSearchText = value;
                    FilterCustomName();
                }
            }
        }

        /// <summary>
        /// FilteredFleetData starts as the same list object as FleetData, not a copy, so every row
        /// shows until a search text first changes.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            pageNavService.PageTitle = "Jalrevo Fleet Management";
            // Generate test data for fleet instruments
            GenerateTestFleetData();
            FilteredFleetData = FleetData;

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Clearing first stops repeated calls from appending duplicates. Serials run from
        /// SN-100001 to SN-100050 and SMSN-20001 to SMSN-20050. The upper bound of rand.Next is
        /// exclusive, so departments are 1–19, gas tables 1–4, configs 1–9, and the target gas is
        /// one of the five listed. Firmware is rounded to one decimal, from 1.0 to 6.0.
        /// </summary>
        private void GenerateTestFleetData()
        {
            var rand = new Random();
            FleetData.Clear();

            for (int i = 1; i <= 50; i++)
            {
                FleetData.Add(new JalrevoFleetGridModel
                {
                    SerialNo = $"SN-{100000 + i}",
                    CustomName = $"Unit {i}",
                    UserID = $"OP-{rand.Next(1000, 9999)}",
                    DepartmentID = $"DEPT-{rand.Next(1, 20)}",
                    FirmwareVersion = (float)Math.Round(rand.NextDouble() * 5 + 1, 1),
                    GastableName = $"GasTable-{rand.Next(1, 5)}",
                    ConfigurationName = $"Config-{rand.Next(1, 10)}",
                    SeekerTargetGas = new[] { "CH4", "CO2", "H2S", "O2", "NH3" }[rand.Next(0, 5)],
                    CalibrationDue = DateTime.UtcNow.AddDays(rand.Next(1, 365)),
                    SensorModuleSerialNo = $"SMSN-{20000 + i}",
                    SensorModuleRuntime = rand.Next(10, 5000) //hours
                });
            }
        }

        /// <summary>
        /// Both search texts apply together, each a case-insensitive match anywhere in its column;
        /// a blank one filters nothing.
        /// </summary>
        void FilterSerialNos()
        {
            // Each call builds a new list, so filtering never alters FleetData. Example: serial
            // "10001" matches SN-100010 to SN-100019 but not SN-100001, and name "unit 1" matches
            // Unit 1 and Unit 10 to Unit 19. Together they keep 10 rows.
            FilteredFleetData = FleetData.Where(x =>
                (string.IsNullOrWhiteSpace(SerialNoSearchText) || x.SerialNo.Contains(SerialNoSearchText, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(CustomNameSearchText) || x.CustomName.Contains(CustomNameSearchText, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
        /// <summary>
        /// Reuses the combined filter so the serial text still applies when only the name changes.
        /// </summary>
        void FilterCustomName()
        {
            FilterSerialNos();
        }

        void ExportToExcel()
        {
        }
        void ExportToCSV()
        {
        }

        /// <summary>
        /// Before any search, FilteredFleetData is this same list, so clearing it empties the view
        /// too.
        /// </summary>
        void IDisposable.Dispose()
        {
            FleetData.Clear();
        }

    }
}
