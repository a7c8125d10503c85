/*
 * Holds one timestamped pair of PID millivolt readings, linked to its parent BenzeneCycleHeader by
 * id and by navigation property.
 */
using System;

namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
    public class BenzeneCycleDatalog
    {
		public int Id { get; set; }
		public DateTime TimeStamp { get; set; }

		// PID values 
		public float PID1_mV { get; set; }
		public float PID2_mV { get; set; }

		// foreign key
		public int BenzeneCycleHeaderId { get; set; }
		public BenzeneCycleHeader BenzeneCycleHeader { get; set; }
	}
}
