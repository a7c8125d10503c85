/*
 * Builds the signed-in user for Blazor authorization from the stored app settings. Each role is
 * granted only when a settings field exactly equals one of the private code constants. The
 * constructor relays the base AuthenticationStateChanged event to AuthenticationChanged and then
 * starts LogInAsync. LoggedIn blocks repeat logins until Logout resets the principal to anonymous.
 * IsAdminMode and IsTestMode scan whatever principal is current.
 */
using BrateNex.FileStorage;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BrateNex.Library.Auth
{
    public class CustomAuthStateProvider : AuthenticationStateProvider, ICustomAuthStateProvider, IDisposable
    {
        private const string TestModeString = "<TEST_MODE_CODE>";
        private const string AdminModeString = "<ADMIN_MODE_CODE>";
        private const string PantherServiceModeString = "<SERVICE_MODE_CODE>";
        private const string PantherServiceCentreModeString = "<SERVICE_CENTRE_MODE_CODE>";

        // There are different security levels:
        // 1) Normal - normal     
        // 2) Test   - Test mode, enabled when the stored test code matches
        // 3) Admin  - Only allow access when supplied the correct password
        // 4) Panther Service Mode - Designed for service engineers
        // 5) Panther Service Centre Mode - Designed for Distributor Service centres

        private readonly IAppSettingsStorageHelper _fileStorage;

        // Custom property to check if the user is logged in
        public bool LoggedIn { get; private set; } = false;

        /// <summary>
        /// An identity with no authentication type reports IsAuthenticated as false, so callers see
        /// an anonymous user until login finishes.
        /// </summary>
        private ClaimsPrincipal currentUser = new ClaimsPrincipal(new ClaimsIdentity());

        // Constructor
        public CustomAuthStateProvider(IAppSettingsStorageHelper fileStorage)
        {
            _fileStorage = fileStorage;
            AuthenticationStateChanged += RoleStateChanged;
            // The returned task is not awaited. currentUser is only replaced once the settings
            // load completes, so GetAuthenticationStateAsync calls made before that return the
            // anonymous principal.
            LogInAsync();
        }

        /// <summary>
        /// This runs as soon as NotifyAuthenticationStateChanged is called, which may be before the
        /// login task has finished. Subscribers get null EventArgs and should re-query the state.
        /// </summary>
        private void RoleStateChanged(Task<AuthenticationState> task)
        {
            // Evoke the authentication changed event
            AuthenticationChanged?.Invoke(this, null);
        }

        public event EventHandler AuthenticationChanged;

        public override Task<AuthenticationState> GetAuthenticationStateAsync() =>
            Task.FromResult(new AuthenticationState(currentUser));

        public Task LogInAsync()
        {
            // Refer to https://learn.microsoft.com/en-us/aspnet/core/blazor/security/?view=aspnetcore-6.0#custom-authenticationstateprovider-class
            if (!LoggedIn)
            {
                var loginTask = LogInAsyncCore();
                // The unfinished task is passed on so that Blazor subscribers await the final
                // state themselves.
                NotifyAuthenticationStateChanged(loginTask);
                return loginTask;
            }

            return Task.CompletedTask;
        }

        private async Task<AuthenticationState> LogInAsyncCore()
        {
            var user = await LoginFromInternalSettingsAsync();
            currentUser = user;

            return new AuthenticationState(currentUser);
        }

        private async Task<ClaimsPrincipal> LoginFromInternalSettingsAsync()
        {
            ClaimsIdentity identity = new ClaimsIdentity();
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, "User"),
            };

            var uiSettings = await _fileStorage.LoadAppSettings();

            // Missing settings give the Normal role only. Loaded settings never add Normal, so
            // settings with no matching codes leave just the Name claim and no role.
            if (uiSettings != null)
            {
                if (uiSettings.AdminMode == AdminModeString)
                {
                    claims.Add(new Claim(ClaimTypes.Role, "Admin"));
                }

                if (uiSettings.PantherServiceMode == PantherServiceModeString)
                {
                    claims.Add(new Claim(ClaimTypes.Role, "ION Service"));
                }

                // This reads the same field as the check above, so at most one of the two service
                // roles is granted.
                if (uiSettings.PantherServiceMode == PantherServiceCentreModeString)
                {
                    claims.Add(new Claim(ClaimTypes.Role, "Service Centre"));
                }

                if (!string.IsNullOrEmpty(uiSettings.TestMode))
                {
                    if (uiSettings.TestMode == TestModeString)
                    {
                        claims.Add(new Claim(ClaimTypes.Role, "Test"));
                    }
                }
            }
            else
            {
                claims.Add(new Claim(ClaimTypes.Role, "Normal"));
            }

            var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "Custom"));

            LoggedIn = true;

            return await Task.FromResult(user);
        }

        private Task<ClaimsPrincipal> LoginWithExternalProviderAsync()
        {
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, "User"),
                new Claim(ClaimTypes.Role, "Admin"),
            };

            var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "Custom"));

            return Task.FromResult(user);
        }

        public void Logout()
        {
            // After this, LoggedIn is false, so the next LogInAsync reloads the settings and
            // rebuilds the roles.
            currentUser = new ClaimsPrincipal(new ClaimsIdentity());
            LoggedIn = false;

            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(currentUser)));
        }

        public bool IsAdminMode()
        {
            foreach (Claim claim in currentUser.Claims)
            {
                // This compares the value of every claim, not only role claims. The Name claim is
                // fixed to "User", so in practice only the Admin role matches.
                if (claim.Value == "Admin")
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsTestMode()
        {
            foreach (Claim claim in currentUser.Claims)
            {
                if (claim.Value == "Test")
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            // Detaches the handler added in the constructor.
            AuthenticationStateChanged -= RoleStateChanged;
        }
    }
}
