/*
 * Blazor page component served at /jalrevosupport; it receives a snackbar, localized strings, a
 * navigation service and a repository by injection, and implements IDisposable so the renderer
 * calls Dispose on removal.
 */
using BrateNex.Database;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BrateNex.Library.Pages.Jalrevo
{
    [Route("/jalrevosupport")]

    public class JalrevoSupport : ComponentBase, IDisposable
    {

        #region Injections

        /// <summary>
        /// Blazor sets these before first render; null! only silences nullable warnings.
        /// </summary>
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; } = null!;
        [Inject] private PageNavigationService pageNavService { get; set; } = null!;
        [Inject] private ISQLCytaRenRepo dbContext { get; set; } = null!;

        #endregion

        /// <summary>
        /// Explicit implementation, reachable only through IDisposable; releases nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
