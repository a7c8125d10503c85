/*
 * Names keyboard shortcuts as enum values: four Ctrl-key combinations and F11.
 */
using BrateNex.Library.Services.Panther;
using BrateNex.Library.Services.Panther.WebServices;
using Microsoft.Extensions.Configuration;
using SharpHook;

namespace BrateNex.Library.Services
{
    public enum KeyboardEvents
    {
        CTRL_D,
        CTRL_N,
        CTRL_T,
        CTRL_P,
        F11,
    }
}
