namespace BrateNex.ClassLibrary.InstrumentModels
{
    /// <summary>
    /// The instrument registration that InstrumentRegistrationWebService posts.
    /// </summary>
    public class InstrumentsInfo
    {
    }
}
