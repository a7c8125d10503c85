/*
 * Downloads Panther firmware from a web service when it has something newer than the locally
 * stored version, and saves it through the file service. The request path carries the stored
 * version and the test-mode flag. A successful, non-empty JSON reply is read as a
 * PantherFirmwareModel, whose file and version go to PantherStorageHelper.SaveFirmwareFile. Only a
 * successful save yields true. Error statuses, empty replies, a null model or any exception inside
 * the try yield false.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Library.Auth;
using BrateNex.FileStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;

namespace BrateNex.Library.Services.Panther.WebServices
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
           // Both lines sit outside the try, so a storage error throws to the caller rather than
           // returning false. So does a provider that isn't a CustomAuthStateProvider, because the
           // cast fails.
           string previousFWVersion = _fileService.PantherStorageHelper.GetLatestFirmwareVersion();           
           var testMode = ((CustomAuthStateProvider)_customAuthStateProvider).IsTestMode();
         
            using HttpClient client = _httpClientFactory.CreateClient();
            try
            {
                // Requests over two seconds time out, and the timeout exception lands in the empty
                // catch, so the method returns false.
                client.Timeout = TimeSpan.FromSeconds(2);
                var CancelToken = new CancellationTokenSource();
                Uri url = new($"https://service.example/api/GascheckFirmwares/{previousFWVersion}/{testMode.ToString()}");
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
                        PantherFirmwareModel NewCalibration = JsonConvert.DeserializeObject<PantherFirmwareModel>(Content);                     
                        if (NewCalibration != null)
                        {
                            if (await _fileService.PantherStorageHelper.SaveFirmwareFile(NewCalibration.FirmwareFile, NewCalibration.FirmwareVersion))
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
