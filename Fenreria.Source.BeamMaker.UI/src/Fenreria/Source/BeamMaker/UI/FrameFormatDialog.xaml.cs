/*
 * Shows the raw data source's frame formats in a modeless window and lets the user select, add and
 * delete them. Pushes from a RawDataSourceRouter are read on the callback thread and copied into
 * local values, then written into the controls through the dispatcher. While that copy runs, a
 * "fired by server" flag is set so that currentFormatComboBox_SelectionChanged does not send the
 * value straight back to the source. Selections start SetFrameFormatByName on a new background
 * thread, while add and delete call the source directly. A start/stop router closes the window
 * once the source reports Running, and Window_Closing removes the raw data router.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Thread=System.Threading.Thread;

namespace Fenreria.Source.BeamMaker.UI
{
    /// <summary>
    /// Interaction logic for FrameFormatDialog.xaml
    /// </summary>
    public partial class FrameFormatDialog : Window
    {
        /// <summary>
        /// Set once in the constructor; every handler looks up the consumer or the raw data source
        /// through it.
        /// </summary>
        private readonly ICoreLogicTrunk _bmTrunk;
        private readonly IConsumer _consumer;

        /// <summary>
        /// Both flags are set and cleared only inside dispatcher delegates, around the code that
        /// copies server data into the controls; the selection handler returns early while either
        /// one is true.
        /// </summary>
        private bool _bFrmFormatFiredByServer;
        private bool _bSupportedFormatsFiredByServer;
        /// <summary>
        /// Its FrameFormatDialogShowing is set to false when the window closes.
        /// </summary>
        private readonly FrameFormatSelectVC _ribbonBar;

        /// <summary>
        /// Registered at the end of the constructor and removed in Window_Closing; it delivers both
        /// the current-format and the supported-format notifications.
        /// </summary>
        private readonly RawDataSourceRouter _bmRouter = new RawDataSourceRouter("FrameFormatDialog");
        /// <summary>
        /// Registered with the consumer in the constructor and removed from the status handler just
        /// before the window closes.
        /// </summary>
        private readonly SourceStartStopChangeRouter _startStopRouter = new SourceStartStopChangeRouter();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trunk">current logic trunk</param>
        /// <param name="ribbonBar">FFSBar object</param>
        public FrameFormatDialog(ICoreLogicTrunk trunk, FrameFormatSelectVC ribbonBar)
        {
            // Checked before any other work, so a null trunk leaves no router subscribed.
            if (trunk == null)
            {
                throw new ArgumentException("Valid Trunk Expected");
            }

            // Set before the resource strings below are read, so the encoding names and button
            // texts use this culture.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            InitializeComponent();

            _bmTrunk = trunk;
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            // Subscribe to be notified when the source stops
            _startStopRouter.SourceStatusChange +=
                _startStopRouter_SourceStatusChange;

            // If _consumer is null or does not implement ISupportServerChange, this call throws,
            // and the empty catch lets construction go on without the auto-close subscription.
            try
            {
                (_consumer as ISupportServerChange).AddCallback(_startStopRouter);
            }
            catch
            {
            }

            _ribbonBar = ribbonBar;

            _bmRouter.FrameFormatChange += bmRouter_FrameFormatChange;

            _bmRouter.SupportedFrameFormatsChange += bmRouter_SupportedFrameFormatsChange;

            // Set up bit encoding values
            bitEncodingComboBox.Items.Add(Properties.Resources.bpp8);
            bitEncodingComboBox.Items.Add(Properties.Resources.bpp10);
            bitEncodingComboBox.Items.Add(Properties.Resources.bpp12);
            bitEncodingComboBox.Items.Add(Properties.Resources.bpp14);
            bitEncodingComboBox.Items.Add(Properties.Resources.bpp16);
            bitEncodingComboBox.Items.Add(Properties.Resources.S32);

            // Starts on the first encoding item until a current-format push selects the real
            // encoding.
            bitEncodingComboBox.SelectedIndex = 0;
            currentFormatComboBox.SelectedIndex = 0;

            // Handlers are attached and the encoding list is filled before the router is
            // registered and refreshed, so anything it delivers finds the controls ready.
            _bmTrunk.AddCallback(_bmRouter);
            _bmTrunk.EventRefresh(_bmRouter);
        }

#region Ribbon Control Callback Handlers

        /// <summary>
        /// Handles Source Start/Stop notification callback from the server 
        /// </summary>
        /// <param name="sender">expecting ISourceStartStop object </param>
        private void _startStopRouter_SourceStatusChange(object sender)
        {
            ISourceStartStop sourceStartStop = sender as ISourceStartStop;
            if (sourceStartStop == null)
            {
                throw new ArgumentException("ISourceStartStop Expected!");
            }

            // Only a change to Running closes the dialog; any other status leaves it open and
            // still subscribed.
            if (sourceStartStop.Status != DataSourceStatus.Running)
            {
                return;
            }

            // We're going to close this dialog, remove the router that led us here.
            try
            {
                // Failures are ignored so that the close below still happens.
                sourceStartStop.RemoveCallback(_startStopRouter);
            }
            catch
            {
            }

            // Close must run on the window's thread, so it is queued on the dispatcher instead of
            // being called from the callback's thread.
            this.Dispatcher.BeginInvoke(new ThreadStart(this.Close));
        }

        /// <summary>
        /// Splits on ':' and keeps the first and third fields joined by a space, e.g. "W:1s:X"
        /// becomes "W X". A name with fewer than three fields throws IndexOutOfRangeException.
        /// </summary>
        private string ConvertFormatToDisplayName(string formatName)
        {
            char[] delim = ":".ToCharArray();
            string[] dims = formatName.Split(delim);

            return dims[0] + " " + dims[2];
        } // end method ConvertFormatToDisplayName

        /// <summary>
        /// Inverse of ConvertFormatToDisplayName: it splits on the space and always inserts "1s" as
        /// the middle field, e.g. "W X" becomes "W:1s:X". A display name without a space throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string ConvertDisplayNameToFormatName(string displayName)
        {
            char[] delim = " ".ToCharArray();
            string[] dims = displayName.Split(delim);

            return dims[0] + ":1s:" + dims[1];
        } // end method ConvertDisplayNameToFormatName

        /// <summary>
        /// First checks the six localized strings that the encoding combo box shows, then the enum
        /// names of the other encodings. Any other string throws, and addFormatButton_Click reports
        /// the exception through the consumer.
        /// </summary>
        private DataEncoding ConvertDisplayNameToEncoding(string bppName)
        {
            if (Properties.Resources.bpp8 == bppName)
                return DataEncoding.L8;

            if (Properties.Resources.bpp10 == bppName)
                return DataEncoding.L16_10;

            if (Properties.Resources.bpp12 == bppName)
                return DataEncoding.L16_12;

            if (Properties.Resources.bpp14 == bppName)
                return DataEncoding.L16_14;

            if (Properties.Resources.bpp16 == bppName)
                return DataEncoding.L16;

            if (Properties.Resources.S32 == bppName)
                return DataEncoding.S32;

            if (DataEncoding.float32.ToString() == bppName)
                return DataEncoding.float32;

            if (DataEncoding.L16_8.ToString() == bppName)
                return DataEncoding.L16_8;

            if (DataEncoding.RGB10.ToString() == bppName)
                return DataEncoding.RGB10;

            if (DataEncoding.RGB12.ToString() == bppName)
                return DataEncoding.RGB12;

            if (DataEncoding.RGB14.ToString() == bppName)
                return DataEncoding.RGB14;

            if (DataEncoding.DOUBLE.ToString() == bppName)
                return DataEncoding.DOUBLE;

            if (DataEncoding.U32.ToString() == bppName)
                return DataEncoding.U32;

            throw new ArgumentException("Unknown encoding name passed in BeamMaker Frame Format Dialog");
        }

        /// <summary>
        /// Several encodings share one display string, so the mapping is many-to-one. For example,
        /// U32 and RGB14 both show as bpp14, and converting that string back with
        /// ConvertDisplayNameToEncoding gives L16_14. Any encoding not listed throws.
        /// </summary>
        private string ConvertEncodingToDisplayName(DataEncoding encoding)
        {
            switch (encoding)
            {
                case DataEncoding.L8:
                case DataEncoding.float32:
                case DataEncoding.L16_8:
                    return Properties.Resources.bpp8;

                case DataEncoding.L16_10:
                case DataEncoding.RGB10:
                    return Properties.Resources.bpp10;

                case DataEncoding.L16_12:
                case DataEncoding.RGB12:
                    return Properties.Resources.bpp12;

                case DataEncoding.L16_14:
                case DataEncoding.U32:
                case DataEncoding.RGB14:
                    return Properties.Resources.bpp14;

                case DataEncoding.L16:
                case DataEncoding.DOUBLE:
                    return Properties.Resources.bpp16;

                case DataEncoding.S32:
                    return Properties.Resources.S32;

                default:
                    throw new ArgumentException("Unknown supported string passed in Frame Format Dialog");
            }
        }

        #endregion Ribbon Control Callback Handlers

#region BmRouter Callback Handlers

        private void bmRouter_SupportedFrameFormatsChange(object sender)
        {
            string currentFrameFormatName;

            IRawDataSource rawSource = sender as IRawDataSource;
            if (rawSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            // get the current frame format name from the server and prepare the GUI update data
            IList<string> supportedFormatsDisplayNames = new List<string>();
            // All reads from the source happen here, off the dispatcher. If any read or conversion
            // fails, the error is reported and the controls are left unchanged.
            try
            {
                IList<String> supportedFormatNames = rawSource.GetSupportedFrameFormats();
                currentFrameFormatName = rawSource.CurrentFrameFormatName;

                foreach (string f in supportedFormatNames)
                {
                    supportedFormatsDisplayNames.Add(ConvertFormatToDisplayName(f));
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            currentFormatComboBox.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new ThreadStart(delegate
                {
                    // we need to update only when we know that a response from the server is received
                    // to prevent a feedback loop
                    _bSupportedFormatsFiredByServer = true;

                    // The flag is already set, so clearing and refilling the items, and setting
                    // SelectedValue, do not send a set request back to the source.
                    currentFormatComboBox.Items.Clear();
                    foreach (string s in supportedFormatsDisplayNames)
                    {
                        currentFormatComboBox.Items.Add(s);
                    }

                    currentFormatComboBox.SelectedValue = ConvertFormatToDisplayName(currentFrameFormatName);

                    // Each child is cast to DockPanel, so the stack panel may hold only the dock
                    // panels that this loop builds.
                    foreach (DockPanel dockPanel in frameFormatStackPanel.Children)
                    {
                        dockPanel.Children.Clear();
                    }
                    frameFormatStackPanel.Children.Clear();

                    foreach (string s in supportedFormatsDisplayNames)
                    {
                        // Spaces are replaced because a WPF element Name must be a valid
                        // identifier and cannot contain spaces.
                        string nameModifier = s.Replace(' ', '_');

                        DockPanel dockPanel = new DockPanel {Name = "dockPanel" + nameModifier};
                        // Both buttons carry the source's format name in Tag, rebuilt from the
                        // display name; the click handlers pass that Tag to the raw data source.
                        Button deleteButton = new Button
                        {
                            Content = Properties.Resources.deleteButtonText,
                            Name = "deleteButton" + nameModifier,
                            Tag = ConvertDisplayNameToFormatName(s),
                            HorizontalAlignment = HorizontalAlignment.Right
                        };

                        deleteButton.Click += deleteFormatButton_Click;

                        Button selectButton = new Button
                        {
                            Content = s,
                            Name = "formatButton" + nameModifier,
                            Tag = ConvertDisplayNameToFormatName(s),
                            HorizontalAlignment = HorizontalAlignment.Stretch
                        };
                        selectButton.Click += selectFormatButton_Click;

                        // With default docking, the select button goes on the left and the last
                        // child, the delete button, fills the rest of the row and is aligned
                        // right.
                        dockPanel.Children.Add(selectButton);
                        dockPanel.Children.Add(deleteButton);
                        frameFormatStackPanel.Children.Add(dockPanel);
                    } // end foreach
                    _bSupportedFormatsFiredByServer = false;
                })); // end lambda
        } // end method bmRouter_SupportedFrameFormatsChange

        private void currentFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items can raise this event with nothing added; the handler ignores it
            // because AddedItems[0] would fail.
            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            // if the event was fired by the server, do not initiate a 'set' request to 
            // avoid a feedback loop
            if (_bFrmFormatFiredByServer)
            {
                return;
            }

            if (_bSupportedFormatsFiredByServer)
            {
                return;
            }

            if (_bmTrunk == null)
            {
                return;
            }

            IRawDataSource rawSource;
            string serverFormat;
            try
            {
                // The source's current format is read again so that a selection which already
                // matches it sends no request.
                rawSource =
                    _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;

                // get the current server format name to make sure we are not making a redundant change and 
                // preventing a feedback loop
                string serverFormatName = rawSource.CurrentFrameFormatName;
                serverFormat = ConvertFormatToDisplayName(serverFormatName);
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            string newFormat = (string) e.AddedItems[0];
            // When a server push selects the same display name, the comparison matches and no set
            // request is sent, which ends the feedback loop.
            if (newFormat.CompareTo(serverFormat) == 0)
            {
                return;
            }
            // The set call runs on a new thread so the UI thread does not wait on the source. The
            // thread name carries a round-trip ("o") timestamp.
            new Thread(() =>
            {
                try
                {
                    rawSource.SetFrameFormatByName(ConvertDisplayNameToFormatName(newFormat));
                }
                catch (Exception exception)
                {
                    _consumer.CoreErrorHandler(exception);
                }
            })
            {
                Name = "BeamMaker's FrameFormatComboBox_SelectionChanged() " + DateTime.Now.ToString("o")
            }
            .Start();
        }

        /// <summary>
        /// Handles frame format change event notification from the server.
        /// </summary>
        /// <param name="sender">should be instance of IRawDataSource</param>
        private void bmRouter_FrameFormatChange(object sender)
        {
            string currentFrameFormatName;
            DataEncoding currentEncoding;
            int width;
            int height;
            double pixelScale;

            IRawDataSource rawSource = sender as IRawDataSource;
            if (rawSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected!");
            }

            // get the current frame format from the server
            // and make a local copy of all data pieces we're going to be updating the GUI
            try
            {
                // Every value the dispatcher delegate needs is copied into locals here, so the
                // delegate never touches the source.
                currentFrameFormatName = rawSource.CurrentFrameFormatName;
                currentEncoding = rawSource.CurrentFrameFormat.BitEncoding;

                // If the current format is not an IRawFrame, the cast gives null. Reading
                // PixelScaleXum then throws, and the error is reported through the consumer.
                IRawFrame rawFrame = rawSource.CurrentFrameFormat as IRawFrame;
                pixelScale = rawFrame.PixelScaleXum;

                width = rawSource.CurrentFrameFormat.Width;
                height = rawSource.CurrentFrameFormat.Height;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            currentFormatComboBox.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new ThreadStart(delegate
                {
                    // from now on any changes in this object will be because of the server's push
                    _bFrmFormatFiredByServer = true;

                    // If a conversion throws, for example for an encoding with no display name,
                    // the combo box shows the invalid-format text. Controls after the failing step
                    // keep their old values.
                    try
                    {
                        // update all pieces of the GUI using the data retrieved from the server
                        currentFormatComboBox.SelectedValue = ConvertFormatToDisplayName(currentFrameFormatName);
                        bitEncodingComboBox.SelectedValue = ConvertEncodingToDisplayName(currentEncoding);
                        frameWidthSpinEdit.Value = width;
                        frameHeightSpinEdit.Value = height;
                        // Only the X pixel scale is shown; addFormatButton_Click uses this one
                        // value for both X and Y.
                        pixelScaleSpinEdit.Value = (decimal) pixelScale;
                    }
                    catch
                    {
                        currentFormatComboBox.Text = Properties.Resources.invalidFormatString;
                    }

                    // from now on any changes in this object will be initiated by the View
                    _bFrmFormatFiredByServer = false;
                }));
        }

#endregion BmRouter Callback Handlers

#region Dialog Box Callback Handlers

        /// <summary>
        /// This handler closes/dismisses this modeless dialog box.
        /// </summary>
        /// <param name="sender">Cancel/Close button</param>
        /// <param name="e">standard routing event args</param>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Callback Handler for 'Add' button click callback. Creates a new custom frame format
        /// based on a user input.
        /// </summary>
        /// <param name="sender">Create button</param>
        /// <param name="e">standard routing args</param>
        private void addFormatButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bmTrunk == null)
            {
                return;
            }

            try
            {
                IRawDataSource rawSource =
                    _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as
                        IRawDataSource;

                // With no selected encoding, SelectedValue is null and the ToString call throws;
                // the catch below reports it through the consumer.
                DataEncoding newEncoding = ConvertDisplayNameToEncoding(bitEncodingComboBox.SelectedValue.ToString());

                // The casts truncate the decimal spin values, e.g. 640.7 becomes 640.
                IRawFrame newFormat = new RawFrame((int)frameWidthSpinEdit.Value, (int)frameHeightSpinEdit.Value,
                    newEncoding);

                newFormat.PixelScaleXum = (double) pixelScaleSpinEdit.Value;
                newFormat.PixelScaleYum = (double) pixelScaleSpinEdit.Value;

                // When the call returns false, only a message appears. The format lists change
                // only when the source pushes a supported-formats update.
                if (!rawSource.AddCustomFrameFormat(newFormat))
                {
                    MessageBox.Show(Properties.Resources.badCustomFormatString);
                }
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        } // end method addFormatButton_Click

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Tells the ribbon bar that this dialog is no longer showing.
            _ribbonBar.FrameFormatDialogShowing = false;

            // The dialog is going away, so stop receiving raw data source pushes.
            try
            {
                // Errors are ignored so that a failed removal cannot stop the window from closing.
                _bmTrunk.RemoveCallback(_bmRouter);
            }
            catch
            {
            }
        }

        /// <summary>
        /// callback handler for delete button click event
        /// removes the custom format named by the button's tag
        /// </summary>
        /// <param name="sender">the button used for deletion</param>
        /// <param name="e"></param>
        private void deleteFormatButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._bmTrunk == null)
            {
                return;
            }

            try
            {
                IRawDataSource rawSource =
                    this._bmTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;

                // The Tag holds the format name set when the buttons were built. A false result
                // shows the delete-denied message instead of changing the list.
                if (!rawSource.RemoveFrameFormatByName((sender as Button).Tag as string))
                {
                    MessageBox.Show(Properties.Resources.deleteDeniedString);
                }
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }

        /// <summary>
        /// callback handler for dynamically generated format selection buttons
        /// </summary>
        /// <param name="sender">a button that selects the format from its tag string</param>
        /// <param name="e"></param>
        private void selectFormatButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bmTrunk == null)
            {
                return;
            }

            // The Tag is read here on the UI thread because WPF elements can be accessed only from
            // their own thread, and the worker below gets just the string.
            string selectedFormat = (sender as Button).Tag as string;


            // The interface lookup and the set call both run on the worker thread; any exception
            // there goes to the consumer's error handler.
            new Thread(() =>
            {
                try
                {
                    IRawDataSource rawSource =
                        _bmTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())
                            as IRawDataSource;
                    rawSource.SetFrameFormatByName(selectedFormat);
                }
                catch (Exception exception)
                {
                    _consumer.CoreErrorHandler(exception);
                }
            })
            {
                Name = "BeamMaker's selectFormatButton_Click() " + DateTime.Now.ToString("o")
            }
            .Start();
        }

#endregion Dialog Box Callback Handlers
    }
}
