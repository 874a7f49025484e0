/*
 * Ribbon bar whose visibility is kept in step, in both directions, with a remote "capture settings
 * on" flag. Changes from the server arrive through a FileConsoleAccessRouter and are applied on
 * the UI thread. Local visibility changes are written back to the server on a separate thread. A
 * flag set during server-driven updates stops those updates from being sent back to the server.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FileConsole;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole.UI
{
  /// <summary>
  ///   Interaction logic for CaptureSettingsVC.xaml
  /// </summary>
  public partial class CaptureSettingsVC : RibbonBar
  {
    #region Member Fields

    private readonly ICoreLogicTrunk _fcTrunk;
    private readonly FileConsoleAccessRouter _accessRouter = new FileConsoleAccessRouter();
    /// <summary>
    /// Taken from the trunk's CONSUMER entry and used to report errors.
    /// </summary>
    private IConsumer _consumer;
    /// <summary>
    /// True only while the dispatcher callback applies a visibility value that came from the
    /// server.
    /// </summary>
    private bool _visibilityFiredByServer;

    #endregion

    public CaptureSettingsVC(ICoreLogicTrunk trunk)
    {
      InitializeComponent();
      _fcTrunk = trunk;
      _consumer = _fcTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

      // Starts hidden and stays hidden until the router reports that capture settings are on.
      Visibility = Visibility.Hidden;

      IsVisibleChanged += CaptureSettingsVC_IsVisibleChanged;

      _accessRouter.CaptureSettingsOnChange += _accessRouter_CaptureSettingsOnChange;

      // The visibility handler and the router handler are attached before the router is
      // registered, so none of the router's notifications are missed.
      _fcTrunk.AddCallback(_accessRouter);
      _fcTrunk.EventRefresh(_accessRouter);
    }

    /// <summary>
    /// May be called off the UI thread. The flag is read from the sender on the calling thread. If
    /// that read fails, the error goes to the consumer and the visibility stays as it was.
    /// </summary>
    private void _accessRouter_CaptureSettingsOnChange(object sender)
    {
      if (!(sender is IFileConsoleAccess))
      {
        throw new ArgumentException("IFileConsoleAccess Expected!");
      }

      bool captureSettingsOn;
      try
      {
        captureSettingsOn = (sender as IFileConsoleAccess).CaptureSettingsOn;
      }
      catch (Exception e)
      {
        _consumer.CoreErrorHandler(e);
        return;
      }
      // The update is marshalled at Render priority because Visibility can only be set on the UI
      // thread. The flag around the assignment covers the IsVisibleChanged that the assignment
      // raises synchronously.
      Dispatcher.BeginInvoke(new ThreadStart(() =>
      {
        _visibilityFiredByServer = true;
        if (captureSettingsOn)
        {
          Visibility = Visibility.Visible;
        }
        else
        {
          Visibility = Visibility.Hidden;
        }
        _visibilityFiredByServer = false;
      }), DispatcherPriority.Render);
    }

    private void CaptureSettingsVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      //Don't throw change back to server that the server threw!
      if (_visibilityFiredByServer)
      {
        return;
      }
      if (_fcTrunk == null)
      {
        return;
      }
      // Read here on the UI thread and captured by value, because the worker thread cannot touch
      // the dependency property.
      bool isVisible = Visibility == Visibility.Visible;
      // The remote write runs off the UI thread so that a slow or broken connection does not
      // freeze the ribbon.
      Thread setVisibilityThread = new Thread(() =>
      {
        try
        {
          IFileConsoleAccess fcAccess = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as IFileConsoleAccess;
          if (isVisible)
          {
            fcAccess.CaptureSettingsOn = true;
          }
          else
          {
            fcAccess.CaptureSettingsOn = false;
          }
        }
        catch (RemotingException)
        {
        }
        catch (SocketException)
        {
        }
        catch(Exception ex)
        {
          _consumer.CoreErrorHandler(ex);
        }
      });

      // The round-trip timestamp makes each worker's name distinct, for example when several show
      // up in a debugger.
      setVisibilityThread.Name = "CaptureSettingsVC_IsVisibleChanged() " + DateTime.Now.ToString("o");

      setVisibilityThread.Start();
    }
  }
}
