/*
 * Holds one Panther connection's state: connection type, model, metadata, serial number, available
 * datalogs, and lock and sync flags.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BrateNex.Connectivity.Models.Panther
{
    public class PantherConnectionData
    {
        public ConnectionType ConnectionType { get; set; }

        public InstrumentModel InstrumentModel { get; set; }

        public PantherMetaData PantherMetaData { get; set; }

        public List<PantherMasterDatalogModel> AvailableDatalogs { get; set; } = new List<PantherMasterDatalogModel>();

        public string SerialNo { get; set; }

        public bool IsLocked { get; set; }

        public bool Syncing { get; set; }

        /// <summary>
        /// Resets only connection type, metadata and serial number; the model, the datalog list and
        /// both flags keep their values.
        /// </summary>
        public void PantherResetInfo()
        {
            ConnectionType = ConnectionType.NOT_CONNECTED;
            PantherMetaData = null;
            SerialNo = String.Empty;
        }
    }
}
