/*
 * Maps Panther instrument models to and from the database models used by the repositories.
 * Gastables are copied field for field in both directions, while calibrations, settings and master
 * datalogs convert one way, parsing date strings with the en-GB culture and converting gas factors
 * to double. The calibration and settings converters return null on any exception, whereas the
 * datalog converter lets parse errors propagate to the caller.
 */
using BrateNex.ClassLibrary.InstrumentModels.Panther;
using BrateNex.Database.Models.Panther;
using System;
using System.Globalization;
using System.Linq;

namespace BrateNex.Database.Utilities
{
    public static class PantherSQLConversionHelper
    {
        public static PantherGastableDbModel ConvertPantherGastableToDbFormat(PantherGastableModel gastable)
        {
            // Id is left at its default, and PantherGastableRepo.UpsertAsync matches on Version
            // and replaces Id with the stored one when a row exists.
            return new PantherGastableDbModel { GasTableFile = gastable.GasTableFile, InRelease = gastable.InRelease,InTest =  gastable.InTest,  ReleaseDate = gastable.ReleaseDate, ReleaseNotes = gastable.ReleaseNotes, Version = gastable.Version, ReleasedBy = gastable.ReleasedBy };
        }

        public static PantherGastableModel ConvertPantherGastableDbFormatToModel(PantherGastableDbModel model)
        {
            // A null input, such as a missed lookup from PantherGastableRepo.GetAsync, yields null
            // rather than throwing.
            if (model == null) { return null; }
            return new PantherGastableModel { GasTableFile = model.GasTableFile, InRelease = model.InRelease, InTest = model.InTest, ReleaseDate = model.ReleaseDate, ReleaseNotes = model.ReleaseNotes, Version = model.Version, ReleasedBy=  model.ReleasedBy };
        }

        /// <summary>
        /// The serial number and active flag come from the caller rather than the model, filling
        /// InstrumentSerialNumber and SavedOnInstrument.
        /// </summary>
        public static PantherCalibrationDbModel? ConvertPantherCalibrationToDbFormat(PantherCalibrationModel model, string serialNumber, bool active)
        {
            try
            {
                return new()
                {
                    CalibrationName = model.CalibrationName,
                    
                    CalibrationDate = DateTime.ParseExact(model.CalibrationDate, "d", new CultureInfo("en-GB")),
                    CalibrationRemindDate = DateTime.ParseExact(model.CalibrationRemindDate, "d", new CultureInfo("en-GB")),
                    InstrumentSerialNumber = serialNumber,

                    CalGas = model.CalGas.GasName,
                    CalRF = Convert.ToDouble(model.CalGas.RF),
                    CalMW = Convert.ToDouble(model.CalGas.MW),
                    Operator = model.Operator,
                    IsPending = model.PendingCal,
                    Span1 = Convert.ToDouble(model.Span1),
                    Span1Val = model.Span1Val,
                    CalType = model.CalType,
                    SavedOnInstrument = active,
                    Span1Resp= model.Span1_Resp,
                    LeakRate = model.LeakRate,
                    Temperature = model.Temperature,
                    Pressure = model.Pressure,
                    ZeroPressure = model.ZeroPressure,
                    ZeroReading = model.ZeroReading,
                    ZeroTemperature = model.ZeroTemperature,
                    Units= model.Units
                };
            }
            catch (Exception e)
            {
                return null;
            }
            
        }

        public static PantherSettingsDbModel ConvertPantherSettingsToDbFormat(PantherSettings gcSettings, string serialNo)
        {
            try
            {
                // SavedOnDevice is always set true here, and a null DetectGas or a failed number
                // conversion makes the method return null instead of a model.
                return new()
                {
                    DisplayBrightness = gcSettings.DisplayBrightness,
                    DetectionGas = gcSettings.DetectGas.GasName,
                    DetectionRF = Convert.ToDouble(gcSettings.DetectGas.RF),
                    DetectionMW = Convert.ToDouble(gcSettings.DetectGas.MW),
                    Sensitivity = gcSettings.Sensitivity,
                    AlarmSounder = gcSettings.SounderLevel,
                    VibrationActive = gcSettings.VibrationActive,
                    ConfigName = gcSettings.ConfigName,
                    PeakHold = gcSettings.PeakHold,
                    SerialNumber = serialNo,
                    DoubleFormat = gcSettings.DoubleFormat,
                    BLEActive = gcSettings.BLEActive,
                    Units = gcSettings.Units,
                    DisplayTimeout = gcSettings.DisplayTimeout,
                    ReadingDisplay = gcSettings.DisplayType,
                    SavedOnDevice = true
                };
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other converters there is no catch, so an unparsable StartTime or EndTime
        /// throws out of this method.
        /// </summary>
        public static PantherMasterDatalogDbModel ConvertPantherMasterDatalogToDbFormat(PantherMasterDatalogModel model, string serialNumber, string _dateFormat, string _hourFormat)
        {
            // Average and PeakReading are rounded to 12 decimal places before storing.
            var dbModel = new PantherMasterDatalogDbModel()
            {
                Assignee = model.Assignee,
                Average = Math.Round(model.Average, 12),
                HighAlarmSetting = model.HighAlarmSetting,
                LowAlarmSetting = model.LowAlarmSetting,
                CalibrationFile = model.CalibrationFile,
                DetectionGas = model.DetectionGas,
                EndTime = DateTime.Parse(model.EndTime, CultureInfo.CreateSpecificCulture("en-GB")),
                Name = DateTime.Parse(model.StartTime, CultureInfo.CreateSpecificCulture("en-GB")).ToString("G", CultureInfo.CreateSpecificCulture("en-GB")),
                StartTime = DateTime.Parse(model.StartTime, CultureInfo.CreateSpecificCulture("en-GB")),
                PeakReading = Math.Round(model.PeakReading, 12),
                SerialNumber = serialNumber,
                TotalReadings = model.TotalReadings,
                Zone = model.Zone,
                Units = model.Units.ToString()
            };

            // StartTime has already been parsed with the same culture above, so this check passes
            // whenever the method reaches it, and Name is replaced by the caller's format.
            if (DateTime.TryParse(model.StartTime, CultureInfo.CreateSpecificCulture("en-GB"), DateTimeStyles.None, out DateTime parsedTest))
            {
                // The pattern joins the two format arguments with a space, so "dd/MM/yyyy" and
                // "HH:mm" give "dd/MM/yyyy HH:mm".
                dbModel.Name = parsedTest.ToString($"{_dateFormat} {_hourFormat}");
            }

            return dbModel;
        }
    }
}
