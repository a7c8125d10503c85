/*
 * Backs a settings form with option lists and the chosen value for each, plus numeric levels and
 * on or off switches. Every property wraps a private field with no checks, so a selected value
 * need not appear in its list. Sensitivity, units and reading display each come as an IEnumerable
 * of choices paired with a Selected string.
 */
using System.Collections.Generic;
using BrateNex.ClassLibrary.InstrumentModels.Panther;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherSettingsModel
    {
        private string? _configName;

        public string? ConfigName
        {
            get { return _configName; }
            set { _configName = value; }
        }

        
        private string? _targetGas;

        /// <summary>
        /// TargetGas is a plain string here, with GasList holding the choices. Nothing checks that
        /// the two agree.
        /// </summary>
        public string? TargetGas
        {
            get { return _targetGas; }
            set { _targetGas = value; }
        }

        /// <summary>
        /// GasList starts as an empty list, so items can be added right away, but the setter
        /// accepts null.
        /// </summary>
        private List<string>? _gasList = new List<string>();

        public List<string>? GasList
        {
            get { return _gasList; }
            set { _gasList = value; }
        }

        /// <summary>
        /// An IEnumerable can be a deferred query that runs again on each enumeration. Assigning a
        /// list fixes the items.
        /// </summary>
        private IEnumerable<string>? _sensitivityList;
        public IEnumerable<string>? SensitivityList
        {
            get { return _sensitivityList; }
            set { _sensitivityList = value; }
        }

        
        private string? _selectedSensitivity;

        public string? SelectedSensitivity
        {
            get { return _selectedSensitivity; }
            set { _selectedSensitivity = value; }
        }

        private IEnumerable<string>? _units;

        public IEnumerable<string>? Units
        {
            get { return _units; }
            set { _units = value; }
        }

        private string? _selectedUnits;

        public string? SelectedUnits
        {
            get { return _selectedUnits; }
            set { _selectedUnits = value; }
        }

        private IEnumerable<string>? _readingDisplayList;

        public IEnumerable<string>? ReadingDisplayList
        {
            get { return _readingDisplayList; }
            set { _readingDisplayList = value; }
        }

        private string? _selectedReadingDisplay;

        public string? SelectedReadingDisplay
        {
            get { return _selectedReadingDisplay; }
            set { _selectedReadingDisplay = value; }
        }

        /// <summary>
        /// Numeric settings default to 0 and switches to false until they are set. No range is
        /// enforced.
        /// </summary>
        private int _displayBrightness;

        public int DisplayBrightness
        {
            get { return _displayBrightness; }
            set { _displayBrightness = value; }
        }


        private int _screenTimeout;

        public int ScreenTimeout
        {
            get { return _screenTimeout; }
            set { _screenTimeout = value; }
        }

        private int _sounderLevel;

        public int SounderLevel
        {
            get { return _sounderLevel; }
            set { _sounderLevel = value; }
        }

        private bool _vibrationActive;

        public bool VibrationActive
        {
            get { return _vibrationActive; }
            set { _vibrationActive = value; }
        }

        private bool _scientificNotation;

        public bool ScientificNotation
        {
            get { return _scientificNotation; }
            set { _scientificNotation = value; }
        }

        private bool _peakHold;

        public bool PeakHold
        {
            get { return _peakHold; }
            set { _peakHold = value; }
        }

        private bool _bluetoothLE;

        public bool BluetoothLE
        {
            get { return _bluetoothLE; }
            set { _bluetoothLE = value; }
        }
    }
}
