/*
 * Runs a step-by-step Modbus calibration of the connected sensor and shows it on two charts. On
 * start it reads the calibration stored on the device, if one is connected, and fills the fields
 * and chart. Starting a new calibration writes the operation-mode register, clears every value and
 * enables a one-second timer that polls the sensor mV register into the live chart. Each press of
 * the set button moves SetCalSpanResponse one step through zero, response factor and four
 * span/response pairs, adding a calibration chart point after each measured response. After the
 * last step the user confirms, and the values are written to the board between config and normal
 * modes. Values can also be saved to or loaded from file storage, and the navigation handler
 * cancels internal navigation while CanNavigate is false.
 */
using BrateNex.ClassLibrary.Common.Dialogs;
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Library.Dialogs.Common;
using BrateNex.Library.Dialogs.ConnectION;
using BrateNex.Library.Models.ConnectION;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;
using System.Timers;
using BrateNex.Connectivity.Services;
using BrateNex.Connectivity.Modbus;
using BrateNex.FileStorage;

namespace BrateNex.Library.Pages.ConnectION;

[Route("/connectioncalibration")]
public partial class ConnectIONCalibration : ComponentBase, IDisposable
{

    [Inject]
    NavigationManager NavigationManager { get; set; }

    [Inject]
    private IStringLocalizer<Resources.Languages.Strings> GetLocalised { get; set; }
    
    [Inject]
    PageNavigationService pageNavService { get; set; }
    [Inject]
    IFileService fileStorage { get; set; }
    [Inject]
    IConnectionManager connectionManager { get; set; }
    [Inject]
    ConnectIONModbusService modbusService { get; set; }
    [Inject]
    ISnackbar Snackbar { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }

    #region Live Data
    DevExpress.Blazor.DxChart<CalibrationLiveChartModel> LiveChart;
    /// <summary>
    /// Upper bound for the live chart. It starts at 60 and is raised to reading + 10 when a reading
    /// exceeds it: a reading of 72.4 makes it 82.4. Nothing here lowers it again.
    /// </summary>
    private double MaxLiveChartValue = 60;
    #endregion

    #region Calibration
    private List<CalibrationChartModel> CalibrationChartData { get; set; } = new ();
    DevExpress.Blazor.DxChart<CalibrationChartModel> CalibrationChart;
    /// <summary>
    /// Set only in OnInitialized when a device is connected; otherwise it keeps its default of 0,
    /// and that value is passed to every later Modbus call.
    /// </summary>
    private byte _SlaveID;
    #endregion

    #region TimerEvents
    private System.Timers.Timer _timer;
    /// <summary>
    /// X-axis counter for live chart points. It is reset to 0 on start and whenever a measured step
    /// clears the live data.
    /// </summary>
    private int _Interval;
    /// <summary>
    /// True from StartNewCalibrationAsync until FinaliseCalibrationAsync, covering the whole
    /// calibration run.
    /// </summary>
    private bool ButtonsDisabled;
    /// <summary>
    /// Read by OnBeforeInternalNavigation. It is false over the same span as ButtonsDisabled, so
    /// the page cannot be left mid-calibration.
    /// </summary>
    private bool CanNavigate = true;
    #endregion

    #region UICalibration

    private string CalibrationDate { get; set; }
    private float CalibrationResponseFactor { get; set; }
    public float ZeroResponse { get; set; }
    public float Span1 { get; set; }
    public float Span1Response { get; set; }
    public float Span2 { get; set; }
    public float Span2Response { get; set; }
    public float Span3 { get; set; }
    public float Span3Response { get; set; }
    public float Span4 { get; set; }
    public float Span4Response { get; set; }
    /// <summary>
    /// Holds the value for the current step. The timer writes each rounded live reading here, a
    /// user-entered value lands here in the editable steps, and SetCalSpanResponse copies it into
    /// the field for the step being confirmed.
    /// </summary>
    public float CalResponse { get; set; }
    public string CalResponseString { get; set; }
    public string CalResponseUnits { get; set;}
    public string CalButtonText { get; set; }
    public bool CalBoxReadOnly { get; set; }

    /// <summary>
    /// True until the first StartNewCalibrationAsync call sets it false. Nothing in this class sets
    /// it back.
    /// </summary>
    public bool NewCalStarted { get; set; }

    /// <summary>
    /// The step waiting to be confirmed. SetCalSpanResponse walks Zero, CalResponseFactor, Span1,
    /// Span1Resp and onward to Span4Resp, so the run order differs from the numeric values:
    /// CalResponseFactor is 0 but comes after Zero.
    /// </summary>
    private enum CalStatus : int
    {
        CalResponseFactor = 0,
        Zero = 1,
        Span1 = 2,
        Span1Resp = 3,
        Span2 = 4,
        Span2Resp = 5,
        Span3 = 6,
        Span3Resp = 7,
        Span4 = 8,
        Span4Resp = 9
    }

    /// <summary>
    /// Defaults to CalResponseFactor (0) until StartNewCalibrationAsync sets Zero.
    /// </summary>
    private CalStatus _CalStatus;

    #endregion

    /// <summary>
    /// Declared async void, so the device read finishes after the override has returned and the
    /// first render may show empty values. UpdateUICalibration re-renders through InvokeAsync once
    /// the data arrives.
    /// </summary>
    protected override async void OnInitialized()
    {
        base.OnInitialized();
        pageNavService.PageTitle = "ION Connect " + GetLocalised["Calibration"];

        NewCalStarted = true;
        // Created stopped: it fires only once Enabled is set true, then repeats every 1000 ms
        // because AutoReset is true.
        _timer = new System.Timers.Timer(1000);
        _timer.Elapsed += OnTimedEvent;
        _timer.AutoReset = true;
        // Without a connected device no read is made. A null result from ReadCalibration leaves
        // every field at its default.
        if (connectionManager.ConnectedConnectION != null)
        {
            _SlaveID = connectionManager.ConnectedConnectION.SlaveID;
            var result = await modbusService.ReadCalibration(_SlaveID);
            if (result != null)
            {
                await UpdateUICalibration(result);
            }
        }
    }

    /// <summary>
    /// Polls the sensor mV value once per tick. Enabled is checked again inside InvokeAsync because
    /// a step may disable the timer while the Modbus read is awaited. The second check drops that
    /// late reading, so it cannot be appended after the live data was cleared or overwrite the
    /// CalResponse the step just reset.
    /// </summary>
    private async void OnTimedEvent(object? source, ElapsedEventArgs e)
    {
        if (_timer.Enabled)
        {
            var result = await modbusService.ReadRtuFloatHoldingRegister(_SlaveID, Connectivity.Modbus.ConnectIONModbusService.ConnectIONModbusAddress.SensormVValueRegister);
            // Timer callbacks run outside the renderer's sync context, so the shared state, the
            // chart refresh and re-render must go through InvokeAsync.
            await InvokeAsync(() =>
            {
                if (!_timer.Enabled)
                    return;
                _Interval++;
                // Rounded to three decimals, so 12.34567 becomes 12.346, the same value stored in
                // the live chart point.
                CalResponse = (float)Math.Round(result, 3);
                // _Interval is incremented first, so the points of each live run are numbered 1,
                // 2, 3 and so on.
                LiveDataCollection.Add(new CalibrationLiveChartModel() { Interval = _Interval, Response = (float)Math.Round(result, 3) });
                if (result > MaxLiveChartValue)
                    MaxLiveChartValue = result + 10;
                LiveChart.RefreshData();
                StateHasChanged();
            });
        }
    }

    private List<CalibrationLiveChartModel> LiveDataCollection { get; set; } = new List<CalibrationLiveChartModel>();

    /// <summary>
    /// Writes 0x1 to the operation-mode register before resetting the page. It then clears all
    /// captured values and the calibration chart, opens the Zero step with a read-only box, and
    /// enables the timer so live readings start.
    /// </summary>
    private async void StartNewCalibrationAsync()
    {
        await modbusService.WriteRtuByteHoldingRegister(_SlaveID, Connectivity.Modbus.ConnectIONModbusService.ConnectIONModbusAddress.OperationModeRegister, 0x1 );
        
        NewCalStarted = false;
        _timer.Enabled = true;
        ButtonsDisabled = true;
        CanNavigate = false;
        _Interval = 0;
        CalResponseString = $"{GetLocalised["ZeroResponse"]}:";
        CalResponseUnits = "mV";
        CalButtonText = GetLocalised["SetZero"];
        CalBoxReadOnly = true;
        _CalStatus = CalStatus.Zero;
        CalibrationResponseFactor = 0;
        ZeroResponse = 0;
        Span1 = 0;
        Span1Response = 0;
        Span2 = 0;
        Span2Response = 0;
        Span3 = 0;
        Span3Response = 0;
        Span4 = 0;
        Span4Response = 0;
        // Stored as a short date string in the current culture. FinaliseCalibrationAsync parses it
        // back with that same culture.
        CalibrationDate = DateTime.Now.ToString("d",CultureInfo.CurrentCulture);
        if (CalibrationChartData.Any())
        {
            CalibrationChartData.Clear();
        }

        await InvokeAsync(() =>
        {
            CalibrationChart.RefreshData();
            StateHasChanged();
        });

    }

    /// <summary>
    /// Confirms the current step and prepares the next one. Zero takes the live reading, stops the
    /// timer and opens an editable factor box with a default of 1. Each SpanN step takes a typed
    /// ppm value and restarts the timer. Each SpanNResp step takes the live mV reading, stops the
    /// timer, clears the live data and adds a point. For example, zero 0.5 mV and span 1 of 100 ppm
    /// reading 20 mV give the points (0, 0.5) and (100, 20).
    /// </summary>
    private async void SetCalSpanResponse()
    {
        int _span = 0;
        switch (_CalStatus) {
            case CalStatus.Zero:
                CalResponseString = $"{GetLocalised["ResponseFactor"]}:";
                CalResponseUnits = string.Empty;
                CalButtonText = GetLocalised["SetResponseFactor"];
                CalBoxReadOnly = false;
                // The zero response is the latest rounded live reading, captured before the timer
                // is stopped.
                ZeroResponse = CalResponse;
                _timer.Enabled = false;
                _Interval = 0;
                LiveDataCollection.Clear();
                // Prefills the now editable box with a response factor of 1.
                CalResponse = 1;
                _CalStatus = CalStatus.CalResponseFactor;

                // The zero response is plotted at span 0.
                CalibrationChartData.Add(new CalibrationChartModel() {Span = 0, Response = ZeroResponse });
                    break;
            case CalStatus.CalResponseFactor:
                _span = 1;
                CalResponseString = $"{GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "ppm";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalBoxReadOnly = false;
                _CalStatus = CalStatus.Span1;
                // Stores the factor as typed, then clears the box for the span 1 concentration.
                CalibrationResponseFactor = CalResponse;
                CalResponse = 0;
                break;
            case CalStatus.Span1:
                _span = 1;
                CalResponseString = $"{GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "mV";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span1 = CalResponse;
                CalResponse = 0;
                CalBoxReadOnly = true;
                // Restarting the timer resumes polling so the box shows the live response to span
                // 1.
                _timer.Enabled = true;
                _CalStatus = CalStatus.Span1Resp;
                break;
            case CalStatus.Span1Resp:
                _span = 2;
                CalResponseString = $"{GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "ppm";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span1Response = CalResponse;
                _timer.Enabled = false;
                LiveDataCollection.Clear();
                _Interval = 0;
                CalBoxReadOnly = false;
                CalResponse = 0;
                _CalStatus = CalStatus.Span2;

                CalibrationChartData.Add(new CalibrationChartModel() { Span = Span1, Response = Span1Response });
                    break;
            case CalStatus.Span2:
                _span = 2;
                CalResponseString = $"{GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "mV";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span2 = CalResponse;
                CalBoxReadOnly = true;
                _timer.Enabled = true;
                CalResponse = 0;
                _CalStatus = CalStatus.Span2Resp;
                break;
            case CalStatus.Span2Resp:
                _span = 3;
                CalResponseString = $"{GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "ppm";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span2Response = CalResponse;
                _timer.Enabled = false;
                LiveDataCollection.Clear();
                _Interval = 0;
                CalBoxReadOnly = false;
                CalResponse = 0;
                _CalStatus = CalStatus.Span3;

                CalibrationChartData.Add(new CalibrationChartModel() { Span = Span2, Response = Span2Response });
                    break;
            case CalStatus.Span3:
                _span = 3;
                CalResponseString = $"{GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "mV";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span3 = CalResponse;
                CalResponse = 0;
                CalBoxReadOnly = true;
                _timer.Enabled = true;
                _CalStatus = CalStatus.Span3Resp;
                break;
            case CalStatus.Span3Resp:
                _span = 4;
                CalResponseString = $"{GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "ppm";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["Span"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span3Response = CalResponse;
                CalResponse = 0;
                _timer.Enabled = false;
                LiveDataCollection.Clear();
                _Interval = 0;
                CalBoxReadOnly = false;
                _CalStatus = CalStatus.Span4;

                CalibrationChartData.Add(new CalibrationChartModel() { Span = Span3, Response = Span3Response });
                    break;
            case CalStatus.Span4:
                _span = 4;
                CalResponseString = $"{GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                CalResponseUnits = "mV";
                CalButtonText = $"{GetLocalised["Set"]} {GetLocalised["SpanResponse"]} {_span.ToString(CultureInfo.CurrentCulture)}";
                Span4 = CalResponse;
                CalResponse = 0;
                CalBoxReadOnly = true;
                _timer.Enabled = true;
                _CalStatus = CalStatus.Span4Resp;
                break;
            // Stores the last response and adds the fourth point, then hands over to
            // FinaliseCalibrationAsync. The step status and the labels are left as they are.
            case CalStatus.Span4Resp:
                _span = 4;
                Span4Response = CalResponse;
                CalResponse = 0;
                _timer.Enabled = false;
                LiveDataCollection.Clear();
                _Interval = 0;
                CalBoxReadOnly = false;

                CalibrationChartData.Add(new CalibrationChartModel() { Span = Span4, Response = Span4Response });
                await FinaliseCalibrationAsync();

                break;
        }

        // The calibration chart is refreshed after every step, through InvokeAsync like the timer
        // path.
        await InvokeAsync(() =>
        {
            CalibrationChart.RefreshData();
            StateHasChanged();
        });

    }

    /// <summary>
    /// Stops the timer and unlocks the buttons and navigation before asking, so cancelling the
    /// dialog still leaves a usable page. A cancelled dialog keeps the values on the page only,
    /// where they can still be saved to file.
    /// </summary>
    private async Task FinaliseCalibrationAsync()
    {
        _timer.Stop();
        ButtonsDisabled = false;
        CanNavigate = true;
        
        var parameters = new DialogParameters<AreYouSureDialog>();
        parameters.Add(x => x.DialogTitleContent,
            new DialogTitleContent
            {
                Content = GetLocalised["AYSOverwriteCal"],
                Title = GetLocalised["OverwriteCal"]
            });

        var dialog = await DialogService.ShowAsync<AreYouSureDialog>("AYS", parameters);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            ConnectIONCalibrationModel model = new ConnectIONCalibrationModel()
            {
                CalibrationResponseFactor = this.CalibrationResponseFactor,
                ZeroResponse = this.ZeroResponse,
                Span1 = this.Span1,
                Span1Response = this.Span1Response,
                Span2 = this.Span2,
                Span2Response = this.Span2Response,
                Span3 = this.Span3,
                Span3Response = this.Span3Response,
                Span4 = this.Span4,
                Span4Response = this.Span4Response
            };
            // If the date string does not parse, the model's CalibrationDate keeps its default
            // value.
            if (DateTime.TryParse(CalibrationDate, CultureInfo.CurrentCulture, DateTimeStyles.None,
                    out var dateTime))
            {
                model.CalibrationDate = dateTime;
            }

            await SendCalibrationToBoard(model);
        }
    }

    /// <summary>
    /// Runs three Modbus steps in order, with a 50 ms pause between them: switch to CONFIG mode,
    /// write the calibration registers, then switch back to NORMAL mode. The first false result
    /// ends the sequence and shows the error snackbar, so the success message appears only when all
    /// three steps succeed.
    /// </summary>
    private async Task SendCalibrationToBoard(ConnectIONCalibrationModel model)
    {
        //Save ConnectION into mode 1
        var writeToMode = await modbusService.SetOperationMode(_SlaveID, ConnectIONModbusService.WorkingModes.CONFIG);
        if (writeToMode)
        {
            await Task.Delay(50);
            var writeReg = await modbusService.WriteRtuCalibrationToBoard(_SlaveID, model);
            if (writeReg)
            {
                await Task.Delay(50);
                var mode = await modbusService.SetOperationMode(_SlaveID, ConnectIONModbusService.WorkingModes.NORMAL);
                if (mode)
                {
                    Snackbar.Add(GetLocalised["CalSaved"], Severity.Success, x => x.SnackbarVariant = Variant.Outlined);
                    return;
                }
            }
        }
        Snackbar.Add(GetLocalised["ErrorWriteBoard"], Severity.Error);
    }

    /// <summary>
    /// Detaches the handler, so elapsed events no longer call OnTimedEvent on this component.
    /// </summary>
    void IDisposable.Dispose()
    {
        _timer.Elapsed -= OnTimedEvent;
    }

    /// <summary>
    /// The dialog returns the chosen name in Data. A null or empty name ends the method without
    /// saving. Success is reported only when the storage helper returns true; a false result shows
    /// nothing.
    /// </summary>
    private async void SaveCalibration()
    {
        var dialog = await DialogService.ShowAsync<SaveCalibrationDialog>("Save Calibration");
        var result = await dialog.Result;
        if(!result.Canceled)
        {
            if(result.Data == null)
                return;
            if(!string.IsNullOrEmpty(result.Data.ToString()))
            {
                string _calName = result.Data.ToString();

                ConnectIONCalibrationModel _model = new ConnectIONCalibrationModel()
                {
                    ZeroResponse = this.ZeroResponse,
                    Span1 = this.Span1,
                    Span1Response = this.Span1Response,
                    Span2 = this.Span2,
                    Span2Response = this.Span2Response,
                    Span3 = this.Span3,
                    Span3Response = this.Span3Response,
                    Span4Response = this.Span4Response,
                    Span4 = this.Span4,
                    CalibrationResponseFactor = this.CalibrationResponseFactor
                };

                // This parse passes no culture argument, unlike FinaliseCalibrationAsync. On
                // failure the model keeps its default date.
                if (DateTime.TryParse(CalibrationDate, out DateTime _dt))
                    _model.CalibrationDate = _dt;

                if(await fileStorage.ConnectIONStorageHelper.SaveConnectIONCalibration(_model,_calName))
                {
                    Snackbar.Add(GetLocalised["CalSaved"],Severity.Success, x => x.SnackbarVariant = Variant.Outlined);
                }
            }
        }
    }

    /// <summary>
    /// The load dialog opens only when at least one saved calibration name exists. The chosen name
    /// is loaded and shown through UpdateUICalibration, and a null model changes nothing.
    /// </summary>
    private async void LoadCalibrations()
    {
        var saveList = fileStorage.ConnectIONStorageHelper.GetConnetIONCalibrationNames();
        if (saveList.Any())
        {
            DialogParameters<LoadCalibrationDialog> _dialogParameter = new DialogParameters<LoadCalibrationDialog>
            {
                { x => x.Calibrations, saveList.ToList() }
            };

            var _dialog = await DialogService.ShowAsync<LoadCalibrationDialog>("Load Calibration", _dialogParameter);
            var _result = await _dialog.Result;

            if (!_result.Canceled)
            {
                if (!String.IsNullOrEmpty(_result.Data?.ToString()))
                {
                    var loadModel = await fileStorage.ConnectIONStorageHelper.LoadConnectIONCalibration(_result.Data.ToString());
                    if (loadModel != null)
                    {
                        await UpdateUICalibration(loadModel);
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Copies every value into the page fields and rebuilds the calibration chart. A point is added
    /// only when its values are positive, so a loaded calibration with Span3 of 0 shows the zero,
    /// span 1, span 2 and span 4 points. A zero response of 0 or below is not plotted.
    /// </summary>
    private async Task UpdateUICalibration(ConnectIONCalibrationModel model)
    {
        CalibrationResponseFactor = model.CalibrationResponseFactor;
        ZeroResponse = model.ZeroResponse;
        Span1 = model.Span1;
        Span1Response = model.Span1Response;
        Span2 = model.Span2;
        Span2Response = model.Span2Response;
        Span3 = model.Span3;
        Span3Response = model.Span3Response;
        Span4 = model.Span4;
        Span4Response= model.Span4Response;
        CalibrationDate = model.CalibrationDate.ToString("d",CultureInfo.CurrentCulture);

        if (CalibrationChartData.Any())
        {
            CalibrationChartData.Clear();
        }

        if(ZeroResponse > 0)
            CalibrationChartData.Add(new CalibrationChartModel() { Span=0, Response = model.ZeroResponse });
        if(Span1 > 0 && Span1Response > 0)
            CalibrationChartData.Add(new CalibrationChartModel() { Span = Span1, Response = model.Span1Response});
        if (Span2 > 0 && Span2Response > 0)
            CalibrationChartData.Add(new CalibrationChartModel() { Span = Span2, Response = model.Span2Response });
        if (Span3 > 0 && Span3Response > 0)
            CalibrationChartData.Add(new CalibrationChartModel() { Span = Span3, Response = model.Span3Response });
        if (Span4 > 0 && Span4Response > 0)
            CalibrationChartData.Add(new CalibrationChartModel() { Span = Span4, Response = model.Span4Response });

        await InvokeAsync(() =>
        {
            CalibrationChart.RefreshData();
            StateHasChanged();
        });

    }

    /// <summary>
    /// Re-renders first, then cancels the location change while CanNavigate is false, from the
    /// start of a calibration until FinaliseCalibrationAsync runs.
    /// </summary>
    async Task OnBeforeInternalNavigation(LocationChangingContext locationChangingContext)
    {
        await InvokeAsync(StateHasChanged);
        if (!CanNavigate)
        {
            locationChangingContext.PreventNavigation();
        }
    }
}
