/*
 * Asks a web service for ConnectION board firmware newer than the locally stored version, and
 * saves whatever it returns. GetLatestWebFirmware reads the stored version and the test-mode flag
 * and sends both in the request path. It then deserializes the JSON body into a
 * ConnectIONFirmwareModel and passes its file and version to the storage helper. The result is
 * true only when that save reports success. A failed status, an empty body, a null model or any
 * exception inside the try all give false.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.FileStorage;
using BrateNex.Library.Auth;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;

namespace BrateNex.Library.Services.ION_Connect
{
    public class FirmwareWebService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AuthenticationStateProvider _customAuthStateProvider;
        private readonly IFileService _fileService;

        public FirmwareWebService(IHttpClientFactory httpClientFactory, AuthenticationStateProvider authentication, IFileService fileService)
        {
            _httpClientFactory = httpClientFactory;
            _customAuthStateProvider = authentication;
            _fileService = fileService;
        }

        public async Task<bool> GetLatestWebFirmware()
        {
            // Both lines run before the try, so an exception from the storage read reaches the
            // caller instead of turning into false. The cast also needs the injected provider to
            // be a CustomAuthStateProvider, or it throws to the caller.
            var previousFWVersion = _fileService.ConnectIONStorageHelper.GetLatestFirmwareVersion();         
            var testMode = ((CustomAuthStateProvider)_customAuthStateProvider).IsTestMode();

            using var client = _httpClientFactory.CreateClient();
            try
            {
                // HttpClient cancels a request that takes longer than two seconds, and the empty
                // catch swallows the resulting exception, so the method returns false.
                client.Timeout = TimeSpan.FromSeconds(2);
                var CancelToken = new CancellationTokenSource();
                Uri url = new($"https://service.example/api/IntBoardFirmware/{previousFWVersion}/{testMode.ToString()}");
                using HttpResponseMessage response = await client.GetAsync(url, CancelToken.Token);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                else
                {
                    string Content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(Content) == true)
                    {
                        return false;
                    }
                    else
                    {
                        ConnectIONFirmwareModel NewCalibration = JsonConvert.DeserializeObject<ConnectIONFirmwareModel>(Content);
                        if (NewCalibration != null)
                        {
                            if (await _fileService.ConnectIONStorageHelper.SaveFirmwareFile(NewCalibration.FirmwareFile, NewCalibration.FirmwareVersion))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }
    }
}
