namespace Fenreria.Source.Pyrocam.IV.UI
{
    using Fenreria.Interfaces.Pyrocam.IV;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Handles default UI progress dialogs for Read/Write Gain Tables
    /// </summary>
    public class GainTableReadWriteDlg : SingletonRefObject, IGainTableReadWrite, IServerChange, IUniqueKey, IRouterChange
    {
        /// <summary>
        /// Reference to the gain table check progress dialog
        /// </summary>
        private GainTableProgressDialog _gainTableCheckDialog;

        /// <summary>
        /// Reference to the gain table write progress dialog
        /// </summary>
        private GainTableWriteInProgressDialog _gainTableWriteInProgressDialog;

        /// <summary>
        /// The Gain Correction interface
        /// </summary>
        private IPyrocamIVGainCorrection _pyrocamIVGainCorrection;

        /// <summary>
        /// The client name
        /// </summary>
        private string _clientName;

        /// <summary>
        /// Initializes a new instance of the <see cref="GainTableReadWriteDlg"/> class.
        /// </summary>
        /// <param name="clientName">Tag for logging</param>
        public GainTableReadWriteDlg(string clientName)
        {
            _clientName = clientName;
        }

        /// <summary>
        /// Method called when the Gain Correction server checks the Gain Table
        /// </summary>
        /// <param name="sender">The sender</param>
        public void GainTableChecked(object sender)
        {
            // The sender is kept in a field and read later inside the dispatched block, so a later
            // callback can replace it before an earlier block runs.
            _pyrocamIVGainCorrection = sender as IPyrocamIVGainCorrection;
            if (_pyrocamIVGainCorrection == null)
            {
                throw new ArgumentNullException("Expected an IPyrocamIVGainCorrection");
            }

            // NOTE - This callback executes on a server thread (which is a Measurement thread).
            // This can cause some deadlocking issues.
            // Therefore, we need to manage all of our UI work on the Dispatcher thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Each callback reads the current state: not yet checked opens a progress window,
                // checked closes it.
                if (_pyrocamIVGainCorrection.GainTableChecked)
                {
                    if (_gainTableCheckDialog != null)
                    {
                        _gainTableCheckDialog.Close();
                        _gainTableCheckDialog = null;
                    }
                }
                else
                {
                    // A second "not checked" callback opens another window and drops the reference
                    // to the first one, so only the latest window is closed when the check
                    // completes.
                    _gainTableCheckDialog = new GainTableProgressDialog();
                    _gainTableCheckDialog.Owner = System.Windows.Application.Current.MainWindow;
                    _gainTableCheckDialog.Show();
                }
            }));
        }

        /// <summary>
        /// Method called when the Gain Correction server writes the Gain Table
        /// </summary>
        /// <param name="sender">The sender</param>
        public void GainTableWritten(object sender)
        {
            _pyrocamIVGainCorrection = sender as IPyrocamIVGainCorrection;
            if (_pyrocamIVGainCorrection == null)
            {
                throw new ArgumentNullException("Expected an IPyrocamIVGainCorrection");
            }

            // NOTE - This callback executes on a server thread (which is a Measurement thread).
            // This can cause some deadlocking issues.
            // Therefore, we need to manage all of our UI work on the Dispatcher thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Same pattern as the check: not yet written opens a progress window, written
                // closes it.
                if (_pyrocamIVGainCorrection.GainTableWritten)
                {
                    if (_gainTableWriteInProgressDialog != null)
                    {
                        _gainTableWriteInProgressDialog.Close();
                        _gainTableWriteInProgressDialog = null;
                    }
                }
                else
                {
                    _gainTableWriteInProgressDialog = new GainTableWriteInProgressDialog();
                    _gainTableWriteInProgressDialog.Owner = System.Windows.Application.Current.MainWindow;
                    _gainTableWriteInProgressDialog.Show();
                }
            }));
        }

        /// <summary>
        /// Gets the unique keys
        /// </summary>
        public string UniqueKey
        {
            // A new GUID is returned on every read, so the key never matches itself twice and each
            // registration of this object counts as a separate client.
            get { return Guid.NewGuid().ToString(); }
        }

        /// <summary>
        /// Gets Client name
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
        }
    }
}
