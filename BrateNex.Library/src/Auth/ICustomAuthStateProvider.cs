/*
 * Contract for the app's auth provider: login state, current principal, login, logout, and Admin
 * and Test role checks.
 */
using Microsoft.AspNetCore.Components.Authorization;

namespace BrateNex.Library.Auth
{
    public interface ICustomAuthStateProvider
    {
        bool LoggedIn { get; }
        Task<AuthenticationState> GetAuthenticationStateAsync();
        Task LogInAsync();
        void Logout();
        bool IsAdminMode();
        bool IsTestMode();
    }
}
