/*
 * Routed Blazor page component that holds summary details for a device, its sensor module, factory
 * and TAC calibrations, memory and service dates. On initialization it sets the shared page title
 * through the navigation service, then fills its private fields with fixed sample values. Dates
 * are computed from the local current date, so they shift each day the page is opened.
 */
using BrateNex.Database;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace BrateNex.Library.Pages.Jalrevo;

[Route("/jalrevosummary")]
public partial class JalrevoSummary : ComponentBase, IDisposable
{
    [Inject] ISnackbar Snackbar { get; set; }
    [Inject] IStringLocalizer<Strings> GetLocalised { get; set; } = default!;
    [Inject] PageNavigationService pageNavService { get; set; }
    [Inject] ISQLCytaRenRepo dbContext { get; set; }

    private string DeviceSerialNo;
    private string SensorModuleSerialNo;
    private float FirmwareVersion;
    private string GastableName;
    private uint ModuleRuntime;
    private string FactoryCalGas;
    private string ConfigName;
    private float FactoryCalZero;
    private float FactoryCalTarget;
    private float FactoryCalResponse;
    private DateOnly FactoryCalDate;
    private float TACCalZero;
    private string TACCalGas;
    private float TACCalTarget;
    private float TACCalResponse;
    private DateOnly TACCalDate;
    private DateOnly ServiceDueDate;
    private byte MemoryUsed;
    private byte MemoryFree;
    private float RemainingLogTime;
    private float UserCalZero;
    /// <summary>
    /// Runs once per component instance; the fields are filled synchronously and the base task is
    /// returned, so nothing is awaited.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        pageNavService.PageTitle = "Jalrevo Summary";

        GenerateTestSummaryData();

        return base.OnInitializedAsync();
    }

    private void GenerateTestSummaryData()
    {
        DeviceSerialNo = "1234567890"; 
        SensorModuleSerialNo = "0987654321";
        FirmwareVersion = 1.23f; 
        GastableName = "Test Gas Table"; 
        ModuleRuntime = 1580; 
        ConfigName = "Test Config";

        FactoryCalGas = "Benzene"; 
        FactoryCalZero = 0.5f; 
        FactoryCalTarget = 1.0f; 
        FactoryCalResponse = 0.95f; 

        TACCalGas = "Butane"; 
        TACCalZero = 0.75f; 
        TACCalTarget = 1000;
        TACCalResponse = 50; 
        // DateOnly.FromDateTime drops the time of day, so this is the local date 60 days after
        // today, the same as ServiceDueDate below.
        TACCalDate = DateOnly.FromDateTime(DateTime.Now.AddDays(60)); 

        // Byte fields hold 0 to 255; the sample used and free values sum to 100.
        MemoryUsed = 60; 
        MemoryFree = 40; 
        RemainingLogTime = 55.5f; 

        // Factory calibration is placed 30 days in the past, while the service due date is 60 days
        // ahead, both taken from the local clock.
        FactoryCalDate = DateOnly.FromDateTime(DateTime.Now.AddDays(-30));
        ServiceDueDate = DateOnly.FromDateTime(DateTime.Now.AddDays(60));
    }

    void IDisposable.Dispose()
    {
    }
}
