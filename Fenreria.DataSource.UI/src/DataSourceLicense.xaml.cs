/*
 * Ribbon bar that takes a licence key from a text box and applies it through the raw data source's
 * licensing interface. A key that fails validation or licensing turns the text red; the next key
 * press turns it black again, and Enter submits. On success, the current data source is deselected
 * and then reselected on a background thread, with a wait in between for a DataServer process to
 * exit. While that runs, the button is disabled, the cursor is a wait cursor and the mouse is
 * captured.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    public partial class DataSourceLicense : RibbonBar, IVisibilityPersistence
    {
        private ICoreLogicTrunk _dsTrunk, _rdsTrunk;

        public DataSourceLicense(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _dsTrunk = trunk;
            // The raw data source trunk is fetched once here and reused by every later lookup.
            _rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
        }

        private void setLicenseKey_Click(object sender, RoutedEventArgs e)
        {
            IRawDataSource rds = (IRawDataSource)((ISupportGetInterfaceX)_rdsTrunk).GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            IRawDataSourceLicenseKey rdslk = ((ISupportGetInterfaceX)_rdsTrunk).GetInterfaceX(RawDataSourceInterfaces.LICENSING.ToString()) as IRawDataSourceLicenseKey;

            string key = licenseKeyText.Text;

            bool ok = false;

            // LicenseThisDataSource is tried only for a key that passes KeyIsValid; only its
            // boolean result is used, and the error text is not shown.
            if (rdslk.KeyIsValid(key))
            {
                string error;
                ok = rdslk.LicenseThisDataSource(key, out error);
            }

            if (ok)
            {
                ReselectDataSource();
            }
            else // display error message
            {
                licenseKeyText.Foreground = Brushes.Red;
            }
        }

        private void ReselectDataSource()
        {
            // Disables the button and shows the wait cursor before the background thread starts.
            setLicenseKey.IsEnabled = false;
            UpdateMouseCursor(Cursors.Wait);

            new Thread(() =>
            {
                IRawDataSource rds = (IRawDataSource)((ISupportGetInterfaceX)_rdsTrunk).GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

                // Taken before deselecting, so the same source can be selected again afterwards.
                IDSInfo dsInfo = rds.DataSourceInfo;

                ISourceSelectConnect sourceSelectConnect = (ISourceSelectConnect)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString());
                Fenreria.Interfaces.DataServer.IConsumer dataServer = (Fenreria.Interfaces.DataServer.IConsumer)((ISupportGetInterfaceX)_dsTrunk).GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());

                // Takes the running DataServer processes before deselecting.
                var processes = System.Diagnostics.Process.GetProcessesByName("Fenreria.DataServer");

                // Passing null deselects the current data source.
                sourceSelectConnect.SelectDataSource(null);

                // Polls every 50 ms until one of the processes taken before has exited, so the new
                // licence is picked up on reselection; it has no timeout.
                while (processes.Length > 0 && !System.Array.Exists(processes, p => p.HasExited))
                    Thread.Sleep(50);

                // If reselection throws, the source is deselected again and no source stays
                // selected.
                try
                {
                    sourceSelectConnect.SelectDataSource(dsInfo);
                    UpdateMouseCursor(Cursors.Arrow);
                }
                catch
                {
                    sourceSelectConnect.SelectDataSource(null);
                }
            }).Start();
        }

        private void licenseKeyText_KeyUp(object sender, KeyEventArgs e)
        {
            licenseKeyText.Foreground = Brushes.Black;
            if (e.Key == Key.Enter)
            {
                // The handler ignores its event args, so passing null is enough.
                setLicenseKey_Click(setLicenseKey, null);
            }
        }

        private void UpdateMouseCursor(Cursor c)
        {
            // Runs synchronously at Send priority because it is called from the background thread
            // as well as the UI thread.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                    Application.Current.MainWindow.Cursor = c;

                // While waiting, the mouse is captured by the licence button; any other cursor
                // releases the capture.
                if (c == Cursors.Wait)
                    Mouse.Capture(setLicenseKey);
                else
                    Mouse.Capture(null);
            }));
        }

        public string VisibilityPersistenceString
        {
            get { return "DataSourceLicense"; }
        }
    }
}
