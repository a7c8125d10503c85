using BrateNex.App;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Configuration;
using MudBlazor;

namespace BrateNex.Tests.Library;

/// <summary>
/// A bunit context joined as the program joins its services (ServiceRegistration), with the web
/// services pointed at a closed port on this machine, under MudBlazor's providers and the cascading
/// authentication state that Main gives the pages.
/// </summary>
public class AppContext : BunitContext
{
    /// <param name="providers">false where the test renders Main, whose layout brings its own.</param>
    public AppContext(bool providers = true)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["WebServices:Hosts:0"] = "service.example",
            ["WebServices:Hosts:1"] = "updates.example",
            ["WebServices:BaseAddress"] = "http://127.0.0.1:9",
        }).Build();
        // bunit's placeholder would stand in front of the authorization the program registers.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddBrateNexServices(configuration);
        Renderer.SetRendererInfo(new RendererInfo("Server", true));
        JSInterop.Mode = JSRuntimeMode.Loose;
        RenderTree.Add<CascadingAuthenticationState>();
        if (providers)
        {
            Render<MudPopoverProvider>();
            Dialogs = Render<MudDialogProvider>();
        }
    }

    public IRenderedComponent<MudDialogProvider> Dialogs { get; }
}
