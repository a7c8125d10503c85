/*
 * Groups the ConnectION web services behind IIONConnectWebService. The constructor builds one
 * FirmwareWebService from the injected HTTP factory, auth provider and file service, and exposes
 * it read-only.
 */
using BrateNex.FileStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;

namespace BrateNex.Library.Services.ION_Connect
{
    public class IONConnectWebService : IIONConnectWebService
    {
        public FirmwareWebService FirmwareWebService { get; }
        public IONConnectWebService(IHttpClientFactory httpClientFactory, AuthenticationStateProvider authentication, IFileService fileService)
        {
            FirmwareWebService = new FirmwareWebService(httpClientFactory, authentication, fileService);
        }
    }
}
