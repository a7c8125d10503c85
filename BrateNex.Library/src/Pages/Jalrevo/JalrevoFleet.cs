/*
 * Renders only a "JalrevoFleet" heading, with the markup built directly in code.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrateNex.Library.Pages.Jalrevo
{
    public class JalrevoFleet : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>JalrevoFleet</h3>");
        }
    }
}
