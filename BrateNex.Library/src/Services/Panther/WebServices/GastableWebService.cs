/*
 * Fetches the Panther gas table from a web service and upserts it into the local database.
 * GetLatestWebGastable first makes sure the database is initialised, then reads the newest stored
 * table version and sends it with the test-mode flag in the request path. GastableHelper turns the
 * returned CSV file into a table, which is written back into the model as a byte array. The model
 * is then converted to the database format and upserted. The method returns true once the upsert
 * completes.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Database;
using BrateNex.Database.Models.Panther;
using BrateNex.Database.Utilities;
using BrateNex.Library.Auth;
using BrateNex.Library.Helpers.Panther;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;

namespace BrateNex.Library.Services.Panther.WebServices
{
    public class GastableWebService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AuthenticationStateProvider _customAuthStateProvider;
        private readonly ISQLCytaRenRepo _dbContext;
        private GastableHelper GastableHelper;

        public GastableWebService(IHttpClientFactory httpClientFactory, AuthenticationStateProvider authentication, ISQLCytaRenRepo dbContext)
        {
            _httpClientFactory = httpClientFactory;
            _customAuthStateProvider = authentication;
            _dbContext = dbContext;
            // The helper gets the same repository object, so its initialisation and the version
            // lookup work on one database.
            GastableHelper = new GastableHelper(dbContext);
        }

        public async Task<bool> GetLatestWebGastable()
        {
            // Initialisation and the version read run before the try, so their exceptions
            // propagate to the caller.
            await GastableHelper.CheckDatabaseInit();
            var localGastableVersion = await _dbContext.PantherGastable.GetLatestVersionAsync();
            var testMode = ((CustomAuthStateProvider)_customAuthStateProvider).IsTestMode();

            using var client = _httpClientFactory.CreateClient();
            try
            {
                client.Timeout = TimeSpan.FromSeconds(2);
                var CancelToken = new CancellationTokenSource();

                Uri url = new($"https://service.example/api/GascheckGasTable/{localGastableVersion.ToString()}/{testMode.ToString()}");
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
                        var latestGasTable = JsonConvert.DeserializeObject<PantherGastableModel>(Content);

                        // Any exception from the conversion or the upsert reaches the empty catch
                        // and returns false. A failure before UpsertAsync writes nothing to the
                        // database.
                        var dataset = await GastableHelper.ConvertCsvToDataTable(latestGasTable.GasTableFile);
                        latestGasTable.GasTableFile = GastableHelper.ConvertDataSetToByteArray(dataset);

                        PantherGastableDbModel gastableModel = PantherSQLConversionHelper.ConvertPantherGastableToDbFormat(latestGasTable);
                        await _dbContext.PantherGastable.UpsertAsync(gastableModel);


                        return true;
                    }
                }
            }
            catch
            { }
            return false;
        }
    }
}
