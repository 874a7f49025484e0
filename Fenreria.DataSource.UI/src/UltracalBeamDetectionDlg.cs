using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Shows a non-modal block-beam dialog while the ultracal source reports the beam unblocked,
    /// and closes it once the beam is blocked.
    /// </summary>
    public class UltracalBeamDetectionDlg : IUltracalBeamDetection, IServerChange, IUniqueKey
    {
        private BlockBeamDialog _dlg;
        private IUltracal _ultracal;
        private EventHandler closing;

        public UltracalBeamDetectionDlg()
        {
            closing = new EventHandler(dlg_closed);
        }


        private string _uniqueKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Called when the dialog is closed. Async to avoid looking at locks toward the end of the close operation.
        /// </summary>
        private void dlg_closed(object sender, EventArgs e)
        {
            // Runs on a separate thread so setting BeamBlocked does not run on the UI thread while
            // the window is still finishing its close.
            Thread blockAsync = new Thread((ThreadStart)delegate
            {
                _ultracal.BeamBlocked = true;
            });
            blockAsync.Name = "UltracalBeamDetectionDlg's dlg_closed() " + DateTime.Now.ToString("o");
            blockAsync.Start();
            // Unhooks before dropping the reference so this handler cannot fire again for a dialog
            // that is already gone.
            _dlg.Closed -= closing;
            _dlg = null;
        }

        /// <summary>
        /// Callback function for the event sent when we need to show the Beam Detection GUI
        /// or if we need to hide the GUI
        /// </summary>
        /// <param name="sender">Expected to be an IUltracal</param>
        public void BeamDetectionChange(Object sender)
        {
            // The sender is kept in a field because dlg_closed uses it later to report the beam as
            // blocked.
            _ultracal = sender as IUltracal;
            if (_ultracal == null)
            {
                throw new ArgumentException("Expected an IUltracal");
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                // BeamBlocked is read on the dispatcher thread when the queued delegate runs, not
                // at the moment the event arrives.
                if (true == _ultracal.BeamBlocked)
                {
                    if (_dlg != null)
                    {
                        // Unhooking first keeps this programmatic Close from running dlg_closed,
                        // which would set BeamBlocked again.
                        _dlg.Closed -= closing;
                        _dlg.Close();
                        _dlg = null;
                    }
                }
                else
                {
                    // A dialog that is still open is kept, so repeated unblocked notifications
                    // show a single window.
                    if (_dlg != null)
                    {
                        return;
                    }
                    _dlg = new BlockBeamDialog();
                    _dlg.Owner = Application.Current.MainWindow;
                    _dlg.Closed += closing;
                    _dlg.Show();
                }
            }
            );
        }

        #region IUniqueKey Members

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion
    }
}
