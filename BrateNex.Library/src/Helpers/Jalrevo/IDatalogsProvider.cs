/*
 * Exposes a read-only list of DatalogChartModel items through a single GetData method.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using System.ComponentModel.DataAnnotations;

namespace BrateNex.Library.Helpers.Jalrevo
{
    public interface IDatalogsProvider
    {
        IReadOnlyList<DatalogChartModel> GetData();
    }
}
