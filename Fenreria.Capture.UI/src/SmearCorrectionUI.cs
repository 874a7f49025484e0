using System;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Capture.UI
{
    /// <summary>
    /// The capture tab's smear correction bar: turns the data source's smear correction on or off
    /// and sets the direction it corrects along; shown only while the source supports it.
    /// </summary>
    public class SmearCorrectionUI : RibbonBar, IVisibilityPersistence
    {
        private readonly ISmearCorrection _smearCorrection;
        private readonly ButtonDropDown _on = new ButtonDropDown { Header = "Smear Correction", IsCheckable = true };
        private readonly ButtonDropDown _vertical = new ButtonDropDown { Header = "Vertical", IsCheckable = true };
        private readonly ButtonDropDown _horizontal = new ButtonDropDown { Header = "Horizontal", IsCheckable = true };

        public SmearCorrectionUI(ICoreLogicTrunk dataSourceTrunk)
        {
            // The trunk creates its smear corrector with its processor.
            dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString());
            _smearCorrection = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.SMEAR_CORRECTOR.ToString()) as ISmearCorrection
                ?? throw new InvalidOperationException("SmearCorrectionUI found no smear correction in the data source trunk");
            Header = "Smear Correction";
            // The check state after the click is written straight to the corrector.
            _on.Click += (s, e) => _smearCorrection.On = _on.IsChecked;
            // Vertical and horizontal work as a pair: setting one direction and refreshing
            // unchecks the other button.
            _vertical.Click += (s, e) => SetDirection(SmearCorrectionDirection.VERTICAL);
            _horizontal.Click += (s, e) => SetDirection(SmearCorrectionDirection.HORIZONTAL);
            Items.Add(_on);
            Items.Add(_vertical);
            Items.Add(_horizontal);

            var router = new SmearCorrectionRouter();
            router.EnabledChanged += (s, e) => Refresh();
            // Visibility is set through the dispatcher, so the callback may arrive on any thread.
            // While smear correction is unsupported, the bar is collapsed.
            router.IsSupportedChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
                Visibility = e.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
            _smearCorrection.AddCallback(router);
            // Registering first and then asking for the current state gives the bar its first
            // visibility without waiting for a change.
            _smearCorrection.EventRefresh(router);
            Refresh();
        }

        /// <summary>
        /// The key under which the shown or hidden state of this bar is kept.
        /// </summary>
        public string VisibilityPersistenceString => CapturePrivileges.SMEAR_CORRECTION_PRIVELEGE.ToString();

        private void SetDirection(SmearCorrectionDirection direction)
        {
            _smearCorrection.Direction = direction;
            Refresh();
        }

        private void Refresh()
        {
            // WPF controls may only be touched on their dispatcher's thread, and Refresh is also
            // reached from the router's callbacks.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _on.IsChecked = _smearCorrection.On;
                _vertical.IsChecked = _smearCorrection.Direction == SmearCorrectionDirection.VERTICAL;
                _horizontal.IsChecked = _smearCorrection.Direction == SmearCorrectionDirection.HORIZONTAL;
            }));
        }
    }
}
