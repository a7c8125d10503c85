/*
 * Parent of a cycle's datalog rows, holding start and end times and a serial number; Datalogs
 * starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace BrateNex.ClassLibrary.InstrumentModels.Jalrevo
{
	public class BenzeneCycleHeader
	{
		public int Id { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public string SerialNo { get; set; }

		public List<BenzeneCycleDatalog> Datalogs { get; set; } = new();		
	}
}
