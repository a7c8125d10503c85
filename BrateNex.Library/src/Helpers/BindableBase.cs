/*
 * Gives Blazor components a property setter that stores a new value and calls StateHasChanged only
 * when the type's default equality finds it differs from the current value. It returns whether
 * anything changed.
 */
using Microsoft.AspNetCore.Components;
using System.Runtime.CompilerServices;

namespace BrateNex.Library.Helpers
{
    public abstract class BindableBase : ComponentBase
    {
        protected bool SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(property, value))
            {
                property = value;
                StateHasChanged();
                return true;
            }
            return false;
        }
    }
}
