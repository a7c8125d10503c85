/*
 * Pulls a connected Panther instrument's stored data into local storage and the database, one step
 * at a time. Each step sends a command, gathers the device's data packets in a shared text buffer
 * until they parse, acknowledges each packet, and starts the next step when the device signals the
 * end of the current one. The order is: master datalog list, configuration, factory calibration,
 * calibration info, active files, device logs, operators, zones, and finally setting the
 * instrument clock. Two connection-manager events drive the whole sequence, and the public
 * Progress value rises from 0 to 100 along the way. The last step records the instrument in the
 * database, unsubscribes, and raises PantherSyncedEvent.
 */
using static BrateNex.Connectivity.Helpers.PacketTypes;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Database;
using BrateNex.FileStorage;
using static BrateNex.ClassLibrary.InstrumentModels.Panther.PantherEnums;
using BrateNex.Connectivity.Helpers;
using Newtonsoft.Json.Converters;
using System.Timers;
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Database.Utilities;
using BrateNex.Database.Models.Common;
using System.Globalization;
using System.Text;


namespace BrateNex.Connectivity.Services
{
    /// <summary>
    /// Subscribes to the connection manager as soon as it is built, so create one instance per sync
    /// run and dispose it if the run is abandoned.
    /// </summary>
    public class PantherDeviceSync : IDisposable
    {
        public string ProgressText { get; private set; }
        public double Progress { get; private set; }
        /// <summary>
        /// Buffer shared by every step; chunks are appended until the text parses. Each step's end
        /// handler clears it, so the next step starts with an empty buffer.
        /// </summary>
        private StringBuilder strBuilder = new StringBuilder();
        /// <summary>
        /// Gas name taken from the received configuration; it becomes the instrument's TargetGas at
        /// the end of the sync.
        /// </summary>
        private string _targetGas;
        /// <summary>
        /// Collects the configuration names received during the sync.
        /// </summary>
        private List<string> activeFiles = new List<string>();
        /// <summary>
        /// Calibrations received from the device in this run. It is cleared before calibration info
        /// is requested and compared with the database once the device finishes sending.
        /// </summary>
        private List<PantherCalibrationModel> gcCalList = new List<PantherCalibrationModel>();
        /// <summary>
        /// Holds the active calibration and settings file names; DeviceSyncComplete copies them
        /// into the instrument record.
        /// </summary>
        private PantherActiveFiles PantherActiveFiles = new PantherActiveFiles();
        private readonly ISQLCytaRenRepo _dbContext;
        private readonly IFileService _fileStorage;
        private readonly IConnectionManager _connectionManager;
        /// <summary>
        /// Snapshot of the connected instrument taken in the constructor; most steps use its
        /// SerialNo.
        /// </summary>
        private PantherConnectionData _pantherConnectionData;
        /// <summary>
        /// Becomes true once any master datalog packet has been handled, whether or not it parsed.
        /// It decides between retrying and moving on when the device ends the list.
        /// </summary>
        private bool datalogsRx;
        /// <summary>
        /// Counts re-requests of an empty master datalog list for the lifetime of this instance.
        /// </summary>
        private int datalogsCounter;

        /// <summary>
        /// Stores the services and subscribes both handlers. From then on, device traffic drives
        /// the sync through ResponseReceivedAsync and DataReceivedAsync.
        /// </summary>
        public PantherDeviceSync(IConnectionManager connectionManager, IFileService fileStorage, ISQLCytaRenRepo dbContext) 
        {            
            _connectionManager = connectionManager;
            _dbContext = dbContext;
            _fileStorage = fileStorage;
            _pantherConnectionData = connectionManager.ConnectedPanther;

            _connectionManager.PantherResponseReceivedEvent += new EventHandler<ResponsePacket>(ResponseReceivedAsync);
            _connectionManager.PantherDataReceivedEvent += new EventHandler<ReceivedDataPacket>(DataReceivedAsync);    
        }

        private void ResetTimer()
        {
        }

        /// <summary>
        /// Entry point: resets progress and clears datalogs left over from earlier runs, then asks
        /// for the master datalog list. The rest of the sync runs inside the event handlers, not in
        /// this method.
        /// </summary>
        public async Task StartSynchronisation()
        {
            Progress = 0;
            if (_connectionManager.ConnectedPanther.AvailableDatalogs.Any())
            {
                _connectionManager.ConnectedPanther.AvailableDatalogs.Clear();
            }
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDMASTERDATALOGLIST });
        }


        #region PACKET RECEPTION

        /// <summary>
        /// Adds one chunk of a master datalog entry to the buffer and tries to read it as JSON.
        /// While the entry is incomplete, parsing throws, the buffer is kept, and the next chunk is
        /// appended to it. The device is acknowledged in every case.
        /// </summary>
        private async Task MasterDatalogPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            PantherMasterDatalogModel mdlObj = new PantherMasterDatalogModel();
            try
            {
                mdlObj = await strBuilder.ToString().ToObjectAsync<PantherMasterDatalogModel>();
                if (mdlObj.GetType() == typeof(PantherMasterDatalogModel))
                {
                    // Device times arrive as ddMMyyyyHHmmss and are rewritten in en-GB "G" form
                    // (dd/MM/yyyy HH:mm:ss). The stored-datalog lookup below uses the rewritten
                    // value.
                    DateTime stime = ConvertStringToDateTime(mdlObj.StartTime);
                    mdlObj.StartTime = stime.ToString("G", CultureInfo.CreateSpecificCulture("en-GB"));
                    DateTime etime = ConvertStringToDateTime(mdlObj.EndTime);
                    mdlObj.EndTime = etime.ToString("G", CultureInfo.CreateSpecificCulture("en-GB"));

                    mdlObj.Average = mdlObj.Average;
                    mdlObj.PeakReading = mdlObj.PeakReading;

                    // A datalog already stored for this serial number and start time is skipped,
                    // so AvailableDatalogs only lists datalogs not yet stored.
                    var _datalogModel = await _fileStorage.PantherStorageHelper.LoadPantherMasterDatalog(_connectionManager.ConnectedPanther.SerialNo, mdlObj.StartTime);
                    if (_datalogModel == null)
                    {
                        _connectionManager.ConnectedPanther.AvailableDatalogs.Add(mdlObj);
                    }
                    // Cleared only after a successful parse, so each JSON entry is read from an
                    // empty buffer.
                    strBuilder.Clear();
                }                
            }
            catch(Exception ex)
            {}
            // Set even when parsing failed, so an end-of-list response after any packet moves on
            // to the configuration step.
            datalogsRx = true;
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.MASTERDATALOGLIST, Response = ResponseFormat.OK });
            ResetTimer();
        }

        #endregion


        #region PACKET RESPONSE

        /// <summary>
        /// Ends the datalog step: sets progress to 20 and requests the device configuration.
        /// </summary>
        private async Task MasterDatalogsSentComplete()
        {
            strBuilder.Clear();
            Progress = 20;
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDCONFIG });
            ResetTimer();
        }

        #endregion

        #region PACKET RECEPTION

        /// <summary>
        /// Builds the settings JSON from packets the same way as the datalog step. Once it parses,
        /// it saves the settings file under the serial number and records the config name and
        /// target gas.
        /// </summary>
        private async Task DeviceConfigurationPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            try
            {
                PantherSettings settingsObj = await strBuilder.ToString().ToObjectAsync<PantherSettings>();
                if (settingsObj != null && settingsObj.GetType() == typeof(PantherSettings))
                {
                    await _fileStorage.PantherStorageHelper.SavePantherSettings(settingsObj, _pantherConnectionData.SerialNo);
                    activeFiles.Add(settingsObj.ConfigName);
                    // This assumes DetectGas is present in the received settings; a null DetectGas
                    // throws here, before the buffer is cleared.
                    _targetGas = settingsObj.DetectGas.GasName;
                    strBuilder.Clear();
                }
            }
            catch (Exception ex)
            {}
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDCONFIG, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Runs on ENDJSONFILE: sets progress to 40 and requests the factory calibration.
        /// </summary>
        private async Task DeviceConfigurationSentComplete()
        {
            strBuilder.Clear();
            Progress = 40;
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDFACTORYCAL });
            ResetTimer();
        }

        #endregion

        #region PACKET RECEPTION

        /// <summary>
        /// Collects factory calibration chunks and saves the calibration to file storage once the
        /// buffer parses.
        /// </summary>
        private async Task FactoryCalibrationReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            PantherFactoryCalibration facCalObj = new PantherFactoryCalibration();
            try
            {
                facCalObj = await strBuilder.ToString().ToObjectAsync<PantherFactoryCalibration>();
                if (facCalObj != null && facCalObj.GetType() == typeof(PantherFactoryCalibration))
                {
                    await _fileStorage.PantherStorageHelper.SavePantherFactoryCalibration(facCalObj, _pantherConnectionData.SerialNo);
                    strBuilder.Clear();
                }
            }
            catch(Exception ex)
            {}
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDFACTORYCAL, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Clears gcCalList before requesting calibration info, so the later database comparison
        /// only sees calibrations sent in this run.
        /// </summary>
        private async Task FactoryCalibrationSentComplete()
        {
            strBuilder.Clear();
            Progress = 50;
            gcCalList.Clear();
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDCALIBRATIONINFO });
            ResetTimer();
        }

        #endregion

        #region PACKET RECEPTION

        /// <summary>
        /// Each calibration that parses is added to gcCalList. If the database has no entry with
        /// its name for this serial number, it is also inserted right away.
        /// </summary>
        private async Task CalibrationInfoPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            try
            {
                PantherCalibrationModel calObj = await strBuilder.ToString().ToObjectAsync<PantherCalibrationModel>();
                if (calObj != null && calObj.GetType() == typeof(PantherCalibrationModel))
                {
                    gcCalList.Add(calObj);

                    // Returns a flag that says whether a calibration with this name already exists
                    // for this instrument.
                    var dbCal = _dbContext.PantherCalibration.CheckForExistingGascheckCalibrationFile(calObj.CalibrationName,_pantherConnectionData.SerialNo);
                    if (!dbCal)
                    {
                        var _dbCal = PantherSQLConversionHelper.ConvertPantherCalibrationToDbFormat(calObj ,_pantherConnectionData.SerialNo ,true);
                        if (_dbCal != null)
                            await _dbContext.PantherCalibration.UpsertAsync(_dbCal);
                    }
                    strBuilder.Clear();
                }
            }
            catch(Exception ex)
            {}
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDCALIBRATIONINFO, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// The database update must run before the buffer is cleared and the next step starts,
        /// because it relies on gcCalList being complete.
        /// </summary>
        private async Task CalibrationInfoSentComplete()
        {
            await UpdateCalibrationDb();
            strBuilder.Clear();
            Progress = 60;
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDACTIVEFILE });
            ResetTimer();
        }

        /// <summary>
        /// Brings the database in line with the device's calibrations, matched by name. Example:
        /// device {A,B}, database {A,C}: A is overwritten and keeps its database Id, C is marked as
        /// no longer saved on the instrument, and B is inserted. A calibration already inserted
        /// during reception is found in the database list and updated by Id.
        /// </summary>
        private async Task UpdateCalibrationDb()
        {
            var dbCals = await _dbContext.PantherCalibration.GetAllGascheckCalibrations(_pantherConnectionData.SerialNo);

            if(dbCals.Any())
            {
                foreach(var _dbCal in dbCals)
                {
                    foreach(var _cal in gcCalList)
                    {
                        if(_cal.CalibrationName == _dbCal.CalibrationName)
                        {
                            // Reusing the existing Id makes the upsert replace the row rather than
                            // add a second one with the same name.
                            var _ncal = PantherSQLConversionHelper.ConvertPantherCalibrationToDbFormat(_cal, _pantherConnectionData.SerialNo, true);
                            _ncal.Id = _dbCal.Id;
                            await _dbContext.PantherCalibration.UpsertAsync(_ncal);
                        }
                    }

                    // Database calibrations the device did not send are kept but flagged with
                    // SavedOnInstrument set to false.
                    if(!gcCalList.Exists(x=>x.CalibrationName == _dbCal.CalibrationName))
                    {
                        _dbCal.SavedOnInstrument = false;
                        await _dbContext.PantherCalibration.UpsertAsync(_dbCal);
                    }
                }
            }

            // dbCals was fetched before the loops above, so this only covers names that were
            // absent when the update began.
            foreach(var _cal in gcCalList)
            {
                if(!dbCals.Exists(x=>x.CalibrationName == _cal.CalibrationName))
                {
                    var _dbCal = PantherSQLConversionHelper.ConvertPantherCalibrationToDbFormat(_cal, _pantherConnectionData.SerialNo, true);
                    await _dbContext.PantherCalibration.UpsertAsync(_dbCal);
                }
            }            
        }

        #endregion

        #region PACKET RECEPTION        

        /// <summary>
        /// Once the active-files JSON parses, it copies the calibration and settings file names
        /// into the shared record, updates the lock flag on the connection data, and saves the
        /// record. The buffer is cleared by ActiveFilesSentComplete, not here.
        /// </summary>
        private async Task ActiveFilesReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            try
            {
                var afModel = await strBuilder.ToString().ToObjectAsync<PantherActiveFiles>();
                if (afModel != null && afModel.GetType() == typeof(PantherActiveFiles))
                {
                    PantherActiveFiles.CalFN = afModel.CalFN;
                    PantherActiveFiles.SettingsFN = afModel.SettingsFN;
                    _pantherConnectionData.IsLocked = afModel.IsLocked;
                    await _fileStorage.PantherStorageHelper.SavePantherActiveFiles(PantherActiveFiles,_pantherConnectionData.SerialNo);
                }
            }
            catch(Exception ex)
            {}
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDACTIVEFILE, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Clears the active-files text, sets progress to 70, and requests the device logs.
        /// </summary>
        private async Task ActiveFilesSentComplete()
        {
            strBuilder.Clear();            
            Progress = 70;
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDDEVICELOGS });
            ResetTimer();
        }

        #endregion

        #region PACKET RECEPTION   
        /// <summary>
        /// Log chunks are only buffered and acknowledged; they are parsed once the device signals
        /// ENDDEVICELOGS.
        /// </summary>
        private async Task DeviceLogsPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDDEVICELOGS, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Splits the buffered logs into entries separated by ';', each holding
        /// "hexCode,ddMMyyyyHHmmss". Example: "1A,..." gives LogInfo 26. An entry that fails to
        /// split or parse is skipped on its own without stopping the others.
        /// </summary>
        private async Task DeviceLogsSentComplete()
        {
            Progress = 80;
            string[] rawLogs = strBuilder.ToString().Split(';');
            List<PantherLogEntry> logs = new List<PantherLogEntry>();
            foreach (var log in rawLogs)
            {
                if (!string.IsNullOrEmpty(log))
                {
                    try
                    {
                        string[] slog = log.Split(',');
                        PantherLogEntry _log = new PantherLogEntry 
                        {
                        LogInfo = Convert.ToInt32(slog[0], 16),
                        TimeStamp = DateTime.ParseExact(slog[1], "ddMMyyyyHHmmss", new CultureInfo("en-GB"))
                        };
                        logs.Add(_log);
                    }
                    catch (Exception ex)
                    { }
                }
            }
            
            strBuilder.Clear();
            // Operators are requested next whether or not any log entries parsed.
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDOPERATORS });
            ResetTimer();
        }
        #endregion

        #region PACKET RECEPTION

        /// <summary>
        /// Like the device logs, operator chunks are only buffered here and parsed in
        /// OperatorsSentComplete.
        /// </summary>
        private async Task OperatorsPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDOPERATORS, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Parses the whole operators buffer at once and saves only the operator names. Nothing is
        /// written when the list is empty or the text does not parse.
        /// </summary>
        private async Task OperatorsSentComplete()
        {
            try
            {
                PantherOperatorsModel opObj = await strBuilder.ToString().ToObjectAsync<PantherOperatorsModel>();
                if (opObj != null && opObj.GetType() == typeof(PantherOperatorsModel))
                {
                    if (opObj.Operators.Any())
                    {
                        List<string> _opNames = new List<string>();
                        foreach (var op in opObj.Operators)
                        {
                            _opNames.Add(op.Name);
                        }
                        await _fileStorage.PantherStorageHelper.SavePantherOperators(_opNames, _pantherConnectionData.SerialNo);
                    }
                }
            }
            catch (Exception ex)
            { }

            strBuilder.Clear();
            await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDZONES });
            ResetTimer();
        }


        #endregion

        #region PACKET RECEPTION
        /// <summary>
        /// Zones are parsed after each chunk, unlike operators. The buffer is not cleared on
        /// success and is reset in ZonesSentComplete.
        /// </summary>
        private async Task ZonesPacketReceived(ReceivedDataPacket dataPacket)
        {
            strBuilder.Append(dataPacket.DataPacket.Data);
            try
            {
                ZonesModel zoneObj = await strBuilder.ToString().ToObjectAsync<ZonesModel>();
                if (zoneObj != null && zoneObj.GetType() == typeof(ZonesModel))
                {
                    // Only zone names are saved, through the work-object save method, and nothing
                    // is written for an empty list.
                    if (zoneObj.Zones.Any())
                    {
                        List<string> _zoneNames = new List<string>();
                        foreach (var zn in zoneObj.Zones)
                        {
                            _zoneNames
                                .Add(zn.Name);
                        }
                        await _fileStorage.PantherStorageHelper.SavePantherWorkObjs(_zoneNames, _pantherConnectionData.SerialNo);
                    }
                }
            }
            catch (Exception ex)
            {}
            await _connectionManager.WriteResponseToPanther(new ResponsePacketFormat { Command = InstrumentCommand.SENDZONES, Response = ResponseFormat.OK });
            ResetTimer();
        }
        #endregion

        #region PACKET RESPONSE

        /// <summary>
        /// Sets progress to 90 and sends the host's local time as "dd-MM-yyyy HH:mm:ss" in a data
        /// packet. The device's SENDDATA response to it finishes the sync.
        /// </summary>
        private async Task ZonesSentComplete()
        {
            strBuilder.Clear();            
            Progress = 90;
            await _connectionManager.WriteDataToPanther(new DataPacketFormat
            {
                Command = InstrumentCommand.SETINSTRUMENTTIME,
                Data = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
            });
            ResetTimer();
        }

        #endregion
        #region PACKET RESPONSE

        /// <summary>
        /// Writes or updates the instrument record from the connection metadata and the values
        /// gathered during the sync. Any failure in building or saving it is ignored, so the
        /// handlers are still removed and PantherSyncedEvent is still raised.
        /// </summary>
        private async Task DeviceSyncComplete()
        {
            Progress = 100;
            try
            {
                InstrumentDbModel dbInstrumentModel = new InstrumentDbModel 
                {
                    InstrumentType = "Panther",
                    SerialNumber = _pantherConnectionData.SerialNo,
                    CustomName = _pantherConnectionData.PantherMetaData.MetaName
                };
                // TryParse uses the current culture. A version string that does not parse leaves
                // the field at its default, so "1.5" becomes 1.5 only where '.' is the decimal
                // separator.
                if (double.TryParse(_pantherConnectionData.PantherMetaData.GastableVersion, out double _gsTableVersion))
                {
                    dbInstrumentModel.GastableVersion = _gsTableVersion;
                }
                if (double.TryParse(_pantherConnectionData.PantherMetaData.FirmwareVersion, out double _firmwareVer))
                {
                    dbInstrumentModel.FirmwareVersion = _firmwareVer;
                }
                // Empty or missing file names and gas are not copied, so those fields keep their
                // defaults in the record.
                if (!string.IsNullOrEmpty(PantherActiveFiles.CalFN))
                {
                    dbInstrumentModel.ActiveCalibration = PantherActiveFiles.CalFN;
                }
                if (!string.IsNullOrEmpty(PantherActiveFiles.SettingsFN))
                {
                    dbInstrumentModel.ActiveConfig = PantherActiveFiles.SettingsFN;
                }
                if (!string.IsNullOrEmpty(_targetGas))
                {
                    dbInstrumentModel.TargetGas = _targetGas;
                }
                await _dbContext.Instruments.UpsertAsync(dbInstrumentModel);
            }
            catch
            {}

            // Delegates built on the same instance and method compare equal, so these removals
            // detach the handlers added in the constructor.
            _connectionManager.PantherResponseReceivedEvent -= new EventHandler<ResponsePacket>(ResponseReceivedAsync);
            _connectionManager.PantherDataReceivedEvent -= new EventHandler<ReceivedDataPacket>(DataReceivedAsync);
            PantherSyncedEvent?.Invoke(this, _pantherConnectionData);
        }
        #endregion        

        #region PACKET HANDLER

        /// <summary>
        /// This function checks if the device has received the packet.
        /// The response will be fired after successful packet transmission
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="responsePacket"></param>
        private async void ResponseReceivedAsync(object sender, ResponsePacket responsePacket)
        {            
            // Handles acknowledgements and end-of-stream markers from the device and moves the
            // sync to its next step. Commands that do not map to a known enum value, or are not
            // listed below, are ignored.
            if (Enum.TryParse(responsePacket.Cmd, out InstrumentCommand _cmd))
            {
                switch (_cmd)
                {
                    case InstrumentCommand.ENDMASTERDATALOGPACKET:
                        // When the device ends the list before any datalog packet was handled, the
                        // list is requested again up to five times (counter 1 to 5). On the sixth
                        // empty end, the sync moves on without datalogs.
                        if (datalogsRx == false)
                        {
                            if (datalogsCounter < 5)
                            {
                                datalogsCounter++;
                                await _connectionManager.WriteCommandToPanther(new CommandPacketFormat() { Command = InstrumentCommand.SENDMASTERDATALOGLIST });
                            }
                            else
                            {
                                await MasterDatalogsSentComplete();
                            }
                        }
                        else
                        {
                            await MasterDatalogsSentComplete();
                        }
                        break;
                    case InstrumentCommand.ENDJSONFILE:
                        await DeviceConfigurationSentComplete();
                        break;
                    case InstrumentCommand.ENDCALINFOPACKET:
                        await CalibrationInfoSentComplete();
                        break;
                    case InstrumentCommand.ENDDEVICELOGS:
                        await DeviceLogsSentComplete();
                        break;
                    // SENDDATA is the device's answer to the time-setting packet sent in
                    // ZonesSentComplete.
                    case InstrumentCommand.SENDDATA:
                        await DeviceSyncComplete();
                        break;
                    case InstrumentCommand.ENDJSONOPERATORSFILE:
                        await OperatorsSentComplete();
                        break;
                    case InstrumentCommand.ENDJSONZONESFILE:
                        await ZonesSentComplete();
                        break;
                    case InstrumentCommand.ENDFACTORYCAL:
                        await FactoryCalibrationSentComplete();
                        break;
                    case InstrumentCommand.ENDACTIVEFILES:
                        await ActiveFilesSentComplete();
                        break;
                }
            }
        }

        
        
        /// <summary>
        /// This function checks if the device has sent a new packet over. 
        /// Checks weather it is an information packet or response to outgoing packet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataPacket"></param>
        private async void DataReceivedAsync(object sender, ReceivedDataPacket dataPacket)
        {
            // Sends each incoming data packet to the step that collects it, based on its command.
            // Packets with an unknown command are dropped.
            if (Enum.TryParse(dataPacket.DataPacket.Cmd, out InstrumentCommand _cmd))
            {
                switch (_cmd)
                {
                    // An empty datalog packet also marks the end of the list. In that case it goes
                    // straight to the configuration step without using the retry count.
                    case InstrumentCommand.SENDMASTERDATALOGPACKET:
                        // End packet checking
                        if (string.IsNullOrEmpty(dataPacket.DataPacket.Data))
                        {
                            await MasterDatalogsSentComplete();
                        }
                        else
                        {
                            await MasterDatalogPacketReceived(dataPacket);
                        }
                        break;
                    case InstrumentCommand.SENDJSONFILE:
                        await DeviceConfigurationPacketReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDFACTORYCALPACKET:
                        await FactoryCalibrationReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDCALINFOPACKET:
                        await CalibrationInfoPacketReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDACTIVEFILES:
                        await ActiveFilesReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDDEVICELOGS:
                        await DeviceLogsPacketReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDJSONOPERATORSFILE:
                        await OperatorsPacketReceived(dataPacket);
                        break;
                    case InstrumentCommand.SENDJSONZONESFILE:
                        await ZonesPacketReceived(dataPacket);
                        break;
                }
            }
        }
        #endregion


        public event EventHandler<string> PantherSyncUpdateEvent;
        public event EventHandler<PantherConnectionData> PantherSyncedEvent;

        #region HELPERS

        /// <summary>
        /// Reads fixed positions: day 0-1, month 2-3, year 4-7, hour 8-9, minute 10-11, second
        /// 12-13. A shorter or non-numeric string throws, and the DateTime constructor throws on
        /// out-of-range parts; callers catch both inside their try blocks.
        /// </summary>
        private DateTime ConvertStringToDateTime(string dateStr)
        {
            short date = Convert.ToInt16(dateStr.Substring(0, 2));
            short month = Convert.ToInt16(dateStr.Substring(2, 2));
            short year = Convert.ToInt16(dateStr.Substring(4, 4));

            short hours = Convert.ToInt16(dateStr.Substring(8, 2));
            short mins = Convert.ToInt16(dateStr.Substring(10, 2));
            short sec = Convert.ToInt16(dateStr.Substring(12, 2));

            return new DateTime(year, month, date, hours, mins, sec);
        }

        #endregion

        #region DISPOSE

        private bool _disposedValue = false;

        /// <summary>
        /// Removes both handlers once; later calls do nothing. Removing handlers that
        /// DeviceSyncComplete already removed has no effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {                
                _connectionManager.PantherResponseReceivedEvent -= new EventHandler<ResponsePacket>(ResponseReceivedAsync);
                _connectionManager.PantherDataReceivedEvent -= new EventHandler<ReceivedDataPacket>(DataReceivedAsync);                
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Public disposal path. It suppresses finalization because cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
