using System;
using System.Collections.Generic;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// The data source's power meter bar, shown for a source that supports a power meter: it lists the
    /// power meters that the source's power meter trunk finds, selects the one measuring the beam that
    /// goes into the camera, and opens the power meter's configuration (its wavelength).
    /// </summary>
    public class PowerMeterUI : RibbonBar, IVisibilityPersistence
    {
        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private readonly ButtonDropDown _powerMeters = new ButtonDropDown();
        private readonly ButtonDropDown _configure = new ButtonDropDown();

        public PowerMeterUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _dataSourceTrunk = dataSourceTrunk ?? throw new ArgumentNullException(nameof(dataSourceTrunk));
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            Header = Properties.Resources.powerMeter;
            _powerMeters.ToolTip = Properties.Resources.SelectTheMivelinPowerMeterThatIsMeasuringTheBeamGoingIntoTheCamera;
            _powerMeters.PopupOpened += (s, e) => FillPowerMeters();
            _configure.Header = Properties.Resources.ConfigurePowerMeter;
            _configure.Click += Configure_Click;
            Items.Add(_powerMeters);
            Items.Add(_configure);
            UpdateHeader();
        }

        /// <summary>
        /// Set while the configuration dialog is open, which the dialog clears as it closes, so that
        /// only one is open at a time.
        /// </summary>
        public bool DialogShowing { get; set; }

        public string VisibilityPersistenceString => DataSourcePrivileges.POWERMETER_PRIVILEGE.ToString();

        /// <summary>
        /// The power meters' trunk that the selected source's trunk keeps, or null without a source.
        /// </summary>
        private ISupportGetInterfaceX PowerMeterTrunk =>
            (_dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ISupportGetInterfaceX)?
                .GetInterfaceX(PowerMeterInterfaces.POWERMETER_SETTINGS.ToString()) as ISupportGetInterfaceX;

        private IPowerMeterSelectConnect SelectConnect =>
            PowerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPowerMeterSelectConnect;

        private void FillPowerMeters()
        {
            _powerMeters.Items.Clear();
            IList<IPMInfo> found = null;
            try
            {
                found = (PowerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) as IPowerMeterEnumerator)?
                    .EnumeratePowerMeters();
            }
            catch (Exception)
            {
                // A source that went away finds no power meter.
            }

            if (found == null || found.Count == 0)
            {
                _powerMeters.Items.Add(new ButtonDropDown { Header = Properties.Resources.NoPowerMetersAvailable, IsEnabled = false });
                return;
            }

            var selected = SelectConnect?.SelectedPowerMeterInfo?.ToString();
            foreach (var info in found)
            {
                var item = new ButtonDropDown { Header = info.DisplayName, Tag = info, IsCheckable = true, IsChecked = info.ToString() == selected };
                item.Click += PowerMeter_Click;
                _powerMeters.Items.Add(item);
            }
        }

        private void PowerMeter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectConnect?.SelectPowerMeter((IPMInfo)((ButtonDropDown)sender).Tag);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.powerMeterUnavailable, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            UpdateHeader();
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            if (DialogShowing || SelectConnect?.SelectedPowerMeterInfo == null)
                return;
            DialogShowing = true;
            new PowerMeterDialog(_dataSourceTrunk, this) { Owner = Application.Current?.MainWindow }.Show();
        }

        private void UpdateHeader()
        {
            IPMInfo selected = null;
            try
            {
                selected = SelectConnect?.SelectedPowerMeterInfo;
            }
            catch (Exception)
            {
                // No source, so no power meter.
            }
            _powerMeters.Header = selected?.DisplayName ?? Properties.Resources.noPowerMeter;
            _configure.IsEnabled = selected != null;
        }
    }
}
