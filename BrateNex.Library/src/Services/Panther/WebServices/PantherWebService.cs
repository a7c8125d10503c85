/*
 * Bundles the Panther web services behind IPantherWebService, building one gas table, firmware and
 * registration service per instance from the injected HTTP factory. The gas table service also
 * gets the database repository and the auth provider. The firmware service gets the auth provider
 * and file service, and the registration service gets only the file service.
 */
using BrateNex.Database;
using BrateNex.FileStorage;
using Microsoft.AspNetCore.Components.Authorization;


namespace BrateNex.Library.Services.Panther.WebServices
{
    public class PantherWebService : IPantherWebService
    {
        public GastableWebService GastableWebService { get; }
        public FirmwareWebService FirmwareWebService { get; }
        public InstrumentRegistrationWebService InstrumentRegistrationWebService { get; }
        public PantherWebService(IHttpClientFactory httpClientFactory, AuthenticationStateProvider authentication, ISQLCytaRenRepo dbContext, IFileService fileService)
        {
            GastableWebService = new GastableWebService(httpClientFactory, authentication, dbContext);
            FirmwareWebService = new FirmwareWebService(httpClientFactory, authentication, fileService);
            InstrumentRegistrationWebService = new InstrumentRegistrationWebService(httpClientFactory, fileService);
        }
    }
}
