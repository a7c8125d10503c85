/*
 * Declares the private state of a Blazor component routed at /jalrevodebug and disposed through
 * IDisposable: table and tab references, a refresh timer, numeric fields for pressure, pump,
 * temperature, heater, flow, motor, encoder and PID values, and references to six DevExpress
 * charts.
 */
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo.UI;
using System.Text.Json;

namespace BrateNex.Library.Pages.Jalrevo;

[Route("/jalrevodebug")]
public partial class JalrevoDebug : ComponentBase, IDisposable
{
    // ─── Private UI/chart fields ────────────────────────────────

    private MudTable<DatalogSelectionModel> datalogSelectionTable;
    private MudTable<DatalogReadingModel> datalogReadingsTable;

    /// <summary>
    /// System.Timers.Timer raises Elapsed on thread-pool threads, not on the Blazor renderer's
    /// synchronization context.
    /// </summary>
    private System.Timers.Timer _dataRefreshTimer;

    private MudTabs mainTab;
    private int _activeIndex = 0;

    private bool disableConnectBtn = false;

    private double Pressure1 = 0;
    private double Pressure2 = 0;
    private double Pressure3 = 0;

    private double PumpCurrent = 0;
    private double PumpFrequency = 0;
    private double PumpPWM = 0;

    private double PumpKI = 0;
    private double PumpKD = 0;
    private double PumpKP = 0;

    private double Temp1 = 0;
    private double Temp1CoEff = 0;

    private double Temp2 = 0;
    private double Temp2CoEff = 0;

    private double Temp3 = 0;
    private double Temp3CoEff = 0;

    /// <summary>
    /// This is the only double field here that starts at a non-zero value.
    /// </summary>
    private double HeaterPWM = 64;
    private double HeaterKp = 0;
    private double HeaterKi = 0;
    private double HeaterKd = 0;

    private double muVAPValue = 0;

    private double FlowRate1 = 0;
    private double FlowRate2 = 0;
    private double FlowRate3 = 0;

    private bool BackValveStatus = false;

    private double MotorHallEff1 = 0;
    private double MotorHallEff2 = 0;
    private double MotorHallEff3 = 0;
    private double Encoder = 0;

    private bool PID1Enable = false;
    private bool PID2Enable = false;

    private double PID1mV = 0;
    private double PID2mV = 0;

    /// <summary>
    /// Unsigned, so this count cannot be negative.
    /// </summary>
    private uint TotalValveActuations = 0;

    private int ChartInterval = 0;

    /// <summary>
    /// These chart references have no initializer, so each one is null until it is assigned.
    /// </summary>
    DevExpress.Blazor.DxChart pressureChart;
    DevExpress.Blazor.DxChart flowChart;
    DevExpress.Blazor.DxChart columnChart;
    DevExpress.Blazor.DxChart motorChart;
    DevExpress.Blazor.DxChart pumpChart;
    DevExpress.Blazor.DxChart pidsChart;

    JALREVO_CYCLE_STATUS _currentCycleStatus;
}
