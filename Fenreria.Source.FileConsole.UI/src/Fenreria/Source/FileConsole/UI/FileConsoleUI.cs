/*
 * Builds the file-console part of the application UI and enables or disables it according to the
 * data source's run state. The constructor subscribes to start/stop status and to data-source
 * changes through router objects. It also copies shared services into the nested raw-data-source
 * trunk that the panels are built on. UICollection creates the panels once, when they are first
 * requested. UpdateStatus disables them while the source is running. When the data source changes,
 * both subscriptions are removed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System.Globalization;

namespace Fenreria.Source.FileConsole.UI
{
  /// <summary>
  ///   Creates a 'FileConsole' GUI.  It provides a UICollection of GUI components
  ///   to be added to a UI.
  /// </summary>
  public class FileConsoleUI : AbstractGUI
  {
    #region Fields

    private readonly List<UIElement> _panels;
    private readonly ICoreLogicTrunk _fcTrunk;
    private readonly SourceStartStopChangeRouter _sssRouter;
    private readonly DataSourceChangeRouter _dscRouter;
    private readonly ISupportServerChange _ssc;
    private readonly ISourceStartStop _sss;

    #endregion

    public FileConsoleUI(ICoreLogicTrunk trunk)
      : base(trunk)
    {
      _panels = new List<UIElement>();
      _sss = (ISourceStartStop)trunk.GetInterfaceX("START_STOP_SOURCE");
      if (_sssRouter != null)
      {
        _sss.RemoveCallback(_sssRouter);
      }

      _sssRouter = new SourceStartStopChangeRouter();
      _sssRouter.SourceStatusChange += UpdateStatus;
      _sss.AddCallback(_sssRouter);
      // Registers first and then asks for a refresh, so the router is already listening when the
      // refresh runs.
      _sss.EventRefresh(_sssRouter);

      _fcTrunk = trunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
      // The panels are given the nested trunk, so CONSUMER and START_STOP_SOURCE are copied into
      // it so that they can be looked up there.
      _fcTrunk.AddInterfaceX("CONSUMER", trunk.GetInterfaceX("CONSUMER"));
      _fcTrunk.AddInterfaceX("START_STOP_SOURCE", trunk.GetInterfaceX("START_STOP_SOURCE"));

      _ssc = (ISupportServerChange)trunk.GetInterfaceX("SOURCE_SELECT_CONNECT");
      // This subscription is required. A missing service or a refused callback aborts construction
      // with InvalidOperationException.
      if (_ssc == null)
      {
        throw new InvalidOperationException("SourceSelectConnect was not found in the FileConsoleCoreLogicTrunk");
      }

      _dscRouter = new DataSourceChangeRouter();
      _dscRouter.DSChanging += DSChanging;

      if (_ssc.AddCallback(_dscRouter) == false)
      {
        throw new InvalidOperationException("FileConsoleUI unable to register for DataSourceChanging events");
      }

      // Applies the configured culture to the constructing thread only.
      CultureInfo culture = SPGlobalization.GetGlobalization().GetCulture;
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// Runs when the selected data source is changing. It removes both routers, after which this
    /// instance gets no more status or data-source notifications.
    /// </summary>
    private void DSChanging(object sender)
    {
      _sss.RemoveCallback(_sssRouter);
      _ssc.RemoveCallback(_dscRouter);
    }

    #region IAddUI Members

    /// <summary>
    ///   Gets the UI elements to be added to the primary application.
    /// </summary>
    public override Object UICollection
    {
      get
      {
        // Built on the first request and returned as the same list afterwards, so the panels are
        // created only once.
        if (_panels.Count != 0)
        {
          return _panels;
        }
        // Null when the RAW_DATA_SOURCE_TRUNK entry was missing or was not an ICoreLogicTrunk.
        if (_fcTrunk == null)
        {
          throw new CoreLogicException("No Core Logic Object has been set");
        }

        _panels.Add(new PlaybackFileVC(_fcTrunk));
        _panels.Add(new PlaybackRateVC(_fcTrunk));

        return _panels;
      }
    }

   /// <summary>
   /// The Running status disables every panel and any other status enables them. The change is
   /// posted to the application dispatcher, because the notification may arrive on another thread.
   /// Before UICollection has been read, the list is empty and nothing changes.
   /// </summary>
   public void UpdateStatus(object sender)
    {
      if ((sender as ISourceStartStop).Status == DataSourceStatus.Running)
      {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
        {
          _panels.ForEach((UIElement ui) =>
          {
            ui.IsEnabled = false;
          });
        }));
      }
      else
      {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
        {
          _panels.ForEach((UIElement ui) =>
          {
            ui.IsEnabled = true;
          });
        }));
      }
    }

    #endregion
  }
}
