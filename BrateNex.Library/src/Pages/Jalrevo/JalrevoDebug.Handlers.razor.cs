/*
 * Runs the debug page for a Jalrevo sensor module: connection handling, one-second polling, live
 * chart data and cycle recording. On initialization it builds 24 hourly selection entries for
 * today, creates a stopped one-second timer and subscribes four handlers to the connection
 * manager, and a successful connection then starts the timer, whose ticks send a firmware-packet
 * request while connected. Incoming data packets are routed by command: a one-byte acknowledge
 * packet updates the cycle status, drives recording and appends one point to every chart
 * collection, while a firmware data packet is decoded into the page's rounded sensor fields and
 * acknowledged. Recording shares ActiveSensorModuleDatalog: START creates a header, RUNNING
 * appends PID readings, and DONE stamps its end time and upserts it once per header. Dispose
 * removes the same four handlers and disposes the timer.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI;
using BrateNex.Connectivity.Services.Jalrevo;
using BrateNex.Database;
using BrateNex.FileStorage;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Collections.ObjectModel;
using System.Security.Principal;
using System.Timers;

namespace BrateNex.Library.Pages.Jalrevo
{
    public partial class JalrevoDebug : ComponentBase, IDisposable
    {
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private ISQLCytaRenRepo dbContext { get; set; }
        [Inject] private IAppSettingsStorageHelper settingsHelper { get; set; }
        [Inject] private PageNavigationService pageNavService { get; set; }
        [Inject] private IJalrevoConnectionManager connectionManager { get; set; }
        [Inject] private IDialogService dialogService { get; set; }
        /// <summary>
        /// Set from each acknowledge packet, and shows "Unknown" whenever the payload is not
        /// exactly one byte.
        /// </summary>
        private string CycleStatusText = string.Empty;
        /// <summary>
        /// Clock time as "HH:mm:ss", set after a successful connect and again by ResetUI.
        /// </summary>
        private string StartTime = string.Empty;

        //Data logging variables
        private List<DatalogSelectionModel> DatalogHourSelection = new List<DatalogSelectionModel>();
        /// <summary>
        /// Hour whose minute readings were generated last, and replaced whenever an hour checkbox
        /// changes.
        /// </summary>
        private DatalogSelectionModel SelectedHourDatalog = new DatalogSelectionModel();
        private DatalogReadingModel SelectedDatalog = new DatalogReadingModel();
        /// <summary>
        /// Datalogs the user has checked: checking appends a record, unchecking removes it, and
        /// ClearAllSelectedDatalogs empties the list.
        /// </summary>
        private List<DatalogReadingModel> ChartMaster = new List<DatalogReadingModel>();
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        int selectedRowNumber = -1;
        /// <summary>
        /// Set back to -1 each time a new hour's minute readings are generated, so a selection from
        /// the previous hour does not carry over.
        /// </summary>
        int selectedDatalogsRowNumber = -1; //Selected Datalogs tab
        private readonly Random _random = new Random();

        //Chart Models
        private ObservableCollection<ColumnChartModel> ColumnChartModels = new ObservableCollection<ColumnChartModel>();
        private ObservableCollection<FlowChartModel> FlowChartModels = new ObservableCollection<FlowChartModel>();
        private ObservableCollection<MotorChartModel> MotorChartModels = new ObservableCollection<MotorChartModel>();
        private ObservableCollection<PIDChartModels> PIDChartModels = new ObservableCollection<PIDChartModels>();
        private ObservableCollection<PressureChartModel> PressureChartModels = new ObservableCollection<PressureChartModel>();
        private ObservableCollection<PumpChartModel> PumpChartModels = new ObservableCollection<PumpChartModel>();
        private int ChartFontSize = 15;
        /// <summary>
        /// Serial number received in the connected event, and copied into each cycle header created
        /// at START.
        /// </summary>
        private string _sensorModuleSerialNo = string.Empty;
        private string _jalrevoSerialNo = string.Empty;

        //Tracker
        private BenzeneCycleHeader ActiveSensorModuleDatalog = new BenzeneCycleHeader();

        /// <summary>
        /// The timer is created before the handlers subscribe because the connected handler starts
        /// it, and StartDataTimer needs the timer to exist.
        /// </summary>
        protected override void OnInitialized()
        {
            pageNavService.PageTitle = "Jalrevo Debug";
            GenerateDummyDatalogs();
            SetupDataTimer();

            this.connectionManager.SensorModuleRxDataEvent += JalrevoDataReceived;
            this.connectionManager.SensorModuleRxResponseEvent += JalrevoResponseReceived;
            this.connectionManager.SensorModuleDisconnectedEvent += SensorModuleDisconnectedEvent;
            this.connectionManager.SensorModuleConnectedEvent += SensorModuleConnectedEvent;
        }

        /// <summary>
        /// Entry i is today at midnight plus i hours, so i = 13 gives today at 13:00, and all the
        /// readings lists start empty.
        /// </summary>
        private void GenerateDummyDatalogs()
        {
            for (int i = 0; i < 24; i++)
            {
                DatalogSelectionModel newModel = new DatalogSelectionModel()
                {
                    Date = DateTime.Today.AddHours(i),
                    Datalogs = new List<DatalogReadingModel>()
                };
                DatalogHourSelection.Add(newModel);
            }
        }

        /// <summary>
        /// Every hour's list is cleared first, so only the currently selected hour holds readings
        /// afterwards.
        /// </summary>
        private async Task GenerateDummyMinuteDatalogs()
        {

            foreach (var log in this.DatalogHourSelection)
            {
                log.Datalogs.Clear();
            }

            double minValue = 1500; //In ppb
            double maxValue = 3300; //In ppb

            // Builds 60 readings one minute apart from the selected hour's start, and each peak is
            // 1500 + r × 1800 rounded to a whole number, so r = 0.5 gives 2400.
            for (int i = 0; i < 60; i++)
            {
                DatalogReadingModel model = new DatalogReadingModel()
                {
                    StartTime = SelectedHourDatalog.Date.AddMinutes(i),
                    Peak = Math.Round(((_random.NextDouble() * (maxValue - minValue)) + minValue), 0),
                };
                SelectedHourDatalog.Datalogs.Add(model);
            }
            selectedDatalogsRowNumber = -1; //Reset Selected Datalogs tab
        }

        private async Task GenerateDummyChartModels()
        {
        }


        /// <summary>
        /// Sets up the data timer used to request data packets from the sensor module
        /// </summary>
        private void SetupDataTimer()
        {
            // The interval is 1000 ms, and the timer does not run until StartDataTimer; Elapsed is
            // raised off the UI thread, so the handlers marshal back through InvokeAsync.
            this._dataRefreshTimer = new System.Timers.Timer(1000);
            this._dataRefreshTimer.Elapsed += OnDataTimerElapsed;
        }

        /// <summary>
        /// Method used to start the timer
        /// </summary>
        private void StartDataTimer()
        {
            this._dataRefreshTimer.Start();
        }

        /// <summary>
        /// Method used to stop the timer
        /// </summary>
        private void StopDataTimer()
        {
            this._dataRefreshTimer.Stop();
        }


        /// <summary>
        /// On timer elapsed every second. Performs the following:
        /// 1. Requests data from the sensor module
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnDataTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            //Get data from device
            if (this.connectionManager.IsConnected)
            {
                // Sends one request per tick, and only while connected; replies come back through
                // the data-received event.
                await this.connectionManager.WriteCommand(JALREVO_CMD.GET_FIRMWARE_PACKET);
            }
        }


        /// <summary>
        /// On sensor module data received event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void JalrevoDataReceived(object? sender, JalrevoDataPacket packet)
        {
            //Processes the response based on the command type
            switch (packet.Command)
            {
                case JALREVO_CMD.ACK_DATA_PACKET:
                    // Only a one-byte payload is read, and that byte is cast to the cycle status;
                    // any other payload shows "Unknown" and keeps the previous status.
                    this.CycleStatusText = (packet.Data != null && packet.Data.Length == 1) ? JalrevoEnumConverter.ConvertJalrevoCycleStatusToString((JALREVO_CYCLE_STATUS)(int)packet.Data[0]) : "Unknown";
                    if (packet.Data != null && packet.Data.Length == 1) this._currentCycleStatus = (JALREVO_CYCLE_STATUS)packet.Data[0];
                    // Recording and the new chart point both use the sensor values last decoded
                    // from a FIRMWARE_DATA packet, so they repeat those values until the next
                    // packet is decoded.
                    CheckDataRecording();
                    // Runs on the renderer's synchronization context because the chart collections
                    // are bound to the rendered charts.
                    await InvokeAsync(UpdateChartModels);
                    break;
                case JALREVO_CMD.FIRMWARE_DATA:
                    // The payload must hold at least 119 bytes, because the last float starts at
                    // offset 115 and ends at 119; a shorter payload returns without the re-render
                    // at the end.
                    if (packet.Data == null || packet.Data.Length < 119) return;
                    try
                    {
                        // Floats and integers take 4 bytes each in the host byte order, and
                        // offsets 32, 105 and 110 are single flag bytes where nonzero means true,
                        // so the fields after each flag shift by one (FlowRate1 starts at 33).
                        SensorModuleSensorData sensorData = new SensorModuleSensorData()
                        {
                            Pressure1 = BitConverter.ToSingle(packet.Data, 0),
                            Pressure2 = BitConverter.ToSingle(packet.Data, 4),
                            Pressure3 = BitConverter.ToSingle(packet.Data, 8),
                            PumpFrequency = BitConverter.ToSingle(packet.Data, 12),
                            PumpCurrent = BitConverter.ToSingle(packet.Data, 16),
                            PumpKI = BitConverter.ToSingle(packet.Data, 20),
                            PumpKD = BitConverter.ToSingle(packet.Data, 24),
                            PumpKP = BitConverter.ToSingle(packet.Data, 28),
                            ValveStatus = packet.Data[32] != 0,
                            FlowRate1 = BitConverter.ToSingle(packet.Data, 33),
                            FlowRate2 = BitConverter.ToSingle(packet.Data, 37),
                            FlowRate3 = BitConverter.ToSingle(packet.Data, 41),
                            EncoderValue = BitConverter.ToInt32(packet.Data, 45),
                            HallEffect1 = BitConverter.ToSingle(packet.Data, 49),
                            HallEffect2 = BitConverter.ToSingle(packet.Data, 53),
                            HallEffect3 = BitConverter.ToSingle(packet.Data, 57),
                            TotalValveActuations = BitConverter.ToUInt32(packet.Data, 61),
                            Temp1 = BitConverter.ToSingle(packet.Data, 65),
                            Temp2 = BitConverter.ToSingle(packet.Data, 69),
                            Temp3 = BitConverter.ToSingle(packet.Data, 73),
                            Temp1Coefficient = BitConverter.ToSingle(packet.Data, 77),
                            Temp2Coefficient = BitConverter.ToSingle(packet.Data, 81),
                            Temp3Coefficient = BitConverter.ToSingle(packet.Data, 85),
                            HeaterPWM = BitConverter.ToSingle(packet.Data, 89),
                            HeaterKI = BitConverter.ToSingle(packet.Data, 93),
                            HeaterKD = BitConverter.ToSingle(packet.Data, 97),
                            HeaterKP = BitConverter.ToSingle(packet.Data, 101),
                            PID1Enabled = packet.Data[105] != 0,
                            PID1mV = BitConverter.ToSingle(packet.Data, 106),
                            PID2Enabled = packet.Data[110] != 0,
                            PID2mV = BitConverter.ToSingle(packet.Data, 111),
                            MuVAPFlow = BitConverter.ToSingle(packet.Data, 115)
                        };

                        // Most values are rounded to 2 decimals (1.23456 becomes 1.23), the PID
                        // millivolts to 3, and HeaterPWM and muVAPValue to whole numbers.
                        this.Pressure1 = Math.Round(sensorData.Pressure1, 2);
                        this.Pressure2 = Math.Round(sensorData.Pressure2, 2);
                        this.Pressure3 = Math.Round(sensorData.Pressure3, 2);
                        this.PumpFrequency = Math.Round(sensorData.PumpFrequency, 2);
                        this.PumpCurrent = Math.Round(sensorData.PumpCurrent, 2);
                        this.PumpKI = Math.Round(sensorData.PumpKI, 2);
                        this.PumpKD = Math.Round(sensorData.PumpKD, 2);
                        this.PumpKP = Math.Round(sensorData.PumpKP, 2);
                        this.BackValveStatus = sensorData.ValveStatus;
                        this.FlowRate1 = Math.Round(sensorData.FlowRate1, 2);
                        this.FlowRate2 = Math.Round(sensorData.FlowRate2, 2);
                        this.FlowRate3 = Math.Round(sensorData.FlowRate3, 2);
                        this.Encoder = sensorData.EncoderValue;
                        this.MotorHallEff1 = Math.Round(sensorData.HallEffect1, 2);
                        this.MotorHallEff2 = Math.Round(sensorData.HallEffect2, 2);
                        this.MotorHallEff3 = Math.Round(sensorData.HallEffect3, 2);
                        this.TotalValveActuations = sensorData.TotalValveActuations;
                        this.Temp1 = Math.Round(sensorData.Temp1, 2);
                        this.Temp1CoEff = Math.Round(sensorData.Temp1Coefficient, 2);
                        this.Temp2 = Math.Round(sensorData.Temp2, 2);
                        this.Temp2CoEff = Math.Round(sensorData.Temp2Coefficient, 2);
                        this.Temp3 = Math.Round(sensorData.Temp3, 2);
                        this.Temp3CoEff = Math.Round(sensorData.Temp3Coefficient, 2);
                        this.HeaterPWM = Math.Round(sensorData.HeaterPWM);
                        this.HeaterKi = Math.Round(sensorData.HeaterKI, 2);
                        this.HeaterKd = Math.Round(sensorData.HeaterKD, 2);
                        this.HeaterKp = Math.Round(sensorData.HeaterKP, 2);
                        this.PID1Enable = sensorData.PID1Enabled;
                        this.PID1mV = Math.Round(sensorData.PID1mV, 3);
                        this.PID2Enable = sensorData.PID2Enabled;
                        this.PID2mV = Math.Round(sensorData.PID2mV, 3);
                        this.muVAPValue = Math.Round(sensorData.MuVAPFlow);

                        // The acknowledgement is sent only after a full decode; if decoding
                        // throws, the empty catch ignores the exception, no acknowledgement goes
                        // out, and the page still re-renders.
                        await this.connectionManager.WriteCommand(JALREVO_CMD.ACK_FW_STATUS_MSG);
                    }
                    catch (Exception ex)
                    {

                    }
                    break;
            }

            // Re-renders after every packet, including commands the switch does not handle.
            await InvokeAsync(StateHasChanged);
        }

        private async void JalrevoResponseReceived(object? sender, JalrevoResponsePacket packet)
        {
            JALREVO_CMD commandID = packet.Command;
        }

        /// <summary>
        /// An empty serial number is ignored; otherwise polling starts and the charts are cleared,
        /// so a new session's points begin again at interval 1.
        /// </summary>
        private async void SensorModuleConnectedEvent(object? sender, string e)
        {
            if (string.IsNullOrEmpty(e)) return;
            this.StartDataTimer();
            this._sensorModuleSerialNo = e;
            await InvokeAsync(ResetChartModels);
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Stops polling; the chart points and the recording header stay until the next connection
        /// or ResetUI.
        /// </summary>
        private async void SensorModuleDisconnectedEvent(object? sender, string e)
        {
            if (string.IsNullOrEmpty(e)) return;
            this.StopDataTimer();
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Stores the panel index and re-renders; index 1 also queries every sensor-module datalog
        /// record from the repository.
        /// </summary>
        private async Task OnActivePanelIndexChanged(int index)
        {
            _activeIndex = index;
            switch (index)
            {
                ///Sensor Module Datalogs
                case 0:
                    break;

                ///Selected Datalogs
                case 1:
                    await dbContext.SensorModuleDatalogs.GetAllRecords();
                    break;
                default:

                    break;
            }
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// The button is disabled before the awaited connect so it cannot be pressed twice during
        /// the attempt, and the same call toggles between connecting and disconnecting.
        /// </summary>
        private async void ConnectToJalrevo()
        {
            disableConnectBtn = true;
            if (!this.connectionManager.IsConnected)
            {
                if (await this.connectionManager.ConnectToSensorModule())
                {
                    // StartTime is updated only when the connection attempt reports success.
                    this.StartTime = DateTime.Now.ToString("HH:mm:ss");
                }
                
            }
            else
            {
                this.connectionManager.DisconnectFromSensorModule();
            }
            disableConnectBtn = false;
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Checking or unchecking an hour makes it the selected hour and regenerates its 60 minute
        /// readings.
        /// </summary>
        private async void OnSelectedHourChanged(DatalogSelectionModel record, bool isChecked)
        {
            record.Selected = isChecked;

            SelectedHourDatalog = record;
            await GenerateDummyMinuteDatalogs();
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Checking a reading appends it to ChartMaster, while unchecking clears its chart models
        /// and removes it.
        /// </summary>
        private async void OnSelectedDatalogChanged(DatalogReadingModel record, bool isChecked)
        {
            record.Selected = isChecked;

            SelectedDatalog = record;
            if (isChecked)
            {
                await GenerateDummyChartModels();
                ChartMaster.Add(record);
            }
            else
            {
                record.ChartModels.Clear();
                ChartMaster.Remove(record);
            }
            await InvokeAsync(() => StateHasChanged());
        }

        private async void ClearAllSelectedDatalogs()
        {
            ChartMaster.Clear();
            await InvokeAsync(() => StateHasChanged());
        }

        private async void DeleteSelectedDatalogs()
        {

        }

        private async void ExportToExcel()
        {

        }

        private async void ExportToCSV()
        {

        }

        /// <summary>
        /// Restarts the displayed start time and clears every chart series without touching the
        /// connection or the timer.
        /// </summary>
        private async void ResetUI()
        {
            this.StartTime = DateTime.Now.ToString("HH:mm:ss");
            await ResetChartModels();
            await InvokeAsync(() => StateHasChanged());
        }



        private async Task OnTabChanged(int index)
        {
            if(index == 1) //The Datalog Selection Tab
            {
                await InvokeAsync(() => StateHasChanged());
            }
        }

        /// <summary>
        /// A function used to call and clear all the chart models. Chart models are used in blazor charts to update the respective charts.
        /// </summary>
        /// <returns></returns>
        private async Task ResetChartModels()
        {
            // Zero makes the next UpdateChartModels pre-increment to 1, so every series restarts
            // at interval 1.
            this.ChartInterval = 0;

            this.ColumnChartModels.Clear();
            this.FlowChartModels.Clear();
            this.MotorChartModels.Clear();
            this.PIDChartModels.Clear();
            this.PressureChartModels.Clear();
            this.PumpChartModels.Clear();

            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// A function used to update all the chart models from every real-time sensor data packet.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateChartModels()
        {
            // The pre-increment happens once here, and the other five series reuse that value, so
            // all six points of one update share an interval; the int casts truncate, so a PWM of
            // 12.9 is stored as 12.
            this.PressureChartModels.Add(new PressureChartModel() { Interval = ++ChartInterval, Pressure1 = this.Pressure1, Pressure2 = this.Pressure2, Pressure3 = this.Pressure3 });
            this.PumpChartModels.Add(new PumpChartModel() { Interval = ChartInterval, Current = this.PumpCurrent, PWM = (int)this.PumpPWM });
            this.FlowChartModels.Add(new FlowChartModel() { Interval = ChartInterval, Flow1 = this.FlowRate1, Flow2 = this.FlowRate2, Flow3 = this.FlowRate3 });
            this.MotorChartModels.Add(new MotorChartModel() { Interval = ChartInterval, Current = this.PumpCurrent, HallEffect1 = this.MotorHallEff1, HallEffect2 = this.MotorHallEff2, HallEffect3 = this.MotorHallEff3 });
            this.ColumnChartModels.Add(new ColumnChartModel() { Interval = ChartInterval, HeaterPWM = (int)this.HeaterPWM, Temp1 = this.Temp1, Temp2 = this.Temp2, Temp3 = this.Temp3 });
            this.PIDChartModels.Add(new PIDChartModels() { Interval = ChartInterval, PID1 = this.PID1mV, PID2 = this.PID2mV });
        }

        private async Task LoadBenzeneCycles()
        {
            await this.dbContext.SensorModuleDatalogs.GetAllRecords();
        }

        /// <summary>
        /// Acts on the status from the last one-byte acknowledge packet, and runs on every such
        /// packet; IDLE, GRAPH_ACQUIRED, ERROR and STANDBY leave the recording untouched.
        /// </summary>
        private async Task CheckDataRecording()
        {
            switch (_currentCycleStatus)
            {
                case JALREVO_CYCLE_STATUS.IDLE:
                    {
                        //Do nothing
                    }
                    break;
                case JALREVO_CYCLE_STATUS.START:
                    {
                        // Each acknowledge packet that reports START replaces the header, so the
                        // last START before RUNNING sets the recorded start time.
                        this.ActiveSensorModuleDatalog = new BenzeneCycleHeader()
                        {
                            SerialNo = this._sensorModuleSerialNo,
                            StartTime = DateTime.Now
                        };
                    }
                    break;
                case JALREVO_CYCLE_STATUS.RUNNING:
                    {
                        BenzeneCycleDatalog datalog = new BenzeneCycleDatalog()
                        {
                            TimeStamp = DateTime.Now,
                            PID1_mV = (float)this.PID1mV,
                            PID2_mV = (float)this.PID2mV
                        };
                        // One row is added per RUNNING acknowledge packet, so the row count
                        // follows the packet rate rather than the clock.
                        this.ActiveSensorModuleDatalog.Datalogs.Add(datalog);
                    }
                    break;
                case JALREVO_CYCLE_STATUS.GRAPH_ACQUIRED:
                    {
                        //Do nothing
                    }
                    break;
                case JALREVO_CYCLE_STATUS.DONE:
                    {
                        //Only save once.
                        if(this.ActiveSensorModuleDatalog.EndTime == default(DateTime) && this.ActiveSensorModuleDatalog.Datalogs.Any())
                        {
                            this.ActiveSensorModuleDatalog.EndTime = DateTime.Now;
                            await this.dbContext.SensorModuleDatalogs.UpsertRecords(new List<BenzeneCycleHeader>() { this.ActiveSensorModuleDatalog });
                        }
                    }
                    break;
                case JALREVO_CYCLE_STATUS.ERROR:
                    {
                        //Do nothing
                    }
                    break;
                case JALREVO_CYCLE_STATUS.STANDBY:
                    {
                        //Do nothing
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes the same four handlers added in OnInitialized so connection events no longer
        /// reach this component after it is disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.connectionManager.SensorModuleRxDataEvent -= JalrevoDataReceived;
            this.connectionManager.SensorModuleRxResponseEvent -= JalrevoResponseReceived;
            this.connectionManager.SensorModuleDisconnectedEvent -= SensorModuleDisconnectedEvent;
            this.connectionManager.SensorModuleConnectedEvent -= SensorModuleConnectedEvent;
            this._dataRefreshTimer?.Dispose();
        }
    }
}
