/*
 * Razor page component for editing device settings: it holds the page's selections, toggles and
 * alarm thresholds as private fields. OnInitialized picks each option list's first entry as the
 * default selection and sets the shared page title. Each change handler stores the new value and
 * requests a re-render through InvokeAsync(StateHasChanged). The sensing-mode handler also keeps
 * SeekerEnabled in step with the chosen mode.
 */
using BrateNex.Database;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Pages.Jalrevo
{
    [Route("/jalrevosettings")]
    public partial class JalrevoSettings : IDisposable
    {
        /// <summary>
        /// Injected services are assigned by dependency injection before OnInitialized runs, so the
        /// null-forgiving defaults are never read.
        /// </summary>
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; } = default!;
        [Inject] private PageNavigationService pageNavService { get; set; } = default!;
        [Inject] private ISQLCytaRenRepo dbContext { get; set; } = default!;

        // LOCAL VARIABLE

        private string CustomName = string.Empty;
        private string Company = string.Empty;
        private string UserID = string.Empty;

        /// <summary>
        /// As a ushort the interval ranges from 0 to 65535 and starts at 1.
        /// </summary>
        private ushort LogInterval = 1;

        /// <summary>
        /// SeekerEnabled starts true, which matches "Seeker" being SensingModes[0] and so the
        /// default mode chosen in OnInitialized.
        /// </summary>
        private bool SeekerEnabled = true;
        private bool WifiEnabled = true;
        private bool BLEEnabled = true;
        private bool ConfidenceBeepEnabled = true;
        private bool LightModeEnabled = true;
        private bool LogTypeAlwaysEnabled = true;

        /// <summary>
        /// Each Selected field stays null until OnInitialized assigns the first entry of its list.
        /// </summary>
        private string SelectedSensingMode;
        /// <summary>
        /// Order matters in these option lists, because index 0 becomes the initial selection.
        /// </summary>
        private List<string> Languages = new() { "English", "French", "German", "Italian", "Spanish", "Portuguese", "Chinese" };
        private string SelectedLanguage;

        private List<string> DateTimeFormats = new() { "dd-MM-yyyy", "MM-dd-yyyy", "yyyy-MM-dd" };
        private string SelectedDateTimeFormat;

        private List<string> FlipDisplayModes = new() { "Normal", "Inverted", "Auto" };
        private string SelectedFlipDisplayMode;

        private List<string> SensingModes = new() { "Seeker", "Analysis (single)", "Analysis (series)", "Stationary" };

        /// <summary>
        /// With a single entry, the default target gas is "Isobutylene".
        /// </summary>
        private List<string> TargetGases = new() { "Isobutylene" };
        private string SelectedTargetGas;
        private List<string> TWACalcModes = new() { "OSHA", "ACGIH/EH40" };
        private string SelectedTWACalcMode;

        // ANALYSIS ALARM SETTINGS
        private double AnalysisPIDLowAlarm;
        /// <summary>
        /// Alarm thresholds keep the double default of 0.0 until assigned.
        /// </summary>
        private double AnalysisPIDHighAlarm;
        private double AnalysisTWAlarm;
        private double AnalysisSTELAlarm;

        // SEEKER ALARM SETTINGS
        private double SeekerPIDLowAlarm;
        private double SeekerPIDHighAlarm;
        private double SeekerTWAlarm;
        private double SeekerSTELAlarm;

        private bool StealthModeEnabled;
        private bool SafeModeEnabled;
        private bool LogOnEventEnabled;

        /// <summary>
        /// Runs once before the first render; indexing [0] requires every option list to be
        /// non-empty.
        /// </summary>
        protected override void OnInitialized()
        {
            SelectedLanguage = Languages[0];
            SelectedDateTimeFormat = DateTimeFormats[0];
            SelectedFlipDisplayMode = FlipDisplayModes[0];

            SelectedSensingMode = SensingModes[0];
            SelectedTargetGas = TargetGases[0];
            SelectedTWACalcMode = TWACalcModes[0];

            // Writing the title to the shared navigation service lets other components read the
            // current page name.
            pageNavService.PageTitle = "Jalrevo Settings";
        }

        private async void ClearDatalogs()
        {

        }

        private async void OnUpdateJalrevo()
        {

        }

        private async void OnSaveJalrevoConfig()
        {

        }

        private async void OnLoadJalrevoConfig()
        {

        }

        private async void OnLanguageChanged(string newValue)
        {
            SelectedLanguage = newValue;
            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, so the
            // re-render is requested correctly even when the handler is called from elsewhere.
            await InvokeAsync(StateHasChanged);
        }

        private async void OnDateTimeFormatChanged(string newValue)
        {
            SelectedDateTimeFormat = newValue;
            await InvokeAsync(StateHasChanged);

        }

        private async void OnFlipModeChanged(string newValue)
        {
            SelectedFlipDisplayMode = newValue;
            await InvokeAsync(StateHasChanged);
        }

        private async void OnSensingModeChanged(string newValue)
        {
            SelectedSensingMode = newValue;
            // String.Equals here is ordinal and case-sensitive: "Seeker" gives true, while
            // "Analysis (single)" or "seeker" gives false; a null newValue throws.
            SeekerEnabled = newValue.Equals("Seeker");
            await InvokeAsync(StateHasChanged);
        }

        private async void OnTargetGasChanged(string newValue)
        {
            SelectedTargetGas = newValue;
            await InvokeAsync(StateHasChanged);
        }

        private async void OnTWACalcModeChanged(string newValue)
        {
            SelectedTWACalcMode = newValue;
            await InvokeAsync(StateHasChanged);
        }

        void IDisposable.Dispose()
        {

        }

    }
}
