/*
 * Maps a cycle status value to a display string with a switch. Any value without a case, including
 * an undefined integer cast to the enum, falls to the default and yields an empty string.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public static class JalrevoEnumConverter
    {
        public static string ConvertJalrevoCycleStatusToString(JALREVO_CYCLE_STATUS status)
        {
            switch (status)
            {
                case JALREVO_CYCLE_STATUS.INITIALISING:
                    return "Initialising";
                case JALREVO_CYCLE_STATUS.WARMING_COLUMN:
                    return "Warming Column";
                case JALREVO_CYCLE_STATUS.DRAWING_SAMPLE:
                    return "Drawing Sample";
                case JALREVO_CYCLE_STATUS.INJECTING_SAMPLE:
                    return "Injecting Sample";
                case JALREVO_CYCLE_STATUS.SAMPLING:
                    return "Sampling";
                case JALREVO_CYCLE_STATUS.FLUSHING:
                    return "Flushing";
                case JALREVO_CYCLE_STATUS.PREPARING_NEXT_SAMPLE:
                    return "Preparing next sample";
                case JALREVO_CYCLE_STATUS.IDLE:
                    return "Idle";
                case JALREVO_CYCLE_STATUS.START:
                    return "Start";
                case JALREVO_CYCLE_STATUS.RUNNING:
                    return "Running";
                case JALREVO_CYCLE_STATUS.GRAPH_ACQUIRED:
                    return "Graph Acquired";
                case JALREVO_CYCLE_STATUS.DONE:
                    return "Done";
                case JALREVO_CYCLE_STATUS.ERROR:
                    return "Error";
                case JALREVO_CYCLE_STATUS.STANDBY:
                    return "Standby";
                // Because this returns an empty string rather than throwing, a status with no case
                // shows as blank text.
                default:
                    return string.Empty;
            }
        }
    }
}
