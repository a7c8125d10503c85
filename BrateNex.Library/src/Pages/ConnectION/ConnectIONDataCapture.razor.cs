/*
 * Runs a live data capture page for up to four Modbus sensor slaves. StartSampling gets its
 * settings from a dialog, opens the Modbus port and starts a repeating timer. On each tick, work
 * is marshalled onto the component's dispatcher, where TakeReadings polls each configured slave in
 * order, upserts one telemetry row per reading and feeds a per-serial chart series. The
 * elapsed-seconds counter _interval is shared state: it timestamps rows and chart points and
 * decides when the slave 1 point and the chart refresh happen. StopSampling pauses the timer while
 * a confirmation dialog is open, then either closes the port or resumes, and navigation stays
 * blocked until a stop is confirmed.
 */
using DevExpress.Blazor;
using BrateNex.ClassLibrary.Common.Dialogs;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Connectivity.Services;
using BrateNex.Database;
using BrateNex.Library.Dialogs.Common;
using BrateNex.Library.Dialogs.ConnectION;
using BrateNex.Library.Models.ConnectION;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MudBlazor;
using System.Timers;

namespace BrateNex.Library.Pages.ConnectION
{
    [Route("/connectiondatacapture")]
    public partial class ConnectIONDataCapture : IDisposable
    {

        #region Injects:
        [Inject] private ILogger<ConnectIONDataCapture> logger { get; set; } = null!;
        [Inject] private ISQLCytaRenRepo dbContext { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IStringLocalizer<Strings> GetLocalised { get; set; } = null!;
        [Inject] private PageNavigationService pageNavService { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;
        [Inject] IConnectionManager connectionManager { get; set; } = null!;
        [Inject] private ResizeService ResizeService { get; set; } = null!;
        /// <summary>
        /// OpenPort is called before the timer starts so ticks can use ReadSensors, and ClosePort
        /// is called only when a stop is confirmed.
        /// </summary>
        [Inject] private ConnectIONModbusService modbusService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        #endregion

        private int ChartFontSize = 14;

        /// <summary>
        /// Holds one entry per serial number, each with its own list of chart points; AddToChart
        /// creates an entry on a serial's first point.
        /// </summary>
        public List<DataCaptureChartModelMaster> ChartModelsMaster { get; set; } = new List<DataCaptureChartModelMaster>();

        /// <summary>
        /// Holds the settings returned by the start dialog (serial numbers, slave addresses,
        /// sampling interval and chart update interval), which are read again on every tick.
        /// </summary>
        private ConnectIONDataCaptureCollectionModel DataCaptureCollectionModels = new ConnectIONDataCaptureCollectionModel();

        Random random = new Random();

        private DxChart<DataCaptureChartModelMaster> DataChart = default!;

        /// <summary>
        /// These button flags are swapped together when sampling starts and when a stop is
        /// confirmed.
        /// </summary>
        private bool _ShowStartSamplingBtn = true;

        private bool _ShowStopSamplingBtn;




        /// <summary>
        /// SetTimer creates this timer, StopSampling pauses and restarts it, and Dispose detaches
        /// and disposes it.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Set once per run; every database timestamp is this value plus _interval seconds.
        /// </summary>
        private DateTime? _StartTime;

        /// <summary>
        /// Counts the seconds elapsed in the run, advanced by _testInterval at the start of each
        /// tick, so with a 5 second interval the ticks use 5, 10, 15 and so on.
        /// </summary>
        private uint _interval;

        private uint _chartUpdateInterval;
        private uint _testInterval;
        /// <summary>
        /// Milliseconds to wait before each read of slaves 2 to 4, so requests on the shared link
        /// follow one another with a gap.
        /// </summary>
        private int quietDuration = 20;
        /// <summary>
        /// Running peak values plus a margin, reset to zero at each start and raised by AddToChart.
        /// </summary>
        private double MaxLiveChartResponseValue;
        private double MaxLiveChartPPMValue;
        private int ChartRedrawCounter;

        private DateTime lastTick = DateTime.Now;
        /// <summary>
        /// Cleared while sampling so that OnBeforeInternalNavigation cancels in-app navigation
        /// until a stop is confirmed.
        /// </summary>
        public bool CanNavigate { get; set; }
        public List<byte> ModbusAddressCollection { get; set; }
        public byte Slave1ModbusAddress { get; set; }
        public byte Slave2ModbusAddress { get; set; }
        public byte Slave3ModbusAddress { get; set; }
        public byte Slave4ModbusAddress { get; set; }

        protected override void OnInitialized()
        {
            // Set page title and browser tab title:
            pageNavService.PageTitle = $"ION Connect {GetLocalised["DataCapture"]}";

            CanNavigate = true;

            // Lists the Modbus slave addresses 1 through 246; the loop stops before 247.
            ModbusAddressCollection = new List<byte>();
            for (byte i = 1; i < 247; i++)
            {
                ModbusAddressCollection.Add(i);
            }

            // Removed again in Dispose so the service stops calling into this component once it is
            // gone.
            ResizeService.OnResize += HandleResize;

            StateHasChanged();
        }

        /// <summary>
        /// Refreshes the UI first, then cancels the pending navigation if a run is in progress
        /// (CanNavigate is false).
        /// </summary>
        private async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
        {
            await InvokeAsync(StateHasChanged);
            if (CanNavigate == false)
            {
                locationChangingContext.PreventNavigation();
            }
        }



        async void StartSampling()
        {
            // Chart data is cleared before the dialog opens, so it is gone even if the dialog is
            // then cancelled.
            if (ChartModelsMaster.Any())
            {
                ChartModelsMaster.Clear();
            }

            IDialogReference dialog = await DialogService.ShowAsync<StartDataSamplingDialog>();
            DialogResult result = await dialog.Result;

            if (result.Canceled == false)
            {
                MaxLiveChartResponseValue = 0;
                MaxLiveChartPPMValue = 0;

                DataCaptureCollectionModels = (ConnectIONDataCaptureCollectionModel)result.Data;

                // If every serial number is null there is nothing to poll, so the method returns
                // before locking navigation, opening the port or creating the timer.
                if(DataCaptureCollectionModels.SerialNo1 == null && DataCaptureCollectionModels.SerialNo2 == null  && DataCaptureCollectionModels.SerialNo3 == null && DataCaptureCollectionModels.SerialNo4 == null)
                {
                    return;
                }

                CanNavigate = false;
                _ShowStopSamplingBtn = true;
                _ShowStartSamplingBtn = false;

                _interval = 0;
                _StartTime = DateTime.Now;

                // The port is opened before the timer starts so the first tick can read from it.
                modbusService.OpenPort();

                // Dialog values are cast to uint: _testInterval advances _interval on each tick,
                // and _chartUpdateInterval decides which ticks refresh the chart.
                _testInterval = (uint)DataCaptureCollectionModels.Interval;
                _chartUpdateInterval = (uint)DataCaptureCollectionModels.ChartUpdateInterval;
                SetTimer(DataCaptureCollectionModels.Interval);

                await InvokeAsync(StateHasChanged);
            }
        }



        /// <summary>
        /// Converts the interval from seconds to milliseconds (5 becomes 5000) and starts an
        /// auto-repeating timer whose Elapsed event is raised on a thread-pool thread.
        /// </summary>
        private async void SetTimer(int interval)
        {
            _timer = new System.Timers.Timer(interval * 1000);
            _timer.Elapsed += OnElapsedEvent;
            _timer.AutoReset = true;
            _timer.Start();
        }




        /// <summary>
        /// InvokeAsync moves each tick onto the component's dispatcher so that TakeReadings can
        /// change component state and the chart.
        /// </summary>
        private async void OnElapsedEvent(object source, ElapsedEventArgs e)
        {
            await InvokeAsync(TakeReadings);
        }

        /// <summary>
        /// Polls slaves 1 to 4 in order, skipping any whose serial number is null or empty. Slaves
        /// 2 to 4 are charted as soon as they answer, while slave 1 is charted only on chart-update
        /// ticks. Any exception ends the tick with a logged warning, and the timer keeps running.
        /// </summary>
        private async Task TakeReadings()
        {
            try
            {
                // Advanced before any read so that every record and chart point from this tick
                // shares the same interval value.
                _interval += _testInterval;

                ConnectIONTelemetryModel? telemetry1 = null;
                ConnectIONTelemetryModel? telemetry2 = null;
                ConnectIONTelemetryModel? telemetry3 = null;
                ConnectIONTelemetryModel? telemetry4 = null;

                //Slave1:
                if (!string.IsNullOrEmpty(DataCaptureCollectionModels.SerialNo1))
                {
                    // Slave 1 is read first with no delay; its result is kept for the database and
                    // charted later in the tick.
                    telemetry1 = await modbusService.ReadSensors(DataCaptureCollectionModels.Slave1);
                }

                //Slave2:
                if (!string.IsNullOrEmpty(DataCaptureCollectionModels.SerialNo2))
                {
                    await Task.Delay(quietDuration);

                    telemetry2 = await modbusService.ReadSensors(DataCaptureCollectionModels.Slave2);
                    if (telemetry2 != null)
                    {
                        AddToChart(DataCaptureCollectionModels.SerialNo2, telemetry2);
                    }
                }

                //Slave3:
                if (!string.IsNullOrEmpty(DataCaptureCollectionModels.SerialNo3))
                {
                    await Task.Delay(quietDuration);

                    telemetry3 = await modbusService.ReadSensors(DataCaptureCollectionModels.Slave3);
                    if (telemetry3 != null)
                    {
                        AddToChart(DataCaptureCollectionModels.SerialNo3, telemetry3);
                    }
                }

                //Slave4:
                if (!string.IsNullOrEmpty(DataCaptureCollectionModels.SerialNo4))
                {
                    await Task.Delay(quietDuration);

                    telemetry4 = await modbusService.ReadSensors(DataCaptureCollectionModels.Slave4);
                    if (telemetry4 != null)
                    {
                        AddToChart(DataCaptureCollectionModels.SerialNo4, telemetry4);
                    }
                }

                // Update database
                await UpdateDatabase(telemetry1, telemetry2, telemetry3, telemetry4, 
                    DataCaptureCollectionModels.SerialNo1, DataCaptureCollectionModels.SerialNo2, DataCaptureCollectionModels.SerialNo3, DataCaptureCollectionModels.SerialNo4);

                // now update charts using slave1
                if (_interval % _chartUpdateInterval == 0)
                {
                    // This block is reached only when _interval is a multiple of
                    // _chartUpdateInterval. With a 5 second interval and a chart update interval
                    // of 15, the ticks at 15, 30 and 45 add the slave 1 point and refresh the
                    // chart, while database rows are written on every tick.
                    if(telemetry1 != null)
                    {
                        AddToChart(DataCaptureCollectionModels.SerialNo1, telemetry1);
                    }

                    // Because the chart is refreshed only on these ticks, points added for slaves
                    // 2 to 4 in between appear at the next refresh.
                    DataChart.RefreshData();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the remaining steps of this tick are skipped.
                logger.LogWarning($"ION Connect data capture error: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds one telemetry row per non-null reading, each stamped _StartTime plus _interval
        /// seconds and tagged with its serial number, then upserts them in a single call. With
        /// readings from slaves 1 and 3 only, two rows are written with the same timestamp. Relies
        /// on StartSampling having set _StartTime.
        /// </summary>
        async Task UpdateDatabase(ConnectIONTelemetryModel telemetry1,
            ConnectIONTelemetryModel telemetry2,
            ConnectIONTelemetryModel telemetry3,
            ConnectIONTelemetryModel telemetry4,
            string serialNo1,
            string serialNo2,
            string serialNo3,
            string serialNo4)
        {
            // Collection to hold telemetry
            List<BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry> records = new List<BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry>();

            if (telemetry1 != null)
            {
                
                // SensormV is stored in the Response column and Humidity in RH.
                records.Add(new BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry
                {
                    PPB = telemetry1.SensorPPB,
                    Response = telemetry1.SensormV,
                    TimeStamp = _StartTime.Value.AddSeconds(_interval),
                    SerialNo = serialNo1,
                    Temperature = telemetry1.Temperature,
                    Pressure = telemetry1.Pressure,
                    RH = telemetry1.Humidity
                });
            }

            if (telemetry2 != null)
            {
                records.Add(new BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry
                {
                    PPB = telemetry2.SensorPPB,
                    Response = telemetry2.SensormV,
                    TimeStamp = _StartTime.Value.AddSeconds(_interval),
                    SerialNo = serialNo2,
                    Temperature = telemetry2.Temperature,
                    Pressure = telemetry2.Pressure,
                    RH = telemetry2.Humidity
                });
            }

            if (telemetry3 != null)
            {
                records.Add(new BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry
                {
                    PPB = telemetry3.SensorPPB,
                    Response = telemetry3.SensormV,
                    TimeStamp = _StartTime.Value.AddSeconds(_interval),
                    SerialNo = serialNo3,
                    Temperature = telemetry3.Temperature,
                    Pressure = telemetry3.Pressure,
                    RH = telemetry3.Humidity
                });
            }

            if (telemetry4 != null)
            {
                records.Add(new BrateNex.Database.Models.ZalbeVex.IONConnectTelemetry
                {
                    PPB = telemetry4.SensorPPB,
                    Response = telemetry4.SensormV,
                    TimeStamp = _StartTime.Value.AddSeconds(_interval),
                    SerialNo = serialNo4,
                    Temperature = telemetry4.Temperature,
                    Pressure = telemetry4.Pressure,
                    RH = telemetry4.Humidity
                });
            }

            // Called even when the list is empty, which happens when no slave answered on this
            // tick.
            await dbContext.IONConnectTelemetry.UpsertRecords(records);
        }

        /// <summary>
        /// Appends one reading to the chart series for a serial number, creating the series on the
        /// first call, and keeps the running peaks up to date.
        /// </summary>
        void AddToChart(string serialNo, ConnectIONTelemetryModel telemetry)
        {
            // A NaN or infinite PPB is replaced with 0 in the telemetry object itself, before it
            // is compared or plotted.
            if(double.IsNaN(telemetry.SensorPPB) || double.IsInfinity(telemetry.SensorPPB))
            {
                telemetry.SensorPPB = 0;
            }

            // A peak moves only when a value exceeds the stored one, and then sits 10 above it: a
            // 42 mV reading raises 0 to 52, and a later 45 leaves it at 52.
            if (telemetry.SensormV > MaxLiveChartResponseValue)
            {
                MaxLiveChartResponseValue = telemetry.SensormV + 10;
            }

            if (telemetry.SensorPPB > MaxLiveChartPPMValue)
            {
                MaxLiveChartPPMValue = telemetry.SensorPPB + 10;
            }

            var existing = ChartModelsMaster.FirstOrDefault(x => x.SerialNo == serialNo);

            if (existing == null)
            {
                // caters for first run
                var master = new DataCaptureChartModelMaster()
                {
                    Interval = _testInterval,
                    StartTime = DateTime.Now,
                    SerialNo = serialNo,
                };

                // PPB and response are rounded to three decimals and environmental values to two,
                // then narrowed to float.
                master.ChartModels.Add(new DataCaptureChartModel()
                {
                    Interval = _interval,
                    PPB = (float)Math.Round(telemetry.SensorPPB, 3),
                    Response = (float)Math.Round(telemetry.SensormV, 3),
                    Temperature = (float)Math.Round(telemetry.Temperature, 2),
                    RH = (float)Math.Round(telemetry.Humidity, 2),
                    Pressure = (float)Math.Round(telemetry.Pressure, 2),
                });

                ChartModelsMaster.Add(master);

                // Returns here so the first reading is not added a second time below.
                return;
            }

            // Once 30 minutes have passed since the series' first point, each new point drops the
            // oldest one, so from then on the series length stays fixed.
            if (existing.StartTime.AddMinutes(30) <= DateTime.Now)
            {
                existing.ChartModels.RemoveAt(0);
            }

            var chartModel = new DataCaptureChartModel()
            {
                    Interval = _interval,
                    PPB = (float)Math.Round(telemetry.SensorPPB, 3),
                    Response = (float)Math.Round(telemetry.SensormV, 3),
                    Temperature = (float)Math.Round(telemetry.Temperature, 2),
                    RH = (float)Math.Round(telemetry.Humidity, 2),
                    Pressure = (float)Math.Round(telemetry.Pressure, 2),
            };

            existing.ChartModels.Add(chartModel);
        }

        /// <summary>
        /// Pauses the timer while the confirmation dialog is open so no readings are taken. On
        /// confirm it closes the port, unlocks navigation and swaps the buttons; on cancel it
        /// restarts the timer so sampling continues.
        /// </summary>
        private async void StopSampling()
        {
            if (_timer != null)
            {
                await InvokeAsync(_timer.Stop);
            }

            DialogParameters<AreYouSureDialog> parameters = new DialogParameters<AreYouSureDialog>
            {
                {
                    x => x.DialogTitleContent, new DialogTitleContent()
                    {
                        Content = GetLocalised["AYSStopTestContent"]!,
                        Title = GetLocalised["AYSStopTestTitle"]!
                    }
                }
            };

            var dialog = await DialogService.ShowAsync<AreYouSureDialog>("AYS", parameters);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                modbusService.ClosePort();

                if (_timer != null)
                {
                    await InvokeAsync(_timer.Stop);
                }

                _ShowStopSamplingBtn = false;
                _ShowStartSamplingBtn = true;
                CanNavigate = true;

                await InvokeAsync(StateHasChanged);
            }
            else
            {
                if (_timer != null)
                {
                    await InvokeAsync(_timer.Start);
                }
            }
        }

        /// <summary>
        /// Passes the run's start time of day, or null if no run has started, to the export dialog,
        /// and shows a success message when the dialog is not cancelled. Exceptions are caught and
        /// ignored.
        /// </summary>
        private async void ExportExcel()
        {
            try
            {
                DialogParameters<IONConnectExportExcelDialog> parameters = new DialogParameters<IONConnectExportExcelDialog>()
                {
                    {x => x.TestStartTime, _StartTime == null ? null : _StartTime.Value.TimeOfDay}
                };

                var dialog = await DialogService.ShowAsync<IONConnectExportExcelDialog>("Export", parameters);
                var result = await dialog.Result;

                if (!result.Canceled)
                {
                    Snackbar.Add($"Datalogs Exported", Severity.Success, x => x.SnackbarVariant = Variant.Outlined);
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Redraws the chart after a resize: it waits for layout, redraws, changes _chartKey, waits
        /// again and redraws once more. Calls that arrive while _resizing is set, or while there is
        /// no chart, return at once.
        /// </summary>
        private async Task HandleResize()
        {
            if (_resizing || DataChart == null) return;
            _resizing = true;

            // wait for layout
            await Task.Delay(150);

            await DataChart.RedrawAsync();

            _chartKey++;            // change key = re-render

            await Task.Delay(100);

            await DataChart.RedrawAsync();   // final redraw

            await InvokeAsync(StateHasChanged);

            _resizing = false;
        }


        /// <summary>
        /// Set for the duration of HandleResize so that resize sequences do not overlap.
        /// </summary>
        bool _resizing;
        int _chartKey;

        /// <summary>
        /// Detaches OnElapsedEvent before disposing the timer and unsubscribes from ResizeService,
        /// so neither can call into the component after disposal.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_timer != null)
            {
                _timer.Elapsed -= OnElapsedEvent;
                _timer.Dispose();
            }

            ResizeService.OnResize -= HandleResize;
        }
    }
}
