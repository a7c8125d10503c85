/*
 * Declares an empty Blazor component; all of its behaviour comes from ComponentBase.
 */
using Microsoft.AspNetCore.Components;


namespace BrateNex.Library.Pages.Panther
{
    public class PantherService: ComponentBase
    {
    }
}
