/*
 * Per-process row giving LL and Tiger totals side by side.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class LampsWIPTableModel
{
    public string Process { get; set; }

    public int LLTotal { get; set; }

    public int TigerTotal { get; set; }
}
