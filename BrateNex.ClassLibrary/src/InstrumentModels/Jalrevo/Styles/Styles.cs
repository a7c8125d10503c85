namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo.Styles
{
	// No styles exist yet. Possibly will not be required



}
