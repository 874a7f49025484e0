/*
 * A ribbon bar that mirrors beam-generator settings held by the trunk's services and writes the
 * user's edits back to them. The settings are the generator type, the Laguerre P and L terms, the
 * Hermite N and M terms, the donut thin value and the mode-generator-on flag that drives
 * visibility. For each one, a UI handler writes to the service interface fetched from the trunk,
 * and a router callback reads the service value and marshals it onto the dispatcher. A per-setting
 * FiredByServer flag is raised around the dispatcher update so the UI handler ignores the change
 * instead of echoing it back. Each callback also sets a ManualResetEvent, and InitializeDone
 * blocks on these until the values have reached the controls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Shared.BeamMaker;
using System.Threading;

namespace Fenreria.Source.BeamMaker.UI
{
  public partial class ModeGeneratorVC : DevComponents.WpfRibbon.RibbonBar, IVisibilityPersistence, IInitialized
  {
    #region Variables
    /// <summary>
    /// Each router is named after this control; its events are hooked and it is registered with the
    /// trunk in the constructor.
    /// </summary>
    private BMBeamMakerRouter _beamMakerRouter = new BMBeamMakerRouter("ModeGeneratorVC");
    private BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter("ModeGeneratorVC");
    private BMLaguerreRouter _laguerreRouter = new BMLaguerreRouter("ModeGeneratorVC");
    private BMHermiteRouter _hermiteRouter = new BMHermiteRouter("ModeGeneratorVC");
    private BMDonutRouter _donutRouter = new BMDonutRouter("ModeGeneratorVC");
    private IConsumer _consumer;
    private ICoreLogicTrunk _bmTrunk;
    private IDictionary<string, GeneratorType> _generatorTypes;
    /// <summary>
    /// Echo guards: while one is true, the matching UI handler returns without writing to the
    /// service. They are raised and cleared only inside dispatcher callbacks or the constructor, so
    /// they are touched on the UI thread.
    /// </summary>
    private bool _generatorTypeFiredByServer = false;
    private bool _visibilityFiredByServer = false;
    private Boolean _bPTermsFiredByServer = false;
    private Boolean _bLTermsFiredByServer = false;
    private Boolean _bNTermsFiredByServer = false;
    private Boolean _bMTermsFiredByServer = false;
    private Boolean _thinFiredByServer = false;

    /// <summary>
    /// Each event is set after the matching service value has been applied to its control and is
    /// never reset. Once set, the matching wait in InitializeDone returns at once.
    /// </summary>
    private ManualResetEvent _PTermsEvent = new ManualResetEvent(false);
    private ManualResetEvent _LTermsEvent = new ManualResetEvent(false);
    private ManualResetEvent _NTermsEvent = new ManualResetEvent(false);
    private ManualResetEvent _MTermsEvent = new ManualResetEvent(false);
    private ManualResetEvent _nthEvent = new ManualResetEvent(false);
    private ManualResetEvent _modeGeneratorOnEvent = new ManualResetEvent(false);
    private ManualResetEvent _beamTypeEvent = new ManualResetEvent(false);
    #endregion //Variables

    /// <summary>
    /// Event handlers are subscribed before AddCallback and EventRefresh. That way any notification
    /// raised during registration or refresh reaches them. The trunk null check runs only after
    /// InitializeComponent.
    /// </summary>
    public ModeGeneratorVC(ICoreLogicTrunk trunk)
    {
      InitializeComponent();
      if (trunk == null)
      {
        throw new ArgumentException("Valid trunk object required to create ModeGeneratorVC");
      }
      _bmTrunk = trunk;
      _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

      // This is set before IsVisibleChanged is hooked, so collapsing here never reaches the
      // server. Visibility is decided later by the ModeGeneratorOn callback.
      this.Visibility = Visibility.Collapsed;
      this.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(ModeGeneratorVC_IsVisibleChanged);

      // The flag is raised while the combo box is filled, so any SelectionChanged raised by adding
      // items does not write a beam type to the service.
      _generatorTypeFiredByServer = true;
      IBeamMaker beamMaker = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());
      _generatorTypes = beamMaker.SupportedGeneratorTypes;
      // The combo box items are the dictionary keys. beamTypeComboBox_SelectionChanged maps a
      // selected key back to its GeneratorType through the same dictionary.
      foreach (KeyValuePair<String, GeneratorType> kvp in _generatorTypes)
      {
        beamTypeComboBox.Items.Add(kvp.Key);
      }
      _generatorTypeFiredByServer = false;

      _laguerreRouter.PTermsChange += new Fenreria.Interfaces.Events.Void_Object(_laguerreRouter_PTermsChanged);
      _laguerreRouter.LTermsChange += new Fenreria.Interfaces.Events.Void_Object(_laguerreRouter_LTermsChanged);
      _hermiteRouter.NTermsChange += new Fenreria.Interfaces.Events.Void_Object(_hermiteRouter_NTermsChanged);
      _hermiteRouter.MTermsChange += new Fenreria.Interfaces.Events.Void_Object(_hermiteRouter_MTermsChanged);
      _donutRouter.ThinChange += new Fenreria.Interfaces.Events.Void_Object(_donutRouter_ThinChanged);
      _accessRouter.ModeGeneratorOnChange += new Fenreria.Interfaces.Events.Void_Object(_accessRouter_ModeGeneratorOnChanged);
      _beamMakerRouter.BeamTypeChange += new Fenreria.Interfaces.Events.Void_Object(_beamMakerRouter_BeamTypeChanged);
      // A beam-selection change reuses the beam-type handler, so the combo box and panels are
      // refreshed from the newly selected beam's type.
      _beamMakerRouter.BeamSelectedChange += new Fenreria.Interfaces.Events.Void_Object(_beamMakerRouter_BeamTypeChanged);

      // Each router is registered and then immediately refreshed with the same router, in this
      // fixed order: access, beam maker, Hermite, Laguerre, donut.
      _bmTrunk.AddCallback(_accessRouter);
      _bmTrunk.EventRefresh(_accessRouter);
      _bmTrunk.AddCallback(_beamMakerRouter);
      _bmTrunk.EventRefresh(_beamMakerRouter);
      _bmTrunk.AddCallback(_hermiteRouter);
      _bmTrunk.EventRefresh(_hermiteRouter);
      _bmTrunk.AddCallback(_laguerreRouter);
      _bmTrunk.EventRefresh(_laguerreRouter);
      _bmTrunk.AddCallback(_donutRouter);
      _bmTrunk.EventRefresh(_donutRouter);
    }

    #region Visibility
    /// <summary>
    /// Visibility is read and captured on the UI thread before the worker starts, because the
    /// lambda must not touch the dependency property. The write to ModeGeneratorOn then runs off
    /// the UI thread.
    /// </summary>
    private void ModeGeneratorVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (_visibilityFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      bool isVisible = this.Visibility == Visibility.Visible;
      Thread updateModeGeneratorThread = new Thread(() =>
      {
        try
        {
          IBeamMakerAccess bmAccess = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
          if (isVisible)
          {
            bmAccess.ModeGeneratorOn = true;
          }
          else
          {
            bmAccess.ModeGeneratorOn = false;
          }
        }
        catch (RemotingException)
        { }
        catch (System.Net.Sockets.SocketException)
        { }
        catch (Exception except)
        {
          _consumer.CoreErrorHandler(except);
        }
      });
      // The round-trip "o" timestamp gives each worker thread a distinct name.
      updateModeGeneratorThread.Name = "ModeGeneratorVC_IsVisibleChanged() " + DateTime.Now.ToString("o");
      updateModeGeneratorThread.Start();
    }
    /// <summary>
    /// This router callback may arrive off the UI thread, so the value is read here and only the
    /// control update is marshalled. If the read fails, the error is reported and
    /// _modeGeneratorOnEvent stays unset, so InitializeDone waits out its full timeout for it.
    /// </summary>
    private void _accessRouter_ModeGeneratorOnChanged(object sender)
    {
      if (!(sender is IBeamMakerAccess))
      {
        throw new ArgumentException("IBeamMakerAccess Expected!");
      }
      bool modeGeneratorOn;
      try
      {
        modeGeneratorOn = (sender as IBeamMakerAccess).ModeGeneratorOn;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        // The flag is raised around the assignments so that IsVisibleChanged, if raised while they
        // run, does not send the value back to the service.
        _visibilityFiredByServer = true;
        if (modeGeneratorOn)
        {
          this.Visibility = Visibility.Visible;
        }
        else
        {
          this.Visibility = Visibility.Collapsed;
        }
        _visibilityFiredByServer = false;
        _modeGeneratorOnEvent.Set();

      }));
    }
    #endregion

    #region BeamType
    /// <summary>
    /// Only user selections reach the service; server-driven selections are filtered by the flag.
    /// The added item is a dictionary key, and a key not in _generatorTypes throws inside the try
    /// and is reported.
    /// </summary>
    private void beamTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_generatorTypeFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      String beamType = (String)e.AddedItems[0];
      try
      {
        IBeamMaker bm = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());
        bm.BeamType = _generatorTypes[beamType];
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }

    /// <summary>
    /// Both the display string and the enum are captured before marshalling, so the dispatcher work
    /// never calls back into the service.
    /// </summary>
    private void _beamMakerRouter_BeamTypeChanged(object sender)
    {
      if (!(sender is IBeamMaker))
      {
        throw new ArgumentException("IBeamMaker Expected!");
      }
      String genTypeString;
      GeneratorType genType;
      try
      {
        genTypeString = (sender as IBeamMaker).BeamType.ToString();
        genType = (sender as IBeamMaker).BeamType;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      // This update uses Send priority, the highest, while the other callbacks use Render.
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
      {
        _generatorTypeFiredByServer = true;
        // The selection is a resource string looked up by the enum name; for example, Hermite
        // looks up the resource named "Hermite". It selects an item only if that string equals one
        // of the dictionary keys loaded in the constructor.
        beamTypeComboBox.SelectedValue = Fenreria.Source.BeamMaker.UI.Properties.Resources.ResourceManager.GetString(genTypeString);
        // Exactly one label/mode panel pair is shown per type. Donut also hides ModeLabel, and
        // None or any unlisted value hides everything.
        switch (genType)
        {
          case GeneratorType.Hermite:
            {
              ModeLabel.Visibility = Visibility.Visible;
              LaguerreLabelStackPanel.Visibility = Visibility.Collapsed;
              HermiteLabelStackPanel.Visibility = Visibility.Visible;
              DonutLabelStackPanel.Visibility = Visibility.Collapsed;
              LaguerreModeStackPanel.Visibility = Visibility.Collapsed;
              HermiteModeStackPanel.Visibility = Visibility.Visible;
              DonutModeStackPanel.Visibility = Visibility.Collapsed;
              break;
            }
          case GeneratorType.Laguerre:
            {
              ModeLabel.Visibility = Visibility.Visible;
              LaguerreLabelStackPanel.Visibility = Visibility.Visible;
              HermiteLabelStackPanel.Visibility = Visibility.Collapsed;
              DonutLabelStackPanel.Visibility = Visibility.Collapsed;
              LaguerreModeStackPanel.Visibility = Visibility.Visible;
              HermiteModeStackPanel.Visibility = Visibility.Collapsed;
              DonutModeStackPanel.Visibility = Visibility.Collapsed;
              break;
            }
          case GeneratorType.Donut:
            {
              ModeLabel.Visibility = Visibility.Collapsed;
              LaguerreLabelStackPanel.Visibility = Visibility.Collapsed;
              HermiteLabelStackPanel.Visibility = Visibility.Collapsed;
              DonutLabelStackPanel.Visibility = Visibility.Visible;
              LaguerreModeStackPanel.Visibility = Visibility.Collapsed;
              HermiteModeStackPanel.Visibility = Visibility.Collapsed;
              DonutModeStackPanel.Visibility = Visibility.Visible;
              break;
            }
          case GeneratorType.None:
          default:
            {
              ModeLabel.Visibility = Visibility.Collapsed;
              LaguerreLabelStackPanel.Visibility = Visibility.Collapsed;
              HermiteLabelStackPanel.Visibility = Visibility.Collapsed;
              DonutLabelStackPanel.Visibility = Visibility.Collapsed;
              LaguerreModeStackPanel.Visibility = Visibility.Collapsed;
              HermiteModeStackPanel.Visibility = Visibility.Collapsed;
              DonutModeStackPanel.Visibility = Visibility.Collapsed;
              break;
            }
        }

        _generatorTypeFiredByServer = false;
        _beamTypeEvent.Set();

      }));
    }

    /// <summary>
    /// This is the key under which IVisibilityPersistence stores this control's visibility.
    /// </summary>
    public string VisibilityPersistenceString => (BeamMakerVisibility.MODEGENERATOR).ToString();
    #endregion


    /// <summary>
    /// The selected index is sent as the term count itself, so index 3 sets NTerms to 3. The combo
    /// items must therefore be listed in count order starting at zero. An index of -1 means nothing
    /// is selected and is not sent.
    /// </summary>
    public void HermiteNTermsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_bNTermsFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      try
      {
        IHermite hermite = (IHermite)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.HERMITE.ToString());
        int nTerms = (sender as ComboBox).SelectedIndex;
        if (nTerms != -1)
        {
          hermite.NTerms = nTerms;
        }

      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }
    /// <summary>
    /// This is the reverse mapping: the service's NTerms becomes the combo box's SelectedIndex. A
    /// value with no matching item leaves the combo box without a valid selection.
    /// </summary>
    public void _hermiteRouter_NTermsChanged(object sender)
    {
      if (!(sender is IHermite))
      {
        throw new ArgumentException("IHermite Expected!");
      }
      int nTerms;
      try
      {
        nTerms = (sender as IHermite).NTerms;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      HermiteNTermsComboBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        _bNTermsFiredByServer = true;
        HermiteNTermsComboBox.SelectedIndex = nTerms;
        _bNTermsFiredByServer = false;
        _NTermsEvent.Set();

      }));
    }
    /// <summary>
    /// This is the same index-as-value mapping as HermiteNTermsComboBox_SelectionChanged, applied
    /// to MTerms.
    /// </summary>
    public void HermiteMTermsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_bMTermsFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      try
      {
        IHermite hermite = (IHermite)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.HERMITE.ToString());
        int mTerms = (sender as ComboBox).SelectedIndex;
        if (mTerms != -1)
        {
          hermite.MTerms = mTerms;
        }
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }
    public void _hermiteRouter_MTermsChanged(object sender)
    {
      if (!(sender is IHermite))
      {
        throw new ArgumentException("IHermite Expected!");
      }
      int mTerms;
      try
      {
        mTerms = (sender as IHermite).MTerms;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      HermiteMTermsComboBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        _bMTermsFiredByServer = true;
        HermiteMTermsComboBox.SelectedIndex = mTerms;
        _bMTermsFiredByServer = false;
        _MTermsEvent.Set();

      }));
    }
    /// <summary>
    /// The Laguerre P selection index is sent as PTerms; -1 is skipped.
    /// </summary>
    public void LaguerrePTermsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_bPTermsFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      try
      {
        ILaguerre laguerre = (ILaguerre)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.LAGUERRE.ToString());
        int pTerms = (sender as ComboBox).SelectedIndex;
        if (pTerms != -1)
        {
          laguerre.PTerms = pTerms;
        }

      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }
    /// <summary>
    /// The Laguerre L selection index is sent as LTerms; -1 is skipped.
    /// </summary>
    public void LaguerreLTermsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_bLTermsFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      try
      {
        ILaguerre laguerre = (ILaguerre)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.LAGUERRE.ToString());
        int lTerms = (sender as ComboBox).SelectedIndex;
        if (lTerms != -1)
        {
          laguerre.LTerms = lTerms;
        }
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }
    public void _laguerreRouter_PTermsChanged(object sender)
    {
      if (!(sender is ILaguerre))
      {
        throw new ArgumentException("ILaguerre Expected!");
      }
      int pTerms;
      try
      {
        pTerms = (sender as ILaguerre).PTerms;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      LaguerrePTermsComboBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        _bPTermsFiredByServer = true;
        LaguerrePTermsComboBox.SelectedIndex = pTerms;
        _bPTermsFiredByServer = false;
        _PTermsEvent.Set();

      }));
    }
    /// <summary>
    /// This updates LaguereeLTermsComboBox, the control whose SelectedIndex carries LTerms, guarded
    /// by _bLTermsFiredByServer.
    /// </summary>
    public void _laguerreRouter_LTermsChanged(object sender)
    {
      if (!(sender is ILaguerre))
      {
        throw new ArgumentException("ILaguerre Expected!");
      }
      int lTerms;
      try
      {
        lTerms = (sender as ILaguerre).LTerms;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      LaguereeLTermsComboBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        _bLTermsFiredByServer = true;
        LaguereeLTermsComboBox.SelectedIndex = lTerms;
        _bLTermsFiredByServer = false;
        _LTermsEvent.Set();

      }));
    }

    /// <summary>
    /// The spin editor's decimal value is converted to double before being sent as Thin; for
    /// example, 2.5m becomes 2.5.
    /// </summary>
    public void spinEditNth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
    {
      if (_thinFiredByServer)
      { return; }
      if (_bmTrunk == null)
      { return; }

      try
      {
        IDonut donut = (IDonut)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.DONUT.ToString());
        double thin = (double)e.NewValue;
        donut.Thin = thin;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
      }
    }

    /// <summary>
    /// The reverse conversion from double to decimal happens inside the dispatcher callback,
    /// outside the try block around the read.
    /// </summary>
    public void _donutRouter_ThinChanged(object sender)
    {
      if (!(sender is IDonut))
      {
        throw new ArgumentException("IDonut Expected!");
      }
      double thin;
      try
      {
        thin = (sender as IDonut).Thin;
      }
      catch (Exception ex)
      {
        _consumer.CoreErrorHandler(ex);
        return;
      }
      this.spinEditNth.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
      {
        _thinFiredByServer = true;
        // The guard is raised before assigning Value so that the ValueChanged raised here returns
        // early instead of writing Thin back.
        spinEditNth.Value = (decimal)thin;
        _thinFiredByServer = false;
        _nthEvent.Set();

      }));
    }

    /// <summary>
    /// Waits on each event in turn, up to 10 seconds each, so the worst case is 70 seconds; the
    /// results are ignored, so this returns even if a value never arrived. The events are set from
    /// dispatcher callbacks, so calling this on the UI thread blocks those callbacks and every
    /// unset event waits out its full timeout.
    /// </summary>
    public void InitializeDone()
    {
      _PTermsEvent.WaitOne(10000);
      _LTermsEvent.WaitOne(10000);
      _NTermsEvent.WaitOne(10000);
      _MTermsEvent.WaitOne(10000);
      _nthEvent.WaitOne(10000);
      _modeGeneratorOnEvent.WaitOne(10000);
      _beamTypeEvent.WaitOne(10000);
    }
  }
}
