/*
 * Keeps gain and exposure controls in step with the camera's EGB interface in both directions, and
 * enables exposure editing according to the trigger method. The constructor loads ranges and
 * current values into the spin editors. It then registers router callbacks on the trunk for gain,
 * exposure, exposure range and trigger method changes. Server changes are read on the raising
 * thread and posted to the UI thread with a fired-by-server flag set, so the user-edit handlers do
 * not send them back. Each update sets an event that InitializeDone waits on, and the EGB
 * interface is looked up once and cached.
 */
using System;
using System.Windows.Controls;
using System.Threading;

using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.TreePattern.Interfaces;

using DevComponents.WpfRibbon;

namespace Fenreria.Source.Pyrocam.IV.UI;
/// <summary>
/// Interaction logic for PyrocamIVEGBUI.xaml
/// </summary>
public partial class PyrocamIVEGBUI : IVisibilityPersistence, IInitialized
{
    private readonly ICoreLogicTrunk _pyrocamIVCoreLogicTrunk;

    private readonly IConsumer _consumer;

    /// <summary>
    /// This flag and _gainFiredByServer are true only while code writes a camera value into the
    /// matching controls; the Control_ handlers then return early so the value is not written back
    /// to the camera.
    /// </summary>
    private bool _exposureFiredByServer;

    private bool _gainFiredByServer;

    /// <summary>
    /// Each of the three events starts unset and is set by the matching server update;
    /// InitializeDone waits on all of them.
    /// </summary>
    private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);

    private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);

    /// <summary>
    /// True for the whole constructor, so value changes made while the controls are set up are not
    /// sent to the camera.
    /// </summary>
    private bool _constructing;

    private readonly ManualResetEvent _triggerMethodEvent = new ManualResetEvent(false);

    public PyrocamIVEGBUI(ISupportGetInterfaceX trunk)
    {
        _constructing = true;

        InitializeComponent();

        _pyrocamIVCoreLogicTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString())!;

        _consumer = _pyrocamIVCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

        // The handlers are attached before the Init calls, so the Value assignments there raise
        // ValueChanged; _constructing and the fired-by-server flags keep those changes from
        // reaching the camera.
        spinEditExposure.ValueChanged += Control_ExposureChanged;
        spinEditGain.ValueChanged += Control_GainChanged;

        InitExposureControl();
        InitGainControl();

        var egbRouter = new EGBRouter("PyrocamVIEGBUI");
        egbRouter.GainChange += GainChanged;
        egbRouter.ExposureChange += ExposureChanged;
        egbRouter.ExposureRangeChange += ExposureRangeChange;

        var tmrouter = new TriggerMethodRouter("PyrocamIVEGBUI");
        tmrouter.TriggerMethodChange += TriggerMethodChanged;

        // An exception from any of these four calls skips the calls after it and goes to the error
        // handler; construction still completes.
        try
        {
            _pyrocamIVCoreLogicTrunk.AddCallback(egbRouter);
            _pyrocamIVCoreLogicTrunk.EventRefresh(egbRouter);
            _pyrocamIVCoreLogicTrunk.AddCallback(tmrouter);
            _pyrocamIVCoreLogicTrunk.EventRefresh(tmrouter);
        }
        catch (Exception cex)
        {
            _consumer.CoreErrorHandler(cex);
        }

        _constructing = false;
    }

    /// <summary>
    /// Reads the gain range, step, units and current value and loads them into the gain spin
    /// editor. The limits are rounded to two decimals (a minimum of 1.236 becomes 1.24), while the
    /// step and the current value are used as read. If the EGB lookup or any read fails, the error
    /// is reported and the control keeps its existing settings.
    /// </summary>
    private void InitGainControl()
    {
        double minimumGain;
        double maximumGain;
        double increment;
        string units;
        double gain;

        try
        {
            EGB.GetGainRange(out minimumGain, out maximumGain, out increment, out units);
            gain = EGB.Gain;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
            return;
        }

        _gainFiredByServer = true;

        spinEditGain.Minimum = (decimal)Math.Round(minimumGain, 2);
        spinEditGain.Maximum = (decimal)Math.Round(maximumGain, 2);
        spinEditGain.Change = (decimal)increment;
        spinEditGain.Value = (decimal)gain;
        gainUnits.Text = units;

        _gainFiredByServer = false;
    }

    /// <summary>
    /// Same steps as InitGainControl, applied to the exposure spin editor and its units text.
    /// </summary>
    private void InitExposureControl()
    {
        double minimumExposure;
        double maximumExposure;
        double increment;
        string units;
        double exposure;

        try
        {
            EGB.GetExposureRange(out minimumExposure, out maximumExposure, out increment, out units);
            exposure = EGB.Exposure;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
            return;
        }

        _exposureFiredByServer = true;

        spinEditExposure.Minimum = (decimal)Math.Round(minimumExposure, 2);
        spinEditExposure.Maximum = (decimal)Math.Round(maximumExposure, 2);
        spinEditExposure.Change = (decimal)increment;
        spinEditExposure.Value = (decimal)exposure;
        exposureUnits.Text = units;

        _exposureFiredByServer = false;
    }

    /// <summary>
    /// The sender must be an IEGB. Its range, step and units are applied to the spin editor without
    /// rounding, with the flag set so that a ValueChanged raised while the limits change is not
    /// sent to the camera.
    /// </summary>
    private void ExposureRangeChange(object sender)
    {
        if (sender is not IEGB egb)
        {
            throw new InvalidOperationException("Expected an IEGB here");
        }

        double max = 0.0d;
        double min = 0.0d;
        double increment = 0.0d;
        string units = String.Empty;

        try
        {
            egb.GetExposureRange(out min, out max, out increment, out units);
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
        }

        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                                                                                {
                                                                                                    _exposureFiredByServer = true;
                                                                                                    spinEditExposure.Maximum = (decimal)max;
                                                                                                    spinEditExposure.Minimum = (decimal)min;
                                                                                                    spinEditExposure.Change = (decimal)increment;
                                                                                                    exposureUnits.Text = units;
                                                                                                    _exposureFiredByServer = false;
                                                                                                }));
    }

    /// <summary>
    /// Writes a user edit of the exposure spin editor to the camera as a double. It does nothing
    /// during construction or while a server value is being shown, and a failure from the setter
    /// goes to the error handler.
    /// </summary>
    public void Control_ExposureChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
    {
        if (_constructing)
        {
            return;
        }

        if (_exposureFiredByServer)
        {
            return;
        }

        if (_pyrocamIVCoreLogicTrunk == null)
        {
            return;
        }

        var newValue = (double)e.NewValue;
        try
        {
            EGB.Exposure = newValue;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
        }
    }

    /// <summary>
    /// The exposure is read from the sender on the calling thread. On the UI thread it is rounded
    /// to two decimals (12.3456 becomes 12.35) and copied to both the spin editor and the slider,
    /// so the two match. This update is queued at Render priority, below the Send priority used by
    /// the other handlers. A failed read returns before _exposureEvent is set.
    /// </summary>
    private void ExposureChanged(object sender)
    {
        if (sender is not IEGB camera)
        {
            throw new Exception("IEGB expected");
        }

        double exposure;
        try
        {
            exposure = camera.Exposure;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
            return;
        }

        exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
                                                                                                                {
                                                                                                                    _exposureFiredByServer = true;
                                                                                                                    spinEditExposure.Value = (decimal)Math.Round(exposure, 2);
                                                                                                                    exposureSlider.Value = (double)spinEditExposure.Value;
                                                                                                                    _exposureFiredByServer = false;
                                                                                                                    _exposureEvent.Set();
                                                                                                                }));
    }

    /// <summary>
    /// Gain counterpart of Control_ExposureChanged, with the same three early returns.
    /// </summary>
    public void Control_GainChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
    {
        if (_constructing)
        {
            return;
        }

        if (_gainFiredByServer)
        {
            return;
        }

        if (_pyrocamIVCoreLogicTrunk == null)
        {
            return;
        }

        var newValue = (double)e.NewValue;
        try
        {
            EGB.Gain = newValue;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
        }
    }

    /// <summary>
    /// Gain counterpart of ExposureChanged, queued at Send priority; _gainEvent is set after the
    /// spin editor and slider are updated.
    /// </summary>
    private void GainChanged(object sender)
    {
        if (sender is not IEGB camera)
        {
            throw new Exception("IEGB expected");
        }

        double gain;
        try
        {
            gain = camera.Gain;
        }
        catch (Exception ex)
        {
            _consumer.CoreErrorHandler(ex);
            return;
        }

        gainSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                                                                                                {
                                                                                                                    _gainFiredByServer = true;
                                                                                                                    spinEditGain.Value = (decimal)Math.Round(gain, 2);
                                                                                                                    gainSlider.Value = (double)spinEditGain.Value;
                                                                                                                    _gainFiredByServer = false;
                                                                                                                    _gainEvent.Set();
                                                                                                                }));
    }

    /// <summary>
    /// The gain maximum is read from the cached EGB object, not from the sender, and the trigger
    /// method is read from the sender as an IPyrocamIIIRawDataSource. _triggerMethodEvent is set
    /// right after the UI update is queued, so it can be set before that update has run. A failed
    /// read is reported and returns without setting the event.
    /// </summary>
    private void TriggerMethodChanged(object sender)
    {
        var camera = sender as IPyrocamIIIRawDataSource;

        double max;
        PyrocamConsoleStructTriggerMethod triggerMethod;

        try
        {
            EGB.GetGainRange(out _, out max, out _, out _);
            triggerMethod = camera.TriggerMethod;
        }
        catch (Exception ex)
        {
            
            _consumer.CoreErrorHandler(ex);
            return;
        }

        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                                                                                {
                                                                                                    spinEditGain.Maximum = (decimal)Math.Round(max, 2);
                                                                                                    // Exposure can be edited only in pulsed trigger mode;
                                                                                                    // in any other mode both exposure controls are
                                                                                                    // disabled.
                                                                                                    bool enabled = triggerMethod == PyrocamConsoleStructTriggerMethod.PULSE;
                                                                                                    exposureSlider.IsEnabled = enabled;
                                                                                                    spinEditExposure.IsEnabled = enabled;
                                                                                                }));
        _triggerMethodEvent.Set();
    }

    #region IVisibilityPersistence Members

    /// <summary>
    /// The visibility key is the name of the EGB privilege value.
    /// </summary>
    public string VisibilityPersistenceString => PyrocamIIIPrivileges.EGB_PRIVILEGE.ToString();

    #endregion IVisibilityPersistence Members

    #region IInitialized members

    /// <summary>
    /// Waits for the gain, exposure and trigger method updates one after another, each for up to
    /// 10000 ms, so a caller can block for up to 30 seconds; a timeout returns normally.
    /// </summary>
    public void InitializeDone()
    {
        _gainEvent.WaitOne(10000);
        _exposureEvent.WaitOne(10000);
        _triggerMethodEvent.WaitOne(10000);
    }
    #endregion

    #region Supporting Functions and Properties Selectors

    private IEGB? _egb;
    /// <summary>
    /// Looks up the EGB interface on first use and caches it. A failed lookup is not cached, so
    /// every later access tries again and throws InvalidOperationException until the interface is
    /// found.
    /// </summary>
    private IEGB EGB
    {
        get
        {
            if (_egb != null)
            {
                return _egb;
            }

            _egb = _pyrocamIVCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
            if (_egb == null)
            {
                throw new InvalidOperationException("Unable to find the EGB object");
            }

            return _egb;
        }
    }
    #endregion
}
