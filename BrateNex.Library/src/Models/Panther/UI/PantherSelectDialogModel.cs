/*
 * Describes an instrument offered in a selection dialog; its connection type and serial number are
 * fixed at construction. RSSI and Battery go through SetProperty, so a changed value calls
 * StateHasChanged on the owning component. COMPort is a plain property and triggers nothing.
 */
using BrateNex.Connectivity.Models.Panther;
using BrateNex.Library.Helpers;

namespace BrateNex.Library.Models.Panther.UI
{
    public class PantherSelectDialogModel(ConnectionType connectionType, string serialNo) : BindableBase
    {
        public ConnectionType ConnectionType { get; private set; } = connectionType;
        public string SerialNo { get; private set; } = serialNo;

        private int _rssi;
        public int RSSI
        {
            get { return _rssi; }
            set { SetProperty(ref _rssi, value); }
        }

        private int _battery;
        public int Battery
        {
            get { return _battery; }
            set { SetProperty(ref _battery, value); }
        }

        public string COMPort { get; set; }
    }
}
