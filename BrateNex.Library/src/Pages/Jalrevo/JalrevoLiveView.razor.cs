/*
 * A Blazor page component reachable at /jalrevoliveview that receives a snackbar, a string
 * localiser, a page navigation service and a repository through property injection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using BrateNex.Database;

namespace BrateNex.Library.Pages.Jalrevo
{
    [Route("/jalrevoliveview")]
    public class JalrevoLiveView : ComponentBase, IDisposable
    {
        //Injected Services
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; } = default!;
        [Inject] private PageNavigationService pageNavService { get; set; } = default!;
        [Inject] private ISQLCytaRenRepo dbContext { get; set; } = default!;

        /// <summary>
        /// Explicit implementation, so Dispose is callable only through an IDisposable reference,
        /// which is how Blazor invokes it when the component leaves the render tree.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
