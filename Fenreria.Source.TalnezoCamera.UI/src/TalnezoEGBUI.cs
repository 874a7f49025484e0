/*
 * A WPF ribbon bar that shows and edits a camera's exposure, gain, black level and ADC reference
 * voltage, and mirrors the server's EGBOn flag as its own visibility. The constructor resolves the
 * trunk and consumer, hooks the three routers' change events, then registers each router with the
 * trunk and refreshes it so current values get pushed. Server callbacks read the new value on the
 * calling thread and marshal the control update to the dispatcher, raising a FiredByServer flag
 * around it so the control's own change handler does not send the value back. User edits go to the
 * server through the lazily resolved EGB and AccessControl properties, and failures go to the
 * consumer's error handler. InitializeDone blocks until each first pushed value has been applied
 * or has timed out.
 */
#region Using directives

using System;
using System.CodeDom.Compiler;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Source.TalnezoCamera.UI;

public partial class TalnezoEGBUI : RibbonBar, IVisibilityPersistence, IInitialized
{
  private readonly ICoreLogicTrunk _xenTrunk;
  private readonly IConsumer _consumer;

  private readonly EGBRouter _egbRouter = new("TalnezoEGBUI");
  private readonly TalnezoAccessRouter _accessRouter = new("TalnezoEGBUI");
  private readonly TalnezoExControlRouter _exRouter = new("TalnezoEGBUI");

  /// <summary>
  /// Each event is set once the matching server value has been applied on the UI thread. None is
  /// ever reset, so InitializeDone waits only for the first arrival.
  /// </summary>
  private readonly ManualResetEvent _exposureEvent = new(false);
  private readonly ManualResetEvent _gainEvent = new(false);
  private readonly ManualResetEvent _ADCVrefEvent = new(false);
  private readonly ManualResetEvent _blacklevelEvent = new(false);
  private readonly ManualResetEvent _egbOnEvent = new(false);

  /// <summary>
  /// Each flag is true only while a server-driven value is being written into a control, so that
  /// control's change handler returns instead of echoing the value to the server.
  /// </summary>
  private bool _exposureFiredByServer;
  private bool _gainFiredByServer;
  private bool _blacklevelFiredByServer;
  private bool _visibilityFiredByServer;

  /// <summary>
  /// Filled on first use by AccessControl and EGB.
  /// </summary>
  private ITalnezoExControl _access;
  private IEGB _egb;

  public TalnezoEGBUI(ISupportGetInterfaceX dsTrunktrunk)
  {
    InitializeComponent();

    _xenTrunk =
      dsTrunktrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
    // The consumer is looked up through the trunk, so the trunk lookup must come first.
    _consumer =
      _xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
    // Handlers are attached before AddCallback and EventRefresh below, so the values pushed by the
    // refresh are not missed.
    IsVisibleChanged += TalnezoEGBUI_IsVisibleChanged;

    spinEditExposure.ValueChanged +=
      Control_ExposureChanged;

    _accessRouter.EGBOnChange +=
      _accessRouter_EGBOnChange;

    _exRouter.ADCVrefChange += ADCVrefChange;
    _egbRouter.GainChange += GainChanged;
    _egbRouter.ExposureChange += ExposureChanged;
    _egbRouter.BlacklevelChange += BlacklevelChanged;
    _egbRouter.ExposureRangeChange += ExposureRangeChange;

    // Both init methods reach the server through EGB, which needs _xenTrunk, so they must run
    // after the lookups above.
    InitGainControl();
    InitBlackLevelControl();

    try
    {
      // Each router is added and then refreshed, which makes the server fire its current values
      // into the handlers hooked above. If one call throws, the routers after it are never
      // registered.
      _xenTrunk.AddCallback(_accessRouter);
      _xenTrunk.EventRefresh(_accessRouter);
      _xenTrunk.AddCallback(_egbRouter);
      _xenTrunk.EventRefresh(_egbRouter);
      _xenTrunk.AddCallback(_exRouter);
      _xenTrunk.EventRefresh(_exRouter);
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
    }
  }

  private void TalnezoEGBUI_IsVisibleChanged(object sender,
    DependencyPropertyChangedEventArgs e)
  {
    if (_visibilityFiredByServer)
    {
      return;
    }

    if (_xenTrunk is null)
    {
      return;
    }

    var visible = Visibility == Visibility.Visible;

    // The remote EGBOn write runs on its own thread so the UI thread does not wait on it. The
    // visible value is read beforehand, on the UI thread. Remoting and socket failures are dropped
    // silently, and anything else is reported.
    new Thread(() =>
      {
        try
        {
          var access =
            (ITalnezoAccess)_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces
              .TALNEZO_ACCESS.ToString());
          access.EGBOn = visible;
        }
        catch (RemotingException)
        {
        }
        catch (SocketException)
        {
        }
        catch (Exception ex)
        {
          _consumer.CoreErrorHandler(ex);
        }
      })
      { Name = "TalnezoEGBUI_IsVisibleChanged() " + DateTime.Now.ToString("o") }
      .Start();
  }

  private void _accessRouter_EGBOnChange(object sender)
  {
    // Throws instead of reporting when the router passes a sender of the wrong type.
    if (sender is not ITalnezoAccess access)
    {
      throw new ArgumentException("ITalnezoAccess Expected!");
    }

    bool egbOn;
    try
    {
      egbOn = access.EGBOn;
    }
    catch (Exception ex)
    {
      _consumer.CoreErrorHandler(ex);
      return;
    }

    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
      new ThreadStart(() =>
      {
        // Suppresses TalnezoEGBUI_IsVisibleChanged so a server-driven change is not written back to
        // the server as EGBOn, which would loop.
        _visibilityFiredByServer = true;
        Visibility = egbOn ? Visibility.Visible : Visibility.Collapsed;
        _visibilityFiredByServer = false;
        _egbOnEvent.Set();
      }));
  }

  private void InitBlackLevelControl()
  {
    try
    {
      EGB.GetBlacklevelRange(out _, out _);
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    // The flag guards Control_BlacklevelChanged while the unit text is cleared. If the range call
    // fails, the method returns before this point and the text is left as it is.
    _blacklevelFiredByServer = true;

    blacklevelUnits.Text = string.Empty;
    _blacklevelFiredByServer = false;
  }

  private void InitGainControl()
  {
    int gain;

    try
    {
      gain = (int)EGB.Gain;
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    // The header strings are compared in menuItem_Click and CheckSelectedGain, so all three places
    // must change together. Gain 0 checks Low and gain 1 checks High. Any other value checks
    // neither entry.
    ButtonDropDown lowGain_MenuItem = new()
    {
      Role = eButtonRole.List,
      Header = "Low Gain",
    };

    lowGain_MenuItem.Click += menuItem_Click;
    lowGain_MenuItem.IsChecked = gain == 0;
    gainDropDown.Items.Add(lowGain_MenuItem);

    ButtonDropDown highGain_MenuItem = new()
    {
      Role = eButtonRole.List,
      Header = "High Gain",
    };

    highGain_MenuItem.Click += menuItem_Click;
    highGain_MenuItem.IsChecked = gain == 1;
    gainDropDown.Items.Add(highGain_MenuItem);
  }

  public void Control_ExposureChanged(object sender,
    RoutedPropertyChangedEventArgs<decimal> e)
  {
    if (_exposureFiredByServer)
    {
      return;
    }

    if (_xenTrunk is null)
    {
      return;
    }

    // The spin edit gives a decimal, and the server takes a double.
    var newval = (double)e.NewValue;

    try
    {
      EGB.Exposure = newval;
    }
    catch (Exception ee)
    {
      _consumer.CoreErrorHandler(ee);
    }
  }

  private void ExposureChanged(object sender)
  {
    if (sender is not IEGB egb)
    {
      throw new Exception("IEGB expected");
    }

    double exposure;

    try
    {
      exposure = egb.Exposure;
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    exposureSlider.Dispatcher.BeginInvoke(
      System.Windows.Threading.DispatcherPriority.Render,
      new ThreadStart(() =>
      {
        _exposureFiredByServer = true;
        // The value is rounded to three places, so 12.34567 is shown as 12.346.
        spinEditExposure.Value = (decimal)Math.Round(exposure, 3);
        _exposureFiredByServer = false;
        _exposureEvent.Set();
      }));
  }

  private void ExposureRangeChange(object sender)
  {
    if (sender is not IEGB egb)
    {
      throw new ArgumentException("Expected an IEGB here");
    }

    var units = string.Empty;
    double max;
    double min;
    double increment;

    try
    {
      egb.GetExposureRange(out min, out max, out increment, out units);
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    // Send priority puts the range ahead of queued Render-priority work, such as a pending
    // exposure value. The flag is raised so that any ValueChanged fired while the limits change is
    // ignored rather than sent to the server.
    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
      new ThreadStart(() =>
      {
        _exposureFiredByServer = true;
        spinEditExposure.Maximum = (decimal)max;
        spinEditExposure.Minimum = (decimal)min;
        spinEditExposure.Change = (decimal)increment;
        exposureUnits.Text = units;
        _exposureFiredByServer = false;
      }));
  }

  private void ADCVrefChange(object sender)
  {
    if (sender is not ITalnezoExControl exControl)
    {
      throw new Exception("ITalnezoExControl expected");
    }

    int vref;

    try
    {
      vref = exControl.ADCVref;
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    // ADCVref is only displayed, and no handler writes it back, so no suppression flag is needed.
    textBoxADCVref.Dispatcher.BeginInvoke(
      System.Windows.Threading.DispatcherPriority.Send,
      new ThreadStart(() =>
      {
        textBoxADCVref.Text = vref.ToString();
        _ADCVrefEvent.Set();
      }));
  }

  private void menuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_gainFiredByServer)
    {
      return;
    }

    if (_xenTrunk is null)
    {
      return;
    }

    // Any item whose header is not exactly "Low Gain" selects high gain, because SetLowGain
    // receives false.
    var item = sender as ButtonDropDown;
    var header = item.Header.ToString();
    try
    {
      AccessControl.SetLowGain(header == "Low Gain");
    }
    catch (Exception err)
    {
      _consumer.CoreErrorHandler(err);
    }
  }

  private void CheckSelectedGain(string s)
  {
    foreach (ButtonDropDown item in gainDropDown.Items)
    {
      // This is a substring match: passing "High" checks only "High Gain", and every other entry
      // is unchecked.
      item.IsChecked = item.Header.ToString().Contains(s);
    }
  }

  private void GainChanged(object sender)
  {
    int gain;

    if (sender is not IEGB egb)
    {
      throw new Exception("IEGB expected");
    }

    try
    {
      gain = (int)egb.Gain;
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    gainDropDown.Dispatcher.BeginInvoke(
      System.Windows.Threading.DispatcherPriority.Send,
      new ThreadStart(() =>
      {
        _gainFiredByServer = true;
        // Gain 1 shows High, and every other value, including 0, shows Low. This differs from
        // InitGainControl, which checks neither entry for values other than 0 and 1.
        if (gain == 1)
        {
          gainDropDown.Header = "High Gain";
          CheckSelectedGain("High");
        }
        else
        {
          gainDropDown.Header = "Low Gain";
          CheckSelectedGain("Low");
        }

        _gainFiredByServer = false;
        _gainEvent.Set();
      }));
  }

  public void Control_BlacklevelChanged(object sender,
    RoutedPropertyChangedEventArgs<decimal> e)
  {
    if (_blacklevelFiredByServer)
    {
      return;
    }

    if (_xenTrunk is null)
    {
      return;
    }

    // The decimal-to-int cast truncates toward zero, so 7.9 is sent as 7. The value goes through
    // SetADCVin, not through the Blacklevel property that BlacklevelChanged reads.
    var newval = (int)e.NewValue;

    try
    {
      AccessControl.SetADCVin(newval);
    }
    catch (Exception er)
    {
      _consumer.CoreErrorHandler(er);
    }
  }

  private void BlacklevelChanged(object sender)
  {
    if (sender is not IEGB egb)
    {
      throw new Exception("IEGB expected");
    }

    int blacklevel;

    try
    {
      blacklevel = egb.Blacklevel;
    }
    catch (Exception e)
    {
      _consumer.CoreErrorHandler(e);
      return;
    }

    textBoxBlacklevel.Dispatcher.BeginInvoke(
      System.Windows.Threading.DispatcherPriority.Send,
      new ThreadStart(() =>
      {
        // The flag guards Control_BlacklevelChanged while the text box is updated.
        _blacklevelFiredByServer = true;
        textBoxBlacklevel.Text = blacklevel.ToString();
        _blacklevelFiredByServer = false;
        _blacklevelEvent.Set();
      }));
  }

  public string VisibilityPersistenceString =>
    TalnezoVisibility.TalnezoEGBUI.ToString();

  /// <summary>
  /// The waits run one after another, each for up to ten seconds, so the worst case is fifty
  /// seconds. The method returns whether or not the events were set.
  /// </summary>
  public void InitializeDone()
  {
    _exposureEvent.WaitOne(10_000);
    _gainEvent.WaitOne(10_000);
    _ADCVrefEvent.WaitOne(10_000);
    _blacklevelEvent.WaitOne(10_000);
    _egbOnEvent.WaitOne(10_000);
  }

  /// <summary>
  /// A failed lookup is not cached, so the next access retries it. Callers catch the
  /// InvalidOperationException as part of their general exception handling.
  /// </summary>
  private ITalnezoExControl AccessControl
  {
    get
    {
      if (_access is not null)
      {
        return _access;
      }

      _access = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces
        .TALNEZO_EXCONTROL.ToString()) as ITalnezoExControl;
      if (_access is null)
      {
        throw new InvalidOperationException(
          "Need to be able to get the TalnezoExControl");
      }

      return _access;
    }
  }

  /// <summary>
  /// Resolved the same way as AccessControl. InitGainControl and InitBlackLevelControl trigger the
  /// first lookup from the constructor.
  /// </summary>
  private IEGB EGB
  {
    get
    {
      if (_egb is not null)
      {
        return _egb;
      }

      _egb =
        _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as
          IEGB;
      if (_egb is null)
      {
        throw new InvalidOperationException("Need to be able to get the IEGB");
      }

      return _egb;
    }
  }
}
