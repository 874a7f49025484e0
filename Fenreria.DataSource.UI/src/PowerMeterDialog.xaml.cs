/*
 * Lets the user pick the wavelength of the currently selected power meter. The constructor walks
 * from the data source trunk through the raw data source trunk and the power meter settings to the
 * selected meter's config. It fills the wavelength list only when every lookup succeeds. Choosing
 * a wavelength writes it to the meter and closes the dialog, and closing clears the ribbon bar's
 * DialogShowing flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Interaction logic for PowerMeterDialog.xaml
    /// </summary>
    public partial class PowerMeterDialog
    {
        private readonly IPowerMeterConfig _powerMeter;

        private readonly PowerMeterUI _ribbonBar;

        public PowerMeterDialog(
            ICoreLogicTrunk dataSourceTrunk,
            PowerMeterUI ribbonBar)
        {
            _ribbonBar = ribbonBar ?? throw new ArgumentNullException("ribbonBar");

            // Set before InitializeComponent so resource strings looked up while the XAML loads
            // use the global culture.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            InitializeComponent();

            ICoreLogicTrunk rawXTrunk = dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;

            if (rawXTrunk != null)
            {
                ISupportGetInterfaceX GetInterfaceXRawXTrunk = rawXTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString()) as ISupportGetInterfaceX;

                if (GetInterfaceXRawXTrunk != null)
                {
                    // get the selected power meters pigeon hole
                    IPowerMeterSelectConnect powerMeterConnect = GetInterfaceXRawXTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPowerMeterSelectConnect;

                    if (powerMeterConnect != null)
                    {
                        IPMInfo selectedPowerMeterInfo = powerMeterConnect.SelectedPowerMeterInfo;

                        if (selectedPowerMeterInfo != null)
                        {
                            // The selected meter's trunk is looked up by its FileName within the
                            // settings interface.
                            ICoreLogicTrunk powermeterTrunk = GetInterfaceXRawXTrunk.GetInterfaceX(selectedPowerMeterInfo.FileName) as ICoreLogicTrunk;

                            if (powermeterTrunk != null)
                            {
                                _powerMeter = (((ISupportGetInterfaceX)powermeterTrunk)?.GetInterfaceX(PowerMeterInterfaces.POWERMETER_CONFIG.ToString())) as IPowerMeterConfig;
                            }
                        }
                    }
                }
            }

            // Any failed lookup leaves _powerMeter null, so the list stays empty and no selection
            // handler is attached.
            if (_powerMeter != null)
            {
                foreach (string wavelength in _powerMeter.AvailableWaveLengths)
                {
                    SetWavelength.Items.Add(wavelength);
                }

                SetWavelength.SelectedItem = _powerMeter.WaveLength;
                // Attached after the initial SelectedItem is set, so that assignment does not
                // write the wavelength back and close the dialog.
                SetWavelength.SelectionChanged += SelectedWavelengthChanged;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _ribbonBar.DialogShowing = false;
        }

        private void SelectedWavelengthChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only reachable when _powerMeter was found, since the handler is attached only in
            // that case.
            _powerMeter.WaveLength = SetWavelength.SelectedItem.ToString();
            Close();
        }
    }
}
