/*
 * Ribbon bar panel that turns 2D image logging on or off for each of BMP, GIF, JPEG, PNG and TIFF.
 * The constructor takes the logger and the 2D image persister from the core logic trunk. It then
 * registers a LoggerRouter so that logger changes arrive in lRouter_LoggingChange. That method
 * redraws the five toggles and their tooltips on the dispatcher thread and then signals
 * _loggingChangeInited, which InitializeDone waits on. Each click handler writes all five format
 * flags to the persister and then sets the logger's master 2D switch from them.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Logger;
using Fenreria.Logger.UI.Properties;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger.UI
{
  /// <summary>
  /// Interaction logic for LoggerRibbonBar2DImage.xaml
  /// </summary>
  public partial class LoggerRibbonBar2DImage : IVisibilityPersistence, IInitialized
  {
    /// <summary>
    /// Starts unset and is set by each dispatched refresh in lRouter_LoggingChange. Because it is
    /// manual-reset, it stays set, so only the first refresh matters to InitializeDone.
    /// </summary>
    private readonly ManualResetEvent _loggingChangeInited = new ManualResetEvent(false);
    private ILogger _logger;
    private IImagePersister _imagePersister;
    /// <summary>
    /// These are the formats this panel wants. All start false, so the first refresh shows every
    /// box unchecked, and any flag whose box ends unchecked during a refresh is cleared.
    /// </summary>
    private Boolean _logBmp;
    private Boolean _logGif;
    private Boolean _logJpeg;
    private Boolean _logPng;
    private Boolean _logTiff;

    public LoggerRibbonBar2DImage(ICoreLogicTrunk trunk)
    {
      // The culture is set on the current thread before InitializeComponent, so culture-dependent
      // work from here on uses it.
      var ci = SPGlobalization.GetGlobalization().GetCulture;
      System.Threading.Thread.CurrentThread.CurrentCulture = ci;
      System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

      this.InitializeComponent();

      _logger = (ILogger)trunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString());
      if (_logger == null)
        throw new InvalidOperationException("Logging 2D image panel not able to get the logger");

      var factory = (ILoggingPersisterFactory)trunk.GetInterfaceX(LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString());
      if (factory == null)
        throw new InvalidOperationException("Logging 2D image panel not able to get the logging persister factory");
      // This is a direct cast, so a persister of another type throws InvalidCastException here.
      _imagePersister = (IImagePersister)factory.GetPersister(LogType.IMAGE2D);

      // Only a LoggingChange that comes through this router fills the toggles and sets
      // _loggingChangeInited. The handler is attached before AddCallback, and EventRefresh is
      // called only after registration succeeds.
      var lRouter = new LoggerRouter();
      lRouter.LoggingChange += lRouter_LoggingChange;
      var ssc = _logger as ISupportServerChange;
      if (ssc == null)
        throw new InvalidOperationException("The logger needs to support server changes for 2D image logging");
      if (!ssc.AddCallback(lRouter))
        throw new InvalidOperationException("LoggerRibbonBar2DImage is unable to register for logger changes");
      ssc.EventRefresh(lRouter);
    }

    private void lRouter_LoggingChange(Object sender)
    {
      // The sender must be the logger, because its Image2DLoggingOn is read inside the queued
      // delegate. Any other sender throws on the calling thread before UI work is queued.
      var logger = sender as ILogger;

      if (logger == null)
        throw new ArgumentException("Expecting an ILogger here for 2D image logging");

      // The WPF controls may only be changed on their dispatcher thread. The update is therefore
      // queued with BeginInvoke, and this method returns without waiting for it.
      Dispatcher.BeginInvoke(new ThreadStart
      (
        delegate
        {
          // A box is checked only when its flag is set and the logger's 2D switch is on. If the
          // box ends unchecked, the flag is cleared as well. Example: with _logBmp true and
          // Image2DLoggingOn false, the box is unchecked and _logBmp becomes false, so BMP stays
          // off if the switch is later turned back on.
          logBmp.IsChecked = _logBmp && logger.Image2DLoggingOn;
          if (!logBmp.IsChecked)
            _logBmp = logBmp.IsChecked;
          // The tooltip header reports whether the format is logging, and the content names what a
          // click will do.
          logBmpTip.Header = logBmp.IsChecked ? Properties.Resources.bmpLogOn : Properties.Resources.bmpLogOff;
          logBmpTip.Content = logBmp.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;

          logGif.IsChecked = _logGif && logger.Image2DLoggingOn;
          if (!logGif.IsChecked)
            _logGif = logGif.IsChecked;
          logGifTip.Header = logGif.IsChecked ? Properties.Resources.gifLogOn : Properties.Resources.gifLogOff;
          logGifTip.Content = logGif.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;

          logJpeg.IsChecked = _logJpeg && logger.Image2DLoggingOn;
          if (!logJpeg.IsChecked)
            _logJpeg = logJpeg.IsChecked;
          logJpegTip.Header = logJpeg.IsChecked ? Properties.Resources.jpgLogOn : Properties.Resources.jpgLogOff;
          logJpegTip.Content = logJpeg.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;

          logPng.IsChecked = _logPng && logger.Image2DLoggingOn;
          if (!logPng.IsChecked)
            _logPng = logPng.IsChecked;
          logPngTip.Header = logPng.IsChecked ? Properties.Resources.pngLogOn : Properties.Resources.pngLogOff;
          logPngTip.Content = logPng.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;

          logTiff.IsChecked = _logTiff && logger.Image2DLoggingOn;
          if (!logTiff.IsChecked)
            _logTiff = logTiff.IsChecked;
          logTiffTip.Header = logTiff.IsChecked ? Properties.Resources.tiffLogOn : Properties.Resources.tiffLogOff;
          logTiffTip.Content = logTiff.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;

          _loggingChangeInited.Set();
        }
      ));
    }

    #region IVisibilityPersistence Members

    public String VisibilityPersistenceString
    {
      get { return LoggerPrivileges.LOGGER_2DIMAGE_RIBBONBAR_PRIVILEGE.ToString(); }
    }

    #endregion IVisibilityPersistence Members

    public void InitializeDone()
    {
      // Waits at most 10000 ms for the first refresh. The result of WaitOne is ignored, so after a
      // timeout startup continues with the toggles not yet filled.
      _loggingChangeInited.WaitOne(10000);
    }

    private void SetImageLoggingOnOff()
    {
      // The master switch is on whenever at least one format flag is set, so clearing the last
      // flag turns 2D logging off.
      _logger.Image2DLoggingOn = _logBmp || _logGif || _logJpeg || _logPng || _logTiff;
    }

    private void logBmp_Click(Object sender, RoutedEventArgs e)
    {
      // The other four flags are written before the clicked one, so after each click all five
      // persister settings match this panel's flags.
      _imagePersister.Gif = _logGif;
      _imagePersister.Jpeg = _logJpeg;
      _imagePersister.Png = _logPng;
      _imagePersister.Tiff = _logTiff;
      // The new flag is the inverse of the box's IsChecked as read here. The box and tooltip are
      // not changed in this handler, only in lRouter_LoggingChange. Example: with BMP off and GIF
      // on, a BMP click sets _logBmp and the persister's Bmp to true, and Image2DLoggingOn stays
      // true.
      _logBmp = !logBmp.IsChecked;
      _imagePersister.Bmp = _logBmp;

      SetImageLoggingOnOff();
    }

    private void logGif_Click(Object sender, RoutedEventArgs e)
    {
      _imagePersister.Bmp = _logBmp;
      _imagePersister.Jpeg = _logJpeg;
      _imagePersister.Png = _logPng;
      _imagePersister.Tiff = _logTiff;
      // As in logBmp_Click, only the GIF flag is inverted, and the master switch is recomputed
      // afterwards.
      _logGif = !logGif.IsChecked;
      _imagePersister.Gif = _logGif;

      SetImageLoggingOnOff();
    }

    private void logJpeg_Click(Object sender, RoutedEventArgs e)
    {
      _imagePersister.Bmp = _logBmp;
      _imagePersister.Gif = _logGif;
      _imagePersister.Png = _logPng;
      _imagePersister.Tiff = _logTiff;
      _logJpeg = !logJpeg.IsChecked;
      _imagePersister.Jpeg = _logJpeg;

      SetImageLoggingOnOff();
    }

    private void logPng_Click(Object sender, RoutedEventArgs e)
    {
      _imagePersister.Bmp = _logBmp;
      _imagePersister.Gif = _logGif;
      _imagePersister.Jpeg = _logJpeg;
      _imagePersister.Tiff = _logTiff;
      _logPng = !logPng.IsChecked;
      _imagePersister.Png = _logPng;

      SetImageLoggingOnOff();
    }

    private void logTiff_Click(Object sender, RoutedEventArgs e)
    {
      _imagePersister.Bmp = _logBmp;
      _imagePersister.Gif = _logGif;
      _imagePersister.Jpeg = _logJpeg;
      _imagePersister.Png = _logPng;
      _logTiff = !logTiff.IsChecked;
      _imagePersister.Tiff = _logTiff;

      SetImageLoggingOnOff();
    }
  }
}
