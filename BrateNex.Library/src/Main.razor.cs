/*
 * Acts as the app's root routing component. Authentication state is cascaded to everything below,
 * and the Router finds routable components in the assembly that contains Main. A matched route
 * renders through AuthorizeRouteView inside MainLayout, and focus then moves to the page's first
 * h1. An unmatched address shows an alert paragraph within the same layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using BrateNex.Library.Shared;

namespace BrateNex.Library;

public class Main : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(routerBuilder =>
        {
            routerBuilder.OpenComponent<Router>(2);
            routerBuilder.AddComponentParameter(3, "AppAssembly", typeof(Main).Assembly);
            routerBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
            {
                // AuthorizeRouteView applies the page's authorization rules before rendering it,
                // which relies on the authentication state cascaded above.
                foundBuilder.OpenComponent<AuthorizeRouteView>(5);
                foundBuilder.AddComponentParameter(6, "RouteData", routeData);
                foundBuilder.AddComponentParameter(7, "DefaultLayout", typeof(MainLayout));
                foundBuilder.CloseComponent();
                // After each navigation, moves focus to the first element matching the h1
                // selector, which helps keyboard and screen reader users.
                foundBuilder.OpenComponent<FocusOnNavigate>(9);
                foundBuilder.AddComponentParameter(10, "RouteData", routeData);
                foundBuilder.AddComponentParameter(11, "Selector", "h1");
                foundBuilder.CloseComponent();
            }));
            routerBuilder.AddAttribute(12, "NotFound", (RenderFragment)(notFoundBuilder =>
            {
                notFoundBuilder.OpenComponent<LayoutView>(13);
                notFoundBuilder.AddComponentParameter(14, "Layout", typeof(MainLayout));
                notFoundBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(16, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
                }));
                notFoundBuilder.CloseComponent();
            }));
            routerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
