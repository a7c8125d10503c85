/*
 * Asks a web service for software updates published since a cutoff four years back, and returns
 * them as a list. CheckSoftwareUpdates uses the named "PollyHttpClient" client and puts the
 * formatted cutoff and the test-mode flag in the request path. It then deserializes the JSON array
 * in the reply. An error status, an empty body or any exception gives an empty list.
 */
using BrateNex.Library.Auth;
using BrateNex.Library.Models.AppModels;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;

namespace BrateNex.Library.Services.WebAPIs
{
    public class SoftwareUpdateNotificationAPIService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AuthenticationStateProvider _customAuthStateProvider;
        
        public SoftwareUpdateNotificationAPIService(IHttpClientFactory httpClientFactory, AuthenticationStateProvider authentication)
        {
            _httpClientFactory = httpClientFactory;
            _customAuthStateProvider = authentication;
        }

        public async Task<List<SoftwareUpdateInfoModel>> CheckSoftwareUpdates()
        {
            // The cast runs outside the try, so a provider that doesn't implement
            // ICustomAuthStateProvider throws to the caller.
            var testMode = ((ICustomAuthStateProvider)_customAuthStateProvider).IsTestMode();

            DateTime checkDate = DateTime.Now.AddYears(-4);
            using HttpClient client = _httpClientFactory.CreateClient("PollyHttpClient");
            try
            {
                var CancelToken = new CancellationTokenSource();
                // The cutoff is local time in "yyyy-MM-dd HH:mm:ss" form, so the path segment
                // holds a space and colons. Uri percent-encodes the space.
                string DateString = checkDate.ToString("yyyy-MM-dd HH:mm:ss");

                Uri url = new($"https://service.example/api/SoftwareUpdates/{DateString}/{testMode.ToString()}");
                
                using HttpResponseMessage response = await client.GetAsync(url, CancelToken.Token);
                if (!response.IsSuccessStatusCode)
                {
                    return new List<SoftwareUpdateInfoModel>();
                }
                else
                {
                    string Content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(Content) == true)
                    {
                        return new List<SoftwareUpdateInfoModel>();
                    }
                    else
                    {
                        // A body that is the JSON value null deserializes to null, and that null
                        // is returned as it is.
                        List<SoftwareUpdateInfoModel> NewUpgrades = JsonConvert.DeserializeObject<List<SoftwareUpdateInfoModel>>(Content);
                        return NewUpgrades;
                    }
                }
            }
            catch (Exception)
            {
                return new List<SoftwareUpdateInfoModel>();
            }
        }
    }
}
