/*
 * Names which endpoint is active: none, JALREVO or the sensor module.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public enum ACTIVECONNECTION
	{
        NONE,
		JALREVO,
		SENSOR_MODULE
	}

}
