/*
 * Code-behind for a Blazor settings page. It reads, edits, saves and writes the configuration of a
 * board that is reached through a Modbus service, and it can also reprogram the board's firmware
 * over a separate serial link. On initialization it fills the option lists. Unless the board is
 * absent or in bootloader mode, it then reads board info, current settings and the PID supply flag
 * into the page's fields. The Convert* helpers map between on-screen values and the numeric codes
 * used by the board and by preset files, and UpdateSettingsUI copies a model back into the fields.
 * Firmware programming is a reply-driven state machine: StartFirmwareUpdate sends one byte, and
 * each "y" received from the IONConnectSPS link advances _ProgramState and sends the next command,
 * address or data block, until FirmwareComplete or FirmwareUpdatedFailed tears the link down.
 */
using BrateNex.ClassLibrary.InstrumentModels.ConnectION;
using BrateNex.Connectivity.Modbus;
using BrateNex.Connectivity.Services;
using BrateNex.FileStorage;
using BrateNex.Library.Dialogs.ConnectION;
using BrateNex.Library.Resources.Languages;
using BrateNex.Library.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MudBlazor;
using System.Globalization;

namespace BrateNex.Library.Pages.ConnectION
{
    [Route("/connectionsettings")]
    public partial class ConnectIONSettings : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Strings> GetLocalised { get; set; } = default!;

        [Inject]
        private PageNavigationService pageNavService { get; set; } = default!;

        [Inject]
        private IFileService fileStorage { get; set; } = default!;

        [Inject]
        private ILogger<ConnectIONSettings> logger { get; set; } = default!;

        [Inject]
        private IConnectionManager connectionManager { get; set; } = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private ConnectIONModbusService modbusService { get; set; } = default!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        /// <summary>
        /// Choice lists for the address and stop-bit selectors. The two address lists are filled
        /// once in OnInitialized. WriteSettingsToBoard maps a stop-bit value of 1 to one stop bit
        /// and anything else to two.
        /// </summary>
        public List<byte> ModbusAddressCollection { get; set; } = [];

        public List<byte> I2CAddressCollection { get; set; } = [];

        public List<byte> StopBitsCollection { get; set; } = [1, 2];

        /// <summary>
        /// Modbus slave address used for every request from this page. It starts at 1 and is
        /// replaced by the connected board's SlaveID on initialization. It changes again after a
        /// successful settings write, so that later requests reach the board at its new address.
        /// </summary>
        private byte _SlaveID = 0x01;
        /// <summary>
        /// Kept when neither the connection nor ReadBoardInfo supplies a serial number.
        /// </summary>
        private string _SerialNo = "Loading";
        private float _FirmwareVersion = 0;
        private float _HardwareVersion = 0;
        private bool _PIDSupply = false;

        /// <summary>
        /// Once settings are read, this holds one of the ParityCollection strings.
        /// ConvertParityToInt matches it against the localized entries and returns 0 for any string
        /// that equals none of them.
        /// </summary>
        public string ParityType = "None";
        public byte StopBit = 1;

        public float ResponseFactor { get; set; }
        public double SensorMaximum { get; set; }
        public string SensorType { get; set; }

        public bool OverrideSensorMaximum { get; set; }

        public float DACVoltage { get; set; }
        public int DACValue { get; set; }
        public float DACSensitivity { get; set; }

        public byte ModbusAddress { get; set; }
        public int BaudRate { get; set; }
        private byte I2CAddress { get; set; }

        public float AlarmThreshold { get; set; }
        public bool AlarmLatched { get; set; }

        public string LEDConfig { get; set; }
        public bool AverageMode { get; set; }

        bool NewFirmwareAvailable = false;
        private string SensorErrorText { get; set; }
        private string WorkingStatusText { get; set; }

        /// <summary>
        /// ConvertSensorTypeToInt and ConvertSensorTypeToString match these display names by exact
        /// text, so a name changed here must be changed in both switches.
        /// </summary>
        public IEnumerable<string> SensorCollection { get; set; }
        public List<string> ParityCollection { get; set; } = [];
        public List<int> BaudRateCollection { get; set; }
        public List<string> LEDConfigCollection { get; set; }

        /// <summary>
        /// Serial link used only for firmware programming, separate from the Modbus service. Its
        /// received-data event drives OnFirmwareUpdateDataReceived.
        /// </summary>
        private BrateNex.Connectivity.USB.IONConnectSPS _IONConnectSPS = new BrateNex.Connectivity.USB.IONConnectSPS();
        /// <summary>
        /// 32-bit words read from the firmware file. _firmwareListCounter indexes the next word to
        /// send.
        /// </summary>
        private List<uint> _firmwareDataList = new List<uint>();
        /// <summary>
        /// Current step of the programming state machine. Each "y" reply is handled according to
        /// this value, and each send sets it to the step whose reply is expected next.
        /// </summary>
        private BrateNex.ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.INITAL_ACK;
        /// <summary>
        /// Flash address of the next block. StartFirmwareUpdate resets it, and each data block adds
        /// four bytes per word sent.
        /// </summary>
        private uint _firmwareStartAddr = 0x8000000;
        /// <summary>
        /// Set while packing the block that holds the last word, so the reply to that block ends
        /// the update instead of starting another cycle.
        /// </summary>
        private bool _firmwareComplete = false;
        private int _firmwareListCounter = 0;

        /// <summary>
        /// True from the first byte sent until FirmwareComplete or FirmwareUpdatedFailed. While it
        /// is set, SetPIDSupply, CheckErrors, LoadSettings, SaveSettings and StartFirmwareUpdate
        /// return at once.
        /// </summary>
        private bool _firmwareUpdateBusy = false;

        public List<float> FirmwareVersions { get; set; } = [];
        public float SelectedFirmwareVersion { get; set; }
        /// <summary>
        /// Percentage of firmware words sent, from 0 to 100, set by
        /// CalculateFirmwareUpdateProgress.
        /// </summary>
        private int FirmwareProgress;

        /// <summary>
        /// As an async void override, this method's awaited reads are not waited on by the
        /// framework. The StateHasChanged calls here and inside each reader therefore refresh the
        /// page once values arrive.
        /// </summary>
        protected override async void OnInitialized()
        {
            pageNavService.PageTitle = "ION Connect " + GetLocalised["Settings"];

            // Serial number and slave address come from the connection first, so the reads below
            // address the board by its current SlaveID.
            if (connectionManager.ConnectedConnectION != null)
            {
                _SerialNo = connectionManager.ConnectedConnectION.SerialNo;
                _SlaveID = connectionManager.ConnectedConnectION.SlaveID;
            }

            SensorCollection = new List<string>
            {
                "MiniPID 2 HS",
                "MiniPID 2 PPB",
                "MiniPID 2 PPB WR",
                "MiniPID 2 PPM",
                "MiniPID 2 PPM WR",
                "MiniPID 2 10.0 eV",
                "MiniPID 2 11.7 eV",
            };

            // The order None, Even, Odd is what the parity converters rely on: indexes 0, 1 and 2
            // map to codes 1, 2 and 3.
            ParityCollection = new List<string>
            {
                GetLocalised["None"],
                GetLocalised["Even"],
                GetLocalised["Odd"]
            };

            // Addresses 1 to 246 (0x01 to 0xF6). The loop stops before 0xF7, giving 246 entries.
            for (byte i = 0x01; i < 0xF7; i++)
            {
                ModbusAddressCollection.Add(i);
            }


            // Addresses 0x10 to 0x7F, that is 16 to 127, giving 112 entries.
            for (byte i = 0x10; i < 0x80; i++)
            {
                I2CAddressCollection.Add(i);
            }

            // Only these four rates have codes in ConvertBaudRate; any other value is written as
            // code 1.
            BaudRateCollection = new List<int>
            {
                9600,
                19200,
                38400,
                115200
            };

            // The order matches the codes in ConvertLEDConfigToInt: Off is 0, On is 1, Pulse is 2.
            LEDConfigCollection = new List<string>
            {
                GetLocalised["Off"],
                GetLocalised["On"],
                GetLocalised["Pulse"]
            };

            // Runs before the bootloader check, so the firmware panel has versions even when no
            // board settings can be read.
            GetFirmwareVersions();

            // In bootloader mode, or with no board connected, board info, settings and PID supply
            // are not read. Serial number and versions keep their defaults; in bootloader mode only
            // the firmware panel is shown.
            if (connectionManager.ConnectedConnectION?.InBootloader == false)
            {
                // Each of the three reads is awaited before the next starts, so this method has
                // only one Modbus request outstanding at a time.
                await ReadBoardInfo();
                await ReadCurrentSettings();
                await GetPIDSupply();
            }
            // Set whatever the connection state, after any board reads have finished.
            NewFirmwareAvailable = true;

            StateHasChanged();
        }

        private async Task ReadBoardInfo()
        {
            var boardInfoModel = await modbusService.ReadBoardInfo(_SlaveID);

            if (boardInfoModel != null)
            {
                _SerialNo = boardInfoModel.SerialNo.ToString();
                // Versions arrive as hundredths, so a firmware value of 152 becomes 1.52. On a
                // null result all three fields keep their previous values.
                _FirmwareVersion = boardInfoModel.FirmwareVersion / 100.0f;
                _HardwareVersion = boardInfoModel.HardwareVersion / 100.0f;
            }
        }

        private async Task ReadCurrentSettings()
        {
            var settings = await modbusService.ReadSettings(_SlaveID);

            if (settings != null)
            {
                ModbusAddress = settings.ModbusSlaveAddress;
                I2CAddress = settings.I2CSlaveAddress;
                // Parity arrives as a code from 1 to 3 and is turned back into its localized name.
                // Any other code shows as None.
                ParityType = ConvertParityToString(settings.Parity);
                StopBit = (byte)settings.StopBits;

                await UpdateSettingsUI(settings);

                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task GetPIDSupply()
        {
            ushort data = await modbusService.ReadRtuSingleHoldingRegister(_SlaveID, ConnectIONModbusService.ConnectIONModbusAddress.PIDSupplyRegister);
            // Any nonzero register value counts as supplied.
            _PIDSupply = data != 0;
            await InvokeAsync(StateHasChanged);

        }
        /// <summary>
        /// Writes the opposite of the last read state: false writes 1 and true writes 0. _PIDSupply
        /// itself is not changed here; only GetPIDSupply updates it.
        /// </summary>
        private async Task SetPIDSupply()
        {
            if (_firmwareUpdateBusy) return;

            int state = !_PIDSupply ? 1 : 0;
            await modbusService.WriteRtuByteHoldingRegister(_SlaveID, ConnectIONModbusService.ConnectIONModbusAddress.PIDSupplyRegister, (byte)state);
        }

        /// <summary>
        /// Reads two status registers and maps each code to localized text. A code with no case
        /// leaves the previous text in place. For working status, 225 is the only code above 4 that
        /// has text.
        /// </summary>
        private async Task CheckErrors()
        {
            if (_firmwareUpdateBusy) return;

            var data = await modbusService.ReadRtuSingleHoldingRegister(_SlaveID, ConnectIONModbusService.ConnectIONModbusAddress.SensorErrorStatusRegister);

            switch (data)
            {
                case 0:
                    SensorErrorText = GetLocalised["None"];
                    break;
                case 1:
                    SensorErrorText = GetLocalised["LampNotIlluminated"];
                    break;
                case 2:
                    SensorErrorText = GetLocalised["ElectrodeStackMissing"];
                    break;
                case 3:
                    SensorErrorText = GetLocalised["OscillatorOverloaded"];
                    break;
                case 4:
                    SensorErrorText = GetLocalised["PowerRemoved"];
                    break;
            }

            await Task.Delay(50);

            var dataRAW = await modbusService.ReadRtuSingleHoldingRegister(_SlaveID, ConnectIONModbusService.ConnectIONModbusAddress.WorkingStatusRegister);

            switch (dataRAW)
            {
                case 0:
                    WorkingStatusText = GetLocalised["Normal"];
                    break;
                case 1:
                    WorkingStatusText = GetLocalised["MemoryError"];
                    break;
                case 2:
                    WorkingStatusText = GetLocalised["Uninitialised"];
                    break;
                case 3:
                    WorkingStatusText = GetLocalised["PIDUnpowered"];
                    break;
                case 4:
                    WorkingStatusText = GetLocalised["AlarmActive"];
                    break;
                case 225:
                    WorkingStatusText = GetLocalised["Error"];
                    break;
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Builds the board model from the page fields and writes it between a switch to CONFIG
        /// mode and a switch back to NORMAL. Each step must succeed before the next runs, and any
        /// false result falls through to the error message. AverageMode is not part of this model.
        /// </summary>
        private async Task WriteSettingsToBoard()
        {
            if (connectionManager.ConnectedConnectION?.InBootloader == true)
            {
                return;
            }

            ConnectIONSettingsModel model = new ()
            {
                AlarmLatching = AlarmLatched,
                AlarmThreshold = AlarmThreshold,
                SensorMaximum = (float)SensorMaximum,
                SensorType = ConvertSensorTypeToInt(SensorType),
                OverrideSensorMaximum = OverrideSensorMaximum,
                ModbusSlaveAddress = ModbusAddress,
                BaudRate = ConvertBaudRate(BaudRate),
                ResponseFactor = ResponseFactor,
                LEDConfig = ConvertLEDConfigToInt(LEDConfig),
                I2CSlaveAddress = I2CAddress,
                Parity = ConvertParityToInt(ParityType),
                StopBits = StopBit,
            };

            if (await modbusService.SetOperationMode(_SlaveID, ConnectIONModbusService.WorkingModes.CONFIG))
            {
                if (await modbusService.WriteRtuSettingsToBoard(_SlaveID, model))
                {
                    // The local port settings and slave address change only after the board is
                    // back in NORMAL mode. The mode changes and the write above therefore all use
                    // the settings that were in force before.
                    if (await modbusService.SetOperationMode(_SlaveID, ConnectIONModbusService.WorkingModes.NORMAL))
                    {
                        Snackbar.Add(GetLocalised["SettingsSaved"], Severity.Success, options => { options.SnackbarVariant = Variant.Outlined; });

                        // Port baud rate, parity, stop bits and slave address are set to what the
                        // board was just given, so later requests from this page use them. For
                        // example, choosing 38400 writes code 3 and sets PortBaudRate back to
                        // 38400.
                        modbusService.PortBaudRate = ConvertBaudRateToInt(model.BaudRate);
                        connectionManager.ConnectedConnectION.SlaveID = model.ModbusSlaveAddress;

                        // Parity code 0, which comes from an unmatched parity string, matches no
                        // case and leaves PortParity as it was.
                        switch (model.Parity)
                        {
                            case 1:
                                modbusService.PortParity = System.IO.Ports.Parity.None;
                                break;
                            case 2:
                                modbusService.PortParity = System.IO.Ports.Parity.Even;
                                break;
                            case 3:
                                modbusService.PortParity = System.IO.Ports.Parity.Odd;
                                break;
                        }

                        // A stop-bit value of 1 gives One; any other value gives Two.
                        modbusService.PortStopBits = model.StopBits == 1 ? System.IO.Ports.StopBits.One : System.IO.Ports.StopBits.Two;

                        _SlaveID = model.ModbusSlaveAddress;
                        return;
                    }
                }
            }
            Snackbar.Add(GetLocalised["ErrorWriteBoard"], Severity.Error);
        }

        /// <summary>
        /// Offers the stored preset names in a dialog and copies the chosen preset into the page
        /// fields only. Nothing is sent to the board until WriteSettingsToBoard runs. If no names
        /// are stored, no dialog is shown.
        /// </summary>
        private async void LoadSettings()
        {
            if (connectionManager.ConnectedConnectION?.InBootloader == true || _firmwareUpdateBusy)
            {
                return;
            }

            var settings = fileStorage.ConnectIONStorageHelper.GetConnetIONSettingsNames();

            if (settings.Any())
            {
                var parameters = new DialogParameters<LoadSettingsDialog>
                {
                    { x => x.Settings, settings.ToList() }
                };

                var dialog = await DialogService.ShowAsync<LoadSettingsDialog>("Load Settings", parameters);

                var result = await dialog.Result;

                // The dialog returns the chosen name as its data. A cancel, an empty name or a
                // preset that loads as null all leave the page unchanged.
                if (!result.Canceled && !string.IsNullOrEmpty(result.Data?.ToString()))
                {
                    var model = await fileStorage.ConnectIONStorageHelper.LoadConnectIONSettings(result.Data.ToString());

                    if (model != null)
                    {
                        await UpdateSettingsUI(model);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the sensor and alarm fields as a named preset. Addresses, parity and stop bits are
        /// not part of the preset, while AverageMode is.
        /// </summary>
        private async void SaveSettings()
        {
            if (connectionManager.ConnectedConnectION?.InBootloader == true || _firmwareUpdateBusy)
            {
                return;
            }

            var dialog = await DialogService.ShowAsync<SaveSettingsDialog>("Save Settings");

            var result = await dialog.Result;

            if (!result.Canceled && !string.IsNullOrEmpty(result.Data?.ToString()))
            {
                string settingsName = result.Data.ToString();

                ConnectIONSettingsSaveModel model = new()
                {
                    BaudRate = ConvertBaudRate(BaudRate),
                    SensorMaximum = (float)SensorMaximum,
                    OverrideSensorMaximum = OverrideSensorMaximum,
                    AlarmLatching = AlarmLatched,
                    AlarmThreshold = AlarmThreshold,
                    ResponseFactor = ResponseFactor,
                    SensorType = ConvertSensorTypeToInt(SensorType),
                    LEDConfig = ConvertLEDConfigToInt(LEDConfig),
                    AverageMode = AverageMode
                };

                var success = await fileStorage.ConnectIONStorageHelper.SaveConnectIONSettings(model, settingsName);

                // A failed save shows no message.
                if (success)
                {
                    Snackbar.Add(GetLocalised["SettingsSaved"], Severity.Success, options => { options.SnackbarVariant = Variant.Outlined; });
                }
            }
        }

        /// <summary>
        /// Used both for board reads (ConnectIONSettingsModel) and for loaded presets. This method
        /// leaves ModbusAddress, I2CAddress, parity and stop bits untouched. ReadCurrentSettings sets
        /// those itself, and a loaded preset keeps whatever values are already on screen.
        /// </summary>
        private async Task UpdateSettingsUI(ConnectIONSettingsSaveModel model)
        {
            BaudRate = ConvertBaudRateToInt(model.BaudRate);
            SensorMaximum = model.SensorMaximum;
            OverrideSensorMaximum = model.OverrideSensorMaximum;
            AlarmLatched = model.AlarmLatching;
            AlarmThreshold = model.AlarmThreshold;
            ResponseFactor = model.ResponseFactor;
            SensorType = ConvertSensorTypeToString(model.SensorType);
            LEDConfig = ConvertLEDConfigToString(model.LEDConfig);
            AverageMode = model.AverageMode;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Reads telemetry. The voltage is rounded to three decimals, so 1.23456 becomes 1.235. A
        /// null result leaves all three fields unchanged.
        /// </summary>
        private async Task ReadDAC()
        {
            var settings = await modbusService.ReadTelemetry(_SlaveID);

            if (settings != null)
            {
                DACValue = settings.DACData;
                DACVoltage = (float)Math.Round(settings.DACValue, 3);
                DACSensitivity = settings.CurrentSensitivity;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task ClearLatch()
        {
            // Writes 1 to the latch-clear register. AlarmLatched and the other page fields are not
            // re-read here.
            await modbusService.WriteRtuByteHoldingRegister(_SlaveID, ConnectIONModbusService.ConnectIONModbusAddress.AlarmClearLatchRegister, 0x01);
        }

        /// <summary>
        /// Matches against the localized names in ParityCollection: None gives 1, Even 2, Odd 3,
        /// and any other string 0. Equals is called on the argument, so parity must not be null.
        /// </summary>
        private ushort ConvertParityToInt(string parity)
        {
            if (parity.Equals(ParityCollection[0])) return 1;
            else if (parity.Equals(ParityCollection[1])) return 2;
            else if (parity.Equals(ParityCollection[2])) return 3;
            else return 0;
        }

        /// <summary>
        /// Inverse of ConvertParityToInt for codes 1 to 3. Any other code, including 0, shows as
        /// None.
        /// </summary>
        private string ConvertParityToString(int parity)
        {
            return parity switch
            {
                1 => ParityCollection[0],
                2 => ParityCollection[1],
                3 => ParityCollection[2],
                _ => ParityCollection[0]
            };
        }

        /// <summary>
        /// Exact-text match against the SensorCollection names. Codes run from 1 to 7 in list
        /// order, and null or an unknown name gives 1.
        /// </summary>
        private int ConvertSensorTypeToInt(string sensor)
        {
            int output = 1;

            switch (sensor)
            {
                case "MiniPID 2 HS":
                    output = 1;
                    break;
                case "MiniPID 2 PPB":
                    output = 2;
                    break;
                case "MiniPID 2 PPB WR":
                    output = 3;
                    break;
                case "MiniPID 2 PPM":
                    output = 4;
                    break;
                case "MiniPID 2 PPM WR":
                    output = 5;
                    break;
                case "MiniPID 2 10.0 eV":
                    output = 6;
                    break;
                case "MiniPID 2 11.7 eV":
                    output = 7;
                    break;
            }

            return output;
        }

        /// <summary>
        /// Codes 1 to 7 map back to the same names. Any other code gives "MiniPID 2 HS", the same
        /// name as code 1.
        /// </summary>
        private string ConvertSensorTypeToString(int sensor)
        {
            string output = "MiniPID 2 HS";

            switch (sensor)
            {
                case 1:
                    return "MiniPID 2 HS";
                case 2:
                    return "MiniPID 2 PPB";
                case 3:
                    return "MiniPID 2 PPB WR";
                case 4:
                    return "MiniPID 2 PPM";
                case 5:
                    return "MiniPID 2 PPM WR";
                case 6:
                    return "MiniPID 2 10.0 eV";
                case 7:
                    return "MiniPID 2 11.7 eV";
            }

            return output;
        }

        /// <summary>
        /// Compares with the current localized strings. Unmatched or null text gives 0, the same
        /// code as Off.
        /// </summary>
        private int ConvertLEDConfigToInt(string ledConfig)
        {
            if (GetLocalised["Off"] == ledConfig)
            {
                return 0;
            }

            if (GetLocalised["On"] == ledConfig)
            {
                return 1;
            }

            if (GetLocalised["Pulse"] == ledConfig)
            {
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Unknown codes show as On, while ConvertLEDConfigToInt treats unknown text as Off, so the
        /// two defaults differ.
        /// </summary>
        private string ConvertLEDConfigToString(int ledConfig)
        {
            if (ledConfig == 0)
            {
                return GetLocalised["Off"];
            }
            if (ledConfig == 1)
            {
                return GetLocalised["On"];
            }
            if (ledConfig == 2)
            {
                return GetLocalised["Pulse"];
            }

            return GetLocalised["On"];
        }

        /// <summary>
        /// Gives the board code for each listed rate; for example, 19200 gives 2. Any other rate
        /// gives 1, the code for 9600.
        /// </summary>
        private ushort ConvertBaudRate(int baud)
        {
            switch (baud)
            {
                case 9600:
                    return 0x01;
                case 19200:
                    return 0x02;
                case 38400:
                    return 0x03;
                case 115200:
                    return 0x04;
                default:

                    return 0x01;
            }
        }

        /// <summary>
        /// Inverse of ConvertBaudRate. Unknown codes give 9600, so an unknown code reads back the
        /// same as code 1.
        /// </summary>
        private int ConvertBaudRateToInt(ushort baud)
        {
            switch (baud)
            {
                case 1:
                    return 9600;
                case 2:
                    return 19200;
                case 3:
                    return 38400;
                case 4:
                    return 115200;
                default:

                    return 9600;
            }
        }

        /// <summary>
        /// Lists versions newest first, and the first entry becomes the default selection: 1.2, 1.5
        /// and 1.3 give 1.5. With no versions stored, the list stays empty and
        /// SelectedFirmwareVersion keeps 0.
        /// </summary>
        private void GetFirmwareVersions()
        {
            var fwVersions = fileStorage.ConnectIONStorageHelper.GetFirmwareVersions();

            if (fwVersions.Any())
            {
                FirmwareVersions = fwVersions.OrderDescending().ToList();
                SelectedFirmwareVersion = FirmwareVersions.FirstOrDefault();
            }
        }

        /// <summary>
        /// Confirms with a dialog, loads the selected version's words, opens the link and sends the
        /// first byte. Everything after that is driven by replies in OnFirmwareUpdateDataReceived.
        /// An empty file or a failed connection returns without setting the busy flag or showing a
        /// message.
        /// </summary>
        private async Task StartFirmwareUpdate()
        {
            if (_firmwareUpdateBusy) return;

            var dialog = await DialogService.ShowAsync<StartFirmwareDialog>("Start Firmware Update");

            var result = await dialog.Result;

            if (result.Canceled)
            {
                return;
            }

            // The invariant culture keeps the file name the same in every locale: 1.5 becomes
            // "1.5", not "1,5".
            var fw = await fileStorage.ConnectIONStorageHelper.ReadFirmwareFile(SelectedFirmwareVersion.ToString(CultureInfo.InvariantCulture));
            _firmwareDataList = fw;

            if (_firmwareDataList.Any() == true)
            {
                // Removing the handler before connecting keeps it from being attached twice if an
                // earlier update left it attached. Removing a handler that is not attached does
                // nothing.
                _IONConnectSPS.IONConnectBootloaderReceivedEvent -= OnFirmwareUpdateDataReceived;
                var result2 = await _IONConnectSPS.ConnectAsync(connectionManager.ConnectedConnectION?.COMPortName!);

                if (result2)
                {
                    // State, counters and address are all reset before the first byte goes out.
                    // The reply to that byte must find the machine at INITAL_ACK.
                    _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.INITAL_ACK;
                    _IONConnectSPS.IONConnectBootloaderReceivedEvent += OnFirmwareUpdateDataReceived;

                    _firmwareUpdateBusy = true;
                    _firmwareComplete = false;
                    _firmwareListCounter = 0;
                    _firmwareStartAddr = 0x8000000;
                    FirmwareProgress = 0;

                    byte[] initCommand = { 0x7F };

                    // A failed write tears the link down at once, and FirmwareUpdatedFailed clears
                    // the busy flag set above.
                    var result3 = await _IONConnectSPS.WriteBytes(initCommand);

                    if (!result3)
                    {
                        await FirmwareUpdatedFailed();
                    }

                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Uses the failure teardown: the handler is detached, the link is closed and the busy flag
        /// is cleared. No command is sent to the device.
        /// </summary>
        private async Task CancelFirmwareUpdate()
        {
            await FirmwareUpdatedFailed();
        }

        /// <summary>
        /// Runs for each string the link reports. Only "y" advances the update; any other reply is
        /// ignored without failing and leaves the state where it was. The reply to 0x7F starts the
        /// mass erase, the reply to the erase command sends its parameter bytes, and every reply
        /// after that drives the write cycles.
        /// </summary>
        private async void OnFirmwareUpdateDataReceived(object? sender, string data)
        {
            if (data == "y")
            {
                switch (_ProgramState)
                {
                    case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.INITAL_ACK:
                        await SendMassEraseCommand();
                        break;
                    case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.ERASING:

                        // The state moves on before the write, so the reply to these bytes is read
                        // as the start of the first write cycle.
                        _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_MEM_CMD;
                        byte[] bytes = [0xFF, 0xFF, 0x00]; //Erase all pages (always the case)
                        var result = await _IONConnectSPS.WriteBytes(bytes);

                        if (!result)
                        {
                            await FirmwareUpdatedFailed();
                        }

                        break;

                    case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_MEM_CMD:
                    case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_ADDR:
                    case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_DATA:
                        await SendNextFirmwarePacket();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a two-byte command whose second byte is the bitwise complement of the first: 0x44
        /// XOR 0xBB is 0xFF. The state becomes ERASING before sending, so the reply leads to the
        /// erase parameters.
        /// </summary>
        private async Task SendMassEraseCommand()
        {
            _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.ERASING;
            byte[] bytes = [0x44, 0xBB];
            var result3 = await _IONConnectSPS.WriteBytes(bytes);

            if (!result3)
            {
                await FirmwareUpdatedFailed();
            }
        }

        /// <summary>
        /// Each cycle of three acknowledged steps writes one block: the write command, then the
        /// start address, then up to 64 words of data. After the data is sent, the state returns to
        /// WRITE_MEM_CMD so the next "y" starts another cycle.
        /// </summary>
        private async Task SendNextFirmwarePacket()
        {
            // Checked first: once the last word has gone out, the next "y", which acknowledges
            // that final block, ends the update instead of sending another write command.
            if (_firmwareComplete)
            {
                await FirmwareComplete();
                return;
            }

            byte checksum = 0;
            int listcounter = 0;

            switch (_ProgramState)
            {
                case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_MEM_CMD:
                    _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_ADDR;
                    // Same byte-then-complement form as the erase command: 0x31 XOR 0xCE is 0xFF.
                    byte[] writeCommandBytes = [0x31, 0xCE];
                    var result2 = await _IONConnectSPS.WriteBytes(writeCommandBytes);

                    if (!result2)
                    {
                        await FirmwareUpdatedFailed();
                    }

                    break;
                case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_ADDR:
                    _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_DATA;

                    byte[] startAddressBytes = new byte[5];

                    // Address bytes go most significant first. On a little-endian machine GetBytes
                    // gives the low byte first, so Reverse is needed. For 0x08000000 the bytes are
                    // 08 00 00 00 and the XOR checksum in the fifth byte is 08. After one full
                    // block, 0x08000100 gives 08 00 01 00 with checksum 09.
                    foreach (var item in BitConverter.GetBytes(_firmwareStartAddr).Reverse())
                    {
                        startAddressBytes[listcounter++] = item;
                        checksum ^= item;
                    }

                    startAddressBytes[4] = checksum;


                    var result3 = await _IONConnectSPS.WriteBytes(startAddressBytes);
                    if (!result3)
                    {
                        await FirmwareUpdatedFailed();
                    }

                    break;
                case ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_SEND_DATA:
                    int remainingInput;
                    // A block holds at most 64 words, and fewer only in the last block. For
                    // example, 150 words are sent as 64, 64 and then 22.
                    if (_firmwareDataList.Count - _firmwareListCounter >= 64)
                    {
                        remainingInput = 64;
                    }
                    else
                    {
                        remainingInput = (byte)(_firmwareDataList.Count - _firmwareListCounter);
                    }

                    byte len = (byte)remainingInput;

                    // The first byte is the data byte count minus one, and it also seeds the
                    // checksum. For 64 words that byte is 255 and the array is 258 bytes: the
                    // count byte, 256 data bytes and the checksum. For 22 words it is 87 and the
                    // array is 90 bytes.
                    checksum = (byte)((len * 4) - 1);

                    byte[] writeBytes = new byte[(len * 4) + 2];

                    writeBytes[0] = (byte)((len * 4) - 1);

                    listcounter = 1;

                    for (int j = 0; j < len; j++)
                    {
                        // Set when the word at the last index is packed, which happens inside the
                        // final block; that block is still sent in full.
                        if (_firmwareListCounter == _firmwareDataList.Count - 1)
                        {
                            _firmwareComplete = true;
                        }

                        // Words are copied in GetBytes order without reversal, unlike the address,
                        // so each word goes out low byte first on a little-endian machine.
                        var bytes = BitConverter.GetBytes(_firmwareDataList[_firmwareListCounter]);

                        foreach (var item in bytes)
                        {
                            writeBytes[listcounter++] = item;
                            checksum ^= item;
                        }

                        _firmwareListCounter++;
                    }

                    writeBytes[writeBytes.Length - 1] = checksum;

                    // Advances by the bytes just packed, so a block of 64 words moves the address
                    // by 256 (0x100).
                    _firmwareStartAddr += (uint)(len * 4);

                    // Set before the write, so the reply to this block starts the next cycle or
                    // reaches the completion check at the top.
                    _ProgramState = ClassLibrary.InstrumentModels.ConnectION.FirmwareProgrammingState.WRITE_MEM_CMD;

                    var result4 = await _IONConnectSPS.WriteBytes(writeBytes);
                    if (!result4)
                    {
                        await FirmwareUpdatedFailed();

                    }

                    // Progress is recalculated after every data block, even when the write failed.
                    await CalculateFirmwareUpdateProgress();
                    break;

            }
        }

        /// <summary>
        /// On success, detaches and closes the link and clears the busy flag before showing the
        /// dialog. After the dialog closes, it calls DisconnectFromIONConnect on the connection
        /// manager.
        /// </summary>
        async Task FirmwareComplete()
        {
            _IONConnectSPS.IONConnectBootloaderReceivedEvent -= OnFirmwareUpdateDataReceived;
            _IONConnectSPS.Disconnect();
            _firmwareUpdateBusy = false;

            await Task.Delay(200);

            var dialog = await DialogService.ShowAsync<EndFirmwareDialog>("End Firmware Update");

            var result = await dialog.Result;
            await InvokeAsync(StateHasChanged);

            connectionManager.DisconnectFromIONConnect();
        }

        async Task CalculateFirmwareUpdateProgress()
        {
            // Share of words sent, rounded to a whole percent with halves rounded up. For example,
            // 64 of 1000 gives 6, and 5 of 200 gives 2.5, which rounds to 3.
            decimal percentage = (decimal)_firmwareListCounter / (decimal)_firmwareDataList.Count;

            FirmwareProgress = (int)Math.Round(percentage * 100.0M, MidpointRounding.AwayFromZero);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shared teardown for any failed write and for cancel. It shows no message and leaves
        /// _ProgramState and the counters as they were, because StartFirmwareUpdate resets them
        /// before the next attempt.
        /// </summary>
        async Task FirmwareUpdatedFailed()
        {
            _IONConnectSPS.IONConnectBootloaderReceivedEvent -= OnFirmwareUpdateDataReceived;
            _IONConnectSPS.Disconnect();
            _firmwareUpdateBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
