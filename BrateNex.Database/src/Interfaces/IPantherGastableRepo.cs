/*
 * Contract for gas tables looked up by a numeric version. GetLatestVersionAsync returns a double
 * but GetAllVersionsAsync returns strings, so callers convert between the two forms.
 */
using BrateNex.Database.Models.Panther;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrateNex.Database.Interfaces;

public interface IPantherGastableRepo
{
    Task<PantherGastableDbModel> GetAsync(double version);

    Task<bool> UpsertAsync(PantherGastableDbModel model);

    Task<double> GetLatestVersionAsync();

    Task<IEnumerable<string>> GetAllVersionsAsync();

    Task<bool> WipeAllGastables();
}
