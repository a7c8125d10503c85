// The start: it stands where the MAUI window stood. It registers the services the components
// inject, as the MAUI start would have, and serves the root component Main from the App host page
// with interactive server rendering; the user opens http://127.0.0.1:5000 in a browser.
using BrateNex.App;
using BrateNex.App.Components;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddBrateNexServices(builder.Configuration);

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(BrateNex.Library.Main).Assembly);
app.Run();
