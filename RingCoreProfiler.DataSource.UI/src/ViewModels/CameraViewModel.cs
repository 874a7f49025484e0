/*
 * Wraps one discovered data source as a list item for the device picker and builds its display
 * strings from the source's info. It does not hold its own connect logic: its toggle command is
 * the owning DeviceSelectionViewModel's ConnectCommand, run with this item as the parameter. The
 * owner sets IsConnected when it builds the item.
 */
using System;
using System.ComponentModel;
using Fenreria.Interfaces.DataSource;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace RingCoreProfiler.DataSource.UI.ViewModels
{
    public class CameraViewModel : ViewModelBase
    {
        private bool _isConnected;
        private readonly DeviceSelectionViewModel _deviceSelectionViewModel;

        public CameraViewModel(IDSInfo device, DeviceSelectionViewModel deviceSelectionViewModel)
        {
            // The null check runs before the PropertyChanged subscription, so a null owner fails
            // before any handler is attached.
            _deviceSelectionViewModel = deviceSelectionViewModel ?? throw new ArgumentNullException(nameof(deviceSelectionViewModel));
            DataSourceInfo = device;
            // This is the same command instance shared by every item, so all items enable and
            // disable together.
            ToggleConnectionCommand = deviceSelectionViewModel.ConnectCommand;
            deviceSelectionViewModel.PropertyChanged += DeviceSelectionViewModelPropertyChange;
        }

        private void DeviceSelectionViewModelPropertyChange(object sender, PropertyChangedEventArgs e)
        {
        }

        public ReactiveCommand<CameraViewModel, CameraViewModel> ToggleConnectionCommand { get; }
        public IDSInfo DataSourceInfo { get; }

        public string DeviceName => DataSourceInfo.DataSourceName;

        public string SerialNumber => DataSourceInfo.SerialNumber;

        /// <summary>
        /// With serial number "1234" this reads "Camera S/N: #1234".
        /// </summary>
        public string CameraSerialDisplay => "Camera S/N: #" + SerialNumber;

        public string IpDisplay => "IP: @" + IPAddress;

        public string IPAddress { get; }

        public bool IsConnected
        {
            get { return _isConnected; }
            internal set { UpdateProperty(ref _isConnected, value); }
        }
    }
}
