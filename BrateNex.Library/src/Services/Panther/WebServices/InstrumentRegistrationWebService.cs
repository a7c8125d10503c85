/*
 * Registers an instrument by posting its InstrumentsInfo as JSON to a web service, and reports
 * whether the service answered 201 Created.
 */
using BrateNex.ClassLibrary.InstrumentModels;
using BrateNex.FileStorage;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Json;

namespace BrateNex.Library.Services.Panther.WebServices
{
    public class InstrumentRegistrationWebService(IHttpClientFactory httpClientFactory, IFileService fileService)
    {
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly IFileService _fileService = fileService;

        public async Task<bool> PostInstrumentInfo(InstrumentsInfo instrumentInfo)
        {
            using var client = _httpClientFactory.CreateClient();
            try
            {
                // The two-second timeout applies to the post, and the inner handler catches a
                // timeout or network error and returns false.
                client.Timeout = TimeSpan.FromSeconds(2);

                var CancelToken = new CancellationTokenSource();
                var instrumentPostUrl = new Uri("https://service.example/api/Instruments");

                try
                {
                    HttpResponseMessage response = await client.PostAsJsonAsync("https://service.example/api/Instruments", instrumentInfo);
                    // Only 201 counts as success; any other status, including 200, returns false.
                    // The body is parsed but not kept, so if parsing throws, the method returns
                    // false even after a 201.
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        var _ = JsonConvert.DeserializeObject<InstrumentsInfo>(await response.Content.ReadAsStringAsync());

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
