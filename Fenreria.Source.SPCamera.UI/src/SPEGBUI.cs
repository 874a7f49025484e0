using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera.UI
{
    /// <summary>
    /// The SP camera's exposure (ms), gain (dB) and black level: each shows the camera's value and
    /// range as its EGB reports them, and sends what the user enters to the EGB off the UI thread.
    /// </summary>
    public class SPEGBUI : RibbonBar
    {
        private readonly ICoreLogicTrunk _spTrunk;
        private readonly IConsumer _consumer;
        private readonly EGBRouter _egbRouter = new EGBRouter(nameof(SPEGBUI));
        private readonly SpinEdit _exposure = new SpinEdit { Width = 80 };
        private readonly SpinEdit _gain = new SpinEdit { Width = 80 };
        private readonly SpinEdit _blacklevel = new SpinEdit { Width = 80 };
        /// <summary>
        /// True only while Show writes the spins on the UI thread, so their ValueChanged handlers
        /// do not send the server's own values back to the EGB.
        /// </summary>
        private bool _firedFromServer;

        public SPEGBUI(ICoreLogicTrunk trunk)
        {
            Header = "Exposure";
            // Callbacks and EGB lookups go through the raw data source trunk that the given trunk
            // hands out, not through the given trunk itself.
            _spTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = _spTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            var panel = new StackPanel { Margin = new Thickness(4) };
            AddRow(panel, "Exposure (ms)", _exposure, (egb, value) => egb.Exposure = value);
            AddRow(panel, "Gain (dB)", _gain, (egb, value) => egb.Gain = value);
            // The EGB's black level is an int, so the spin's value is truncated: 12.9 is sent as
            // 12.
            AddRow(panel, "Black level", _blacklevel, (egb, value) => egb.Blacklevel = (int)value);
            Items.Add(panel);

            // Value and range notices all re-read every value and range through Show.
            _egbRouter.ExposureChange += sender => Show(sender);
            _egbRouter.ExposureRangeChange += sender => Show(sender);
            _egbRouter.GainChange += sender => Show(sender);
            _egbRouter.BlacklevelChange += sender => Show(sender);
            _spTrunk.AddCallback(_egbRouter);
            _spTrunk.EventRefresh(_egbRouter);
        }

        private void AddRow(Panel panel, string label, SpinEdit spin, Action<IEGB, double> set)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(new TextBlock { Text = label, Width = 80, VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(spin);
            panel.Children.Add(row);
            spin.ValueChanged += (sender, e) =>
            {
                // A change made by Show is not sent back.
                if (_firedFromServer)
                    return;
                // The new value is read here on the UI thread, before the worker thread starts.
                var value = (double)e.NewValue;
                // Each change starts its own thread, so a slow EGB call does not block the UI. Two
                // quick changes run on separate threads with no order between them.
                new Thread(() =>
                {
                    // The EGB is looked up on each change. A failure goes to the consumer instead
                    // of ending the process on an unhandled thread exception.
                    try
                    {
                        set((IEGB)_spTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()), value);
                    }
                    catch (Exception ex)
                    {
                        _consumer?.CoreErrorHandler(ex);
                    }
                }).Start();
            };
        }

        /// <summary>
        /// Reads the EGB's values and ranges where the notice arrives and shows them on the UI thread.
        /// </summary>
        private void Show(object sender)
        {
            if (!(sender is IEGB egb))
                return;
            double exposure, gain, exposureMin, exposureMax, gainMin, gainMax;
            int blacklevel, blackMin, blackMax;
            // All reads happen on the notifying thread before anything is dispatched. If any read
            // throws, the spins keep their old values rather than being half updated.
            try
            {
                egb.GetExposureRange(out exposureMin, out exposureMax, out _, out _);
                egb.GetGainRange(out gainMin, out gainMax, out _, out _);
                egb.GetBlacklevelRange(out blackMin, out blackMax);
                exposure = egb.Exposure;
                gain = egb.Gain;
                blacklevel = egb.Blacklevel;
            }
            catch (Exception ex)
            {
                _consumer?.CoreErrorHandler(ex);
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is set and cleared on the UI thread around the three writes, so the
                // ValueChanged they raise returns early.
                _firedFromServer = true;
                Set(_exposure, exposureMin, exposureMax, exposure);
                Set(_gain, gainMin, gainMax, gain);
                Set(_blacklevel, blackMin, blackMax, blacklevel);
                _firedFromServer = false;
            }));
        }

        private static void Set(SpinEdit spin, double min, double max, double value)
        {
            spin.Minimum = (decimal)min;
            spin.Maximum = (decimal)max;
            spin.Value = (decimal)value;
        }
    }
}
