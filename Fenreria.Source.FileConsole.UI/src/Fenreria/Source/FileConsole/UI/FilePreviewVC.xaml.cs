/*
 * Shows a ribbon bar that previews the records of a playback file held by a server, reaching it
 * through interfaces that the trunk looks up by name. Three routers registered with the trunk
 * report server-side changes: total records, current frame index, playback file name and whether
 * preview is on. Each handler reads the new value on the thread that raised it, then moves the UI
 * update onto the dispatcher and sets a ManualResetEvent. User actions (buttons, slider, text box,
 * visibility) flow the other way and write to IFilePreview, IPlaybackFile or IFileConsoleAccess,
 * while two flags stop server-driven UI changes from being written back. InitializeDone blocks
 * until the four first values have arrived or each wait times out.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole.UI;

public partial class FilePreviewVC : RibbonBar, IInitialized
{
    /// <summary>
    /// Supplies named server interfaces on demand and receives the routers as callbacks; every
    /// handler that talks to the server checks it for null first.
    /// </summary>
    private ICoreLogicTrunk _fcTrunk;

    /// <summary>
    /// Most caught exceptions are passed to its CoreErrorHandler instead of escaping into WPF.
    /// </summary>
    private IConsumer _consumer;

    /// <summary>
    /// True only while the dispatcher applies a server-reported visibility, so
    /// FilePreviewVC_IsVisibleChanged does not send that same state back to the server.
    /// </summary>
    private bool _visibilityFiredByServer;

    /// <summary>
    /// True only while the slider Value is being set from a server-reported index, so
    /// _currentFrameIndexSlider_ValueChanged skips its write-back.
    /// </summary>
    private bool _frameIndexFiredByServer;

    private FilePreviewRouter _filePreviewRouter = new FilePreviewRouter();

    private PlaybackFileRouter _pbFileRouter = new PlaybackFileRouter();

    private FileConsoleAccessRouter _accessRouter = new FileConsoleAccessRouter();

    /// <summary>
    /// These four events are set by their change handlers after the UI has been updated, and
    /// InitializeDone waits on them; none of them is ever reset, so once set they stay set.
    /// </summary>
    private ManualResetEvent _totalRecordEvent = new ManualResetEvent(initialState: false);

    private ManualResetEvent _currentFrameIndexEvent = new ManualResetEvent(initialState: false);

    private ManualResetEvent _playbackFileNameEvent = new ManualResetEvent(initialState: false);

    private ManualResetEvent _filePreviewOnEvent = new ManualResetEvent(initialState: false);

    public FilePreviewVC(ICoreLogicTrunk trunk)
    {
        InitializeComponent();
        _fcTrunk = trunk;
        _consumer = _fcTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
        // The bar starts hidden and becomes visible only when the server reports preview as on.
        base.Visibility = Visibility.Hidden;
        base.IsVisibleChanged += FilePreviewVC_IsVisibleChanged;
        // Handlers are attached before the routers are registered and refreshed, so any change
        // raised during the EventRefresh calls already reaches them and can set the events
        // InitializeDone waits for.
        _pbFileRouter.TotalRecordsChange += _fileConsoleRouter_TotalRecordsChange;
        _filePreviewRouter.CurrentFrameIndexChange += _fileConsoleRouter_CurrentFrameIndexChange;
        _pbFileRouter.PlaybackFileNameChange += _fileConsoleRouter_PlaybackFileNameChange;
        _accessRouter.FilePreviewOnChange += _accessRouter_FilePreviewOnChange;
        _fcTrunk.AddCallback(_pbFileRouter);
        _fcTrunk.AddCallback(_filePreviewRouter);
        _fcTrunk.AddCallback(_accessRouter);
        _fcTrunk.EventRefresh(_pbFileRouter);
        _fcTrunk.EventRefresh(_filePreviewRouter);
        _fcTrunk.EventRefresh(_accessRouter);
    }

    /// <summary>
    /// If the read from the server fails, the error is reported and nothing is dispatched, so
    /// _filePreviewOnEvent stays unset and InitializeDone waits out its full timeout.
    /// </summary>
    private void _accessRouter_FilePreviewOnChange(object sender)
    {
        if (!(sender is IFileConsoleAccess))
        {
            throw new ArgumentException("IFileConsoleAccess Expected!");
        }
        bool filePreviewOn;
        try
        {
            filePreviewOn = (sender as IFileConsoleAccess).FilePreviewOn;
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
            return;
        }
        base.Dispatcher.BeginInvoke((ThreadStart)delegate
        {
            // The flag surrounds only the Visibility assignment, on the UI thread, which is the
            // same thread the visibility handler checks it on.
            _visibilityFiredByServer = true;
            base.Visibility = ((!filePreviewOn) ? Visibility.Hidden : Visibility.Visible);
            _visibilityFiredByServer = false;
            _filePreviewOnEvent.Set();
        }, DispatcherPriority.Render, Array.Empty<object>());
    }

    /// <summary>
    /// Sends a user-driven visibility change to the server on a new thread so the remote call does
    /// not block the UI thread; visible is read here on the UI thread because the worker must not
    /// touch Visibility.
    /// </summary>
    private void FilePreviewVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_visibilityFiredByServer || _fcTrunk == null)
        {
            return;
        }
        bool visible = base.Visibility == Visibility.Visible;
        Thread thread = new Thread(delegate ()
        {
            // Remoting and socket failures are dropped silently; any other exception goes to the
            // consumer.
            try
            {
                IFileConsoleAccess fileConsoleAccess = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString()) as IFileConsoleAccess;
                if (visible)
                {
                    fileConsoleAccess.FilePreviewOn = true;
                }
                else
                {
                    fileConsoleAccess.FilePreviewOn = false;
                }
            }
            catch (RemotingException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        });
        // The round-trip "o" timestamp makes each worker thread's name unique, which helps when
        // telling them apart in a debugger.
        thread.Name = "FilePreviewVC_IsVisibleChanged() " + DateTime.Now.ToString("o");
        thread.Start();
    }

    /// <summary>
    /// Reads TotalRecords from the playback file and uses it as the slider Maximum, so the slider
    /// range follows the file that is loaded.
    /// </summary>
    private void _fileConsoleRouter_PlaybackFileNameChange(object sender)
    {
        if (!(sender is IPlaybackFile))
        {
            throw new ArgumentException("IPlaybackFile Expected!");
        }
        ulong totalFrames;
        try
        {
            totalFrames = (sender as IPlaybackFile).TotalRecords;
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
            return;
        }
        base.Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
        {
            _currentFrameIndexSlider.Maximum = totalFrames;
            _playbackFileNameEvent.Set();
        });
    }

    /// <summary>
    /// Reads the server's current index and shows it in both the slider and the text box.
    /// </summary>
    private void _fileConsoleRouter_CurrentFrameIndexChange(object sender)
    {
        if (!(sender is IFilePreview))
        {
            throw new ArgumentException("IFilePreview Expected!");
        }
        ulong curIndex;
        try
        {
            curIndex = (sender as IFilePreview).CurrentFrameIndex;
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
            return;
        }
        base.Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
        {
            // Setting Value raises ValueChanged; the guard flag keeps it from writing the index
            // back to the server.
            _frameIndexFiredByServer = true;
            _currentFrameIndexSlider.Value = curIndex;
            _frameIndexFiredByServer = false;
            // The text box shows the slider Value after assignment, which the slider keeps inside
            // its Minimum and Maximum; an index of 120 with Maximum 100 would show 100.
            _currentFrameIndexTextBox.Text = _currentFrameIndexSlider.Value.ToString();
            _currentFrameIndexEvent.Set();
        });
    }

    /// <summary>
    /// Shows the playback file's total record count as the upper label of the range.
    /// </summary>
    private void _fileConsoleRouter_TotalRecordsChange(object sender)
    {
        if (!(sender is IPlaybackFile))
        {
            throw new ArgumentException("IPlaybackFile Expected!");
        }
        string totalRec;
        try
        {
            totalRec = (sender as IPlaybackFile).TotalRecords.ToString();
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
            return;
        }
        base.Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
        {
            _lastRecordIndexTextBlock.Text = totalRec;
            _totalRecordEvent.Set();
        });
    }

    /// <summary>
    /// The navigation buttons only send a command; the slider and text box change when the server
    /// reports the new index through CurrentFrameIndexChange.
    /// </summary>
    private void FirstFileRecordButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk != null)
        {
            try
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                filePreview.First();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
    }

    private void PreviousFileRecordButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk != null)
        {
            try
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                filePreview.Previous();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
    }

    private void NextFileRecordButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk != null)
        {
            try
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                filePreview.Next();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
    }

    private void LastFileRecordButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk != null)
        {
            try
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                filePreview.Last();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
    }

    /// <summary>
    /// Sends a user-driven slider move to the server; the double Value is cast to ulong, which
    /// drops the fraction, so 41.7 becomes index 41.
    /// </summary>
    private void _currentFrameIndexSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_fcTrunk != null && !_frameIndexFiredByServer)
        {
            try
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                filePreview.CurrentFrameIndex = (ulong)(sender as Slider).Value;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
    }

    private void _lastRecordIndexTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Keeps the first-index label as wide as the last-index label so the two sit evenly around
        // the slider.
        _firstRecordIndexTextBlock.Width = e.NewSize.Width;
    }

    private void _currentFrameIndexTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (_fcTrunk == null)
        {
            return;
        }
        try
        {
            // Only the Return key commits the typed index; other keys just edit the text.
            if (e.Key == Key.Return)
            {
                IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
                try
                {
                    filePreview.CurrentFrameIndex = Convert.ToUInt64((sender as TextBox).Text);
                }
                catch
                {
                    _currentFrameIndexTextBox.Text = filePreview.CurrentFrameIndex.ToString();
                }
            }
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
        }
    }

    private void SetStartFrameButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk == null)
        {
            return;
        }
        try
        {
            IPlaybackFile playbackFileSource = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as IPlaybackFile;
            IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
            // The start of the playback range is taken from the frame currently previewed.
            playbackFileSource.StartRecord = filePreview.CurrentFrameIndex;
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
        }
    }

    private void SetEndFrameButton_Click(object sender, RoutedEventArgs e)
    {
        if (_fcTrunk == null)
        {
            return;
        }
        try
        {
            IPlaybackFile playbackFile = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString()) as IPlaybackFile;
            IFilePreview filePreview = _fcTrunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString()) as IFilePreview;
            // Sets the range length so that the current frame is its last record, counting both
            // ends: with start 10 and current 14 that gives 5 records.
            if (filePreview.CurrentFrameIndex >= playbackFile.StartRecord)
            {
                playbackFile.NumberOfRecords = filePreview.CurrentFrameIndex - playbackFile.StartRecord + 1;
            }
            else
            {
                // When the current frame lies before the start, the count runs past the end of the
                // file and resumes from the beginning: with 100 total, start 90 and current 5 it
                // is 100 - 85 + 1 = 16.
                playbackFile.NumberOfRecords = playbackFile.TotalRecords - (playbackFile.StartRecord - filePreview.CurrentFrameIndex) + 1;
            }
        }
        catch (Exception exception)
        {
            _consumer.CoreErrorHandler(exception);
        }
    }

    public void InitializeDone()
    {
        // The waits run one after another, up to 10000 ms each, so a call can block for up to 40
        // seconds; the results are ignored, so initialization carries on after a timeout.
        _totalRecordEvent.WaitOne(10000);
        _currentFrameIndexEvent.WaitOne(10000);
        _playbackFileNameEvent.WaitOne(10000);
        _filePreviewOnEvent.WaitOne(10000);
    }
}
