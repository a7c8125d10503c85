/*
 * Renders the instrument-type picker as a horizontal row of four paper tiles. Each tile has an
 * image button that passes one Instrument value to the injected selection service, followed by a
 * text button showing the instrument name. Three tiles are wrapped in AuthorizeView with a role
 * filter, and one sits outside any AuthorizeView. On initialisation the page puts a localised
 * title on the shared navigation service.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using BrateNex.Library.Resources.Languages;
using Instrument = BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums.Instrument;

namespace BrateNex.Library.Pages
{
    /// <summary>
    /// Tiles for choosing the active instrument type. ION Connect is shown to every user. Panther,
    /// Jalrevo and Sensor Module appear only for users in the "Test" role.
    /// </summary>
    [Route("/instrumentselection")]
    public class InstrumentSelection : ComponentBase
    {
        /// <summary>
        /// Receives every tile click. The page keeps no selection state of its own and only
        /// forwards the chosen Instrument value here.
        /// </summary>
        [Inject] IInstrumentSelectionService InstrumentSelectorService { get; set; }

        /// <summary>
        /// Builds the markup by hand with RenderTreeBuilder. The integer in each call is a sequence
        /// number that Blazor uses when diffing renders, so it should stay fixed for its call site
        /// and rise in source order. When adding or moving a call, give it a new number instead of
        /// renumbering the rest.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "pl-2");
            builder.AddComponentParameter(2, "Row", true);
            // The tiles go in as the stack's ChildContent fragment so MudStack lays them out, with
            // Row true making the row horizontal.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<AuthorizeView>(4);
                stack.AddComponentParameter(5, "Roles", "Test");
                // AuthorizeView hands the AuthenticationState to its ChildContent, hence the cast
                // to RenderFragment<AuthenticationState>. The state is not read here; the fragment
                // only renders when the user is authorised for the given role.
                stack.AddAttribute(6, "ChildContent", (RenderFragment<AuthenticationState>)(context => view =>
                {
                    view.OpenComponent<MudPaper>(7);
                    view.AddComponentParameter(8, "Style", "col-12; display:inline-block");
                    view.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenElement(10, "div");
                        // AddAttribute with only a name adds a valueless attribute. The same
                        // attribute is repeated on each element and inside the raw markup strings
                        // below, so keep them in step when editing.
                        paper.AddAttribute(11, "b-j59qs7uo1h");
                        paper.OpenElement(12, "button");
                        paper.AddAttribute(13, "class", "btn-instrument-selection-image");
                        // Only this image button carries an onclick; the text button added after
                        // it as raw markup has none. Creating the callback with this as receiver
                        // makes the page re-render after the handler runs.
                        paper.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InstrumentSelectorService.SetActiveInstrument(Instrument.PANTHER)));
                        paper.AddAttribute(15, "b-j59qs7uo1h");
                        // Raw markup is inserted as one opaque string, so the hover div inside it
                        // needs no sequence numbers of its own.
                        paper.AddMarkupContent(16, "<div class=\"panther-image-hover\" b-j59qs7uo1h></div>");
                        paper.CloseElement();
                        paper.AddMarkupContent(17, "\r\n                ");
                        paper.AddMarkupContent(18, "<button style=\"display:block\" class=\"btn-instrument-selection-text\" b-j59qs7uo1h>\r\n                    Panther\r\n                </button>");
                        paper.CloseElement();
                    }));
                    view.CloseComponent();
                }));
                stack.CloseComponent();
                // Whitespace between inline-block tiles renders as a visible gap, so removing
                // these strings changes the tile spacing.
                stack.AddMarkupContent(19, "\r\n\r\n    \r\n    ");

                stack.OpenComponent<MudPaper>(20);
                stack.AddComponentParameter(21, "Style", "col-12; display:inline-block");
                stack.AddAttribute(22, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenElement(23, "div");
                    paper.AddAttribute(24, "b-j59qs7uo1h");
                    paper.OpenElement(25, "button");
                    paper.AddAttribute(26, "class", "btn-instrument-selection-image");
                    // The ION Connect label maps to Instrument.CONNECTION. Label and enum name
                    // differ, so find a tile's value by this call, not by its text.
                    paper.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InstrumentSelectorService.SetActiveInstrument(Instrument.CONNECTION)));
                    paper.AddAttribute(28, "b-j59qs7uo1h");
                    paper.AddMarkupContent(29, "<div class=\"connection-image-hover\" b-j59qs7uo1h></div>");
                    paper.CloseElement();
                    paper.AddMarkupContent(30, "\r\n            ");
                    paper.AddMarkupContent(31, "<button style=\"display:block\" class=\"btn-instrument-selection-text\" b-j59qs7uo1h>\r\n                ION Connect\r\n            </button>");
                    paper.CloseElement();
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(32, "\r\n\r\n    \r\n    ");

                stack.OpenComponent<AuthorizeView>(33);
                stack.AddComponentParameter(34, "Roles", "Test");
                stack.AddAttribute(35, "ChildContent", (RenderFragment<AuthenticationState>)(context => view =>
                {
                    view.OpenComponent<MudPaper>(36);
                    view.AddComponentParameter(37, "Style", "col-12; display:inline-block");
                    view.AddAttribute(38, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenElement(39, "div");
                        paper.AddAttribute(40, "b-j59qs7uo1h");
                        paper.OpenElement(41, "button");
                        paper.AddAttribute(42, "class", "btn-instrument-selection-image");
                        paper.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InstrumentSelectorService.SetActiveInstrument(Instrument.JALREVO)));
                        paper.AddAttribute(44, "b-j59qs7uo1h");
                        // This tile reuses the same hover class as the Panther tile, so it gets
                        // the same image styling.
                        paper.AddMarkupContent(45, "<div class=\"panther-image-hover\" b-j59qs7uo1h></div>");
                        paper.CloseElement();
                        paper.AddMarkupContent(46, "\r\n                ");
                        paper.AddMarkupContent(47, "<button style=\"display:block\" class=\"btn-instrument-selection-text\" b-j59qs7uo1h>\r\n                    Jalrevo\r\n                </button>");
                        paper.CloseElement();
                    }));
                    view.CloseComponent();
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(48, "\r\n\r\n    \r\n    ");

                stack.OpenComponent<AuthorizeView>(49);
                stack.AddComponentParameter(50, "Roles", "Test");
                stack.AddAttribute(51, "ChildContent", (RenderFragment<AuthenticationState>)(context => view =>
                {
                    view.OpenComponent<MudPaper>(52);
                    view.AddComponentParameter(53, "Style", "col-12; display:inline-block");
                    view.AddAttribute(54, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenElement(55, "div");
                        paper.AddAttribute(56, "b-j59qs7uo1h");
                        paper.OpenElement(57, "button");
                        paper.AddAttribute(58, "class", "btn-instrument-selection-image");
                        // Sensor Module selects JALREVO_SENSORMODULE, a separate value from the
                        // plain JALREVO used by the tile above.
                        paper.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InstrumentSelectorService.SetActiveInstrument(Instrument.JALREVO_SENSORMODULE)));
                        paper.AddAttribute(60, "b-j59qs7uo1h");
                        paper.AddMarkupContent(61, "<div class=\"panther-image-hover\" b-j59qs7uo1h></div>");
                        paper.CloseElement();
                        paper.AddMarkupContent(62, "\r\n                ");
                        paper.AddMarkupContent(63, "<button style=\"display:block\" class=\"btn-instrument-selection-text\" b-j59qs7uo1h>\r\n                    Sensor Module\r\n                </button>");
                        paper.CloseElement();
                    }));
                    view.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once before the first render. The title goes to the shared PageNavigationService
        /// rather than this page, so whatever displays PageTitle shows it.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            pageNavService.PageTitle = GetLocalised["SelectInstrument"];
        }

        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; }
        [Inject] private PageNavigationService pageNavService { get; set; }
        [Inject] AuthenticationStateProvider AuthStateProvider { get; set; }
    }
}
