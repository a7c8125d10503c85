/*
 * Holds the enums used for Panther instruments: calibration status, link source, reply formats,
 * instrument kinds, calibration types and the command set. Most members take their value from
 * their position. Adding or reordering members therefore shifts the number of every member after
 * them, and any integer already stored or cast would then name a different member.
 */
namespace BrateNex.ClassLibrary.InstrumentModels.Panther;

/// <summary>
/// Positional: VALID 0, REMINDER 1, EXPIRED 2, so default(CalStatus) is VALID.
/// </summary>
public enum CalStatus
{
	VALID,
	REMINDER,
	EXPIRED
}

/// <summary>
/// A static holder only, so the nested enums are reached as PantherEnums.CommsSource,
/// PantherEnums.Instrument and so on.
/// </summary>
public static class PantherEnums
{
	public enum CommsSource
	{
		USB = 0,
		BLE,
	}

	/// <summary>
	/// Numbered by position (ACK 0, CRCERR 1, ABORT 2, NACK 3), which differs from
	/// JALREVO_RESPONSE.
	/// </summary>
	public enum ResponseFormat
	{
		ACK = 0,
		CRCERR,
		ABORT,
		NACK,
		/// <summary>
		/// OK, Acknowledge and None continue the positional numbering as 4, 5 and 6.
		/// </summary>
		OK,
		Acknowledge,
		None,
	}
	/// <summary>
	/// Positional: PANTHER 0, JALREVO 1, CONNECTION 2, JALREVO_SENSORMODULE 3.
	/// </summary>
	public enum Instrument
	{
		PANTHER,
		JALREVO,
		CONNECTION,
		JALREVO_SENSORMODULE
	}

	public enum PantherCalType
	{
		LEAK,
		CONCENTRATION
	}

	/// <summary>
	/// Numbered by position, with ISL_USBCONN as 0. The text-named commands after ISL_DISCUSB
	/// continue the same count, so inserting an ISL_ member shifts their integer values too.
	/// </summary>
	public enum InstrumentCommand
	{
		ISL_USBCONN,
		ISL_BLECONN,
		ISL_IDTFY,
		ISL_MDATABLE,
		ISL_MDATABLECPLT,
		ISL_MDATAUSB,
		ISL_MDATAUSBCPLT,
		ISL_FACTORIOSETIO,
		ISL_SETK8MOSS,
		ISL_TOTALRECALL,
		ISL_DIMDATALOGSDIOLCH,

		ISL_SCFG,
		ISL_SCFGFS,
		ISL_SCFGCPLT,
		ISL_RCFG,
		ISL_RCFGCPLT,
		ISL_DEVNAME,
		ISL_RGTGE,
		ISL_RGTCPLT,
		ISL_RGTFN,

		ISL_SGTFN,
		ISL_SGTGE,
		ISL_SGTCPLT,
		ISL_RFCAL,
		ISL_RFCALCPLT,
		ISL_SFCALFS,
		ISL_SFCAL,
		ISL_SFCALCPLT,

		ISL_RCAL,
		ISL_RCALCPLT,
		ISL_SCALFS,
		ISL_SCAL,
		ISL_SCALCPLT,
		ISL_DCAL,

		ISL_UKWN,
		ISL_BOOT,

		ISL_SFDTS,
		ISL_SFPKT,
		ISL_SFCPLT,
		ISL_SBEM,

		ISL_DCNT,
		ISL_SLISE,
		ISL_RLISE,

		ISL_SSIMGDTS,
		ISL_SSIMG,
		ISL_SSIMGCPLT,
		ISL_RUSSELLBRAND,
		ISL_LOCK,
		ISL_UNLOCK,
		ISL_RLOCK,

		ISL_RDLOGS,
		ISL_RDLOGSCPLT,
		ISL_SDLOG,
		ISL_RMDLOGS,
		ISL_SMDLOGS,
		ISL_SMDLOGSCPLT,
		ISL_DDLOGS,
		ISL_DOPER,
		ISL_DZONE,
		ISL_ROPER,
		ISL_RZONE,
		ISL_ROPERCPLT,
		ISL_RZONECPLT,
		ISL_SZONE,
		ISL_SOPER,
		ISL_EXFLER,
		ISL_RLOGS,
		ISL_RLOGSCPLT,
		ISL_RATF,
		ISL_RATFCPLT,

		ISL_CLKSYNC,
		ISL_BATMEMUPD,

		ISL_BLEUPD,

		ISL_DISCUSB,

		// Names sent and parsed as text by the USB/BLE protocol and the pages.
		GetCircuitBoard,
		GetClientCommand,
		GetHostCommand,
		HasClientConnected,
		Sync,
		Flush,
		Data,
		Disconnect,
		GET_SERIAL_NUMBER,
		SENDMASTERDATALOGLIST,
		MASTERDATALOGLIST,
		SENDMASTERDATALOGPACKET,
		ENDMASTERDATALOGPACKET,
		SENDCONFIG,
		SENDJSONFILE,
		ENDJSONFILE,
		SENDFACTORYCAL,
		SENDFACTORYCALPACKET,
		ENDFACTORYCAL,
		SENDCALIBRATIONINFO,
		SENDCALINFOPACKET,
		ENDCALINFOPACKET,
		SENDACTIVEFILE,
		SENDACTIVEFILES,
		ENDACTIVEFILES,
		SENDDEVICELOGS,
		ENDDEVICELOGS,
		SENDOPERATORS,
		SENDJSONOPERATORSFILE,
		ENDJSONOPERATORSFILE,
		SENDZONES,
		SENDJSONZONESFILE,
		ENDJSONZONESFILE,
		SETINSTRUMENTTIME,
		SENDDATA,
		DownloadStart,
		DownloadStop,
		DeleteDatalog,
		EraseAllDatalog,
		SavePantherSettings,
		SendPantherSettings,
		CompleteSettingsDownload,
		AddNewOperator,
		DeleteOperator,
		AddWorkObject,
		DeleteWorkObject,
		SetCustomInstrumentName,
		SEND_CAL_FILE_SIZE,
		SEND_CAL_FILE_DATA,
		SEND_CAL_FILE_COMPLETE,
		SEND_DELETE_AIR_CAL_COMMAND,
		Send_Custom_Table,
		Send_Gas_Entry,
		Gastable_Done,
		Reboot,
		FirmwareUpdateStart,
		FirmwareUpdate,
		FirmwareUpdateComplete,
	}

}
