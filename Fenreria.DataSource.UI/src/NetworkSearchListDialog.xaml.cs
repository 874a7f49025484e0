/*
 * Searches the network for computers and lets the user tick which ones to keep in a saved list.
 * The constructor restores window placement and starts the search at once. A dedicated thread
 * enumerates computers in the user's domain while a BackgroundWorker animates a progress bar until
 * the shared _updateProgress flag is cleared. When the worker completes, the panel is rebuilt as
 * checkboxes with saved entries pre-checked. On closing with OK, the checked names are written
 * back to settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Interaction logic for NetworkSearchListDialog.xaml
    /// </summary>
    public partial class NetworkSearchListDialog : Window
    {
        /// <summary>
        /// Set true while the search runs; cleared by the search thread or by closing, either of
        /// which ends the progress loop.
        /// </summary>
        private bool _updateProgress;
        private IDataSourceFinder _dsFinder;
        private readonly ISettingsHelper _settingsHelper;
        
        public NetworkSearchListDialog(IDataSourceFinder finder, ISettingsHelper settingsHelper)
        {
            InitializeComponent();

            _dsFinder = finder;
            _settingsHelper = settingsHelper;
            settingsHelper.ReadWindowSettings(this);
            Closing += NetworkSearchListDialog_Closing;
            // Starts the search immediately, so the panel shows the label and progress bar until
            // results arrive.
            FillNetworkSearchList();
        }

        private void FillNetworkSearchList()
        {
            IList<string> computers = null;
            BackgroundWorker worker = new BackgroundWorker();
            myStackPanel.Cursor = Cursors.Wait;
            myStackPanel.Children.Clear();
            Label label = new Label();
            label.Content = "Searching Network";
            ProgressBar progress = new ProgressBar();
            progress.HorizontalAlignment = HorizontalAlignment.Stretch;
            progress.Height = 15;
            progress.Margin = new Thickness(10, 0, 10, 0);
            progress.Minimum = 0;
            // The step starts at 100 and shrinks by a factor of 1.01 each tick, so the steps sum
            // toward 100*101 = 10100. The bar therefore creeps toward full without a fixed end
            // time, and is set to 10000 when the search ends.
            progress.Maximum = 10000;
            myStackPanel.Children.Add(label);
            myStackPanel.Children.Add(progress);
            worker.DoWork += (s, args) =>
            {
                double inc = 100;
                while (_updateProgress)
                {
                    // Runs on the UI thread because the bar belongs to it; tick one adds 100 and
                    // tick two adds about 99.01, giving 199.01.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate { progress.Value += inc; inc /= 1.01; }));
                    System.Threading.Thread.Sleep(100);
                }
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate { progress.Value = 10000; }));
                System.Threading.Thread.Sleep(10);  // let foreground have a chance to update it's indicator
            };
            worker.RunWorkerCompleted += (s, args) =>
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
                {
                    myStackPanel.Children.Clear();
                    // If the search produced no list, the panel is left empty.
                    if (computers == null) return;                        
                    foreach(var ds in computers)
                        AddItemToStackPanel(ds);

                    List<string> savedList = new List<string>();
                    _settingsHelper.ReadStringList(DataSourceDefine.NETWORK_SEARCH_LIST_SECTION, savedList);
                    foreach (string saved in savedList)                         // add saved cameras even if it is not seen on this search?
                    {
                        // Checkboxes were added to a cleared panel in the same order as computers,
                        // so a name's index in computers is also its child index.
                        if (computers.Contains(saved))
                            (myStackPanel.Children[computers.IndexOf(saved)]
                                    as CheckBox).IsChecked = true;
                        else
                        {
                            // Saved names not found by this search are appended already checked,
                            // with their template's inner panel disabled to set them apart.
                            CheckBox newBox = AddItemToStackPanel(saved);
                            newBox.IsChecked = true;
                            (newBox.Template.FindName("stackPanel", newBox) as StackPanel).IsEnabled = false;
                        }
                    }

                    myStackPanel.Cursor = Cursors.Arrow;
                    
                }));                
            };
            _updateProgress = true;
            worker.RunWorkerAsync();
            // computers is written by this thread and read in the completion handler; clearing
            // _updateProgress afterwards lets the worker's loop finish and RunWorkerCompleted
            // fire.
            var searchThread = new System.Threading.Thread(delegate()
            {
                computers = _dsFinder.EnumerateComputersOnNetwork(Environment.UserDomainName);
                _updateProgress = false;
            });
            searchThread.Name = "NetworkSearchListDialog's FillNetworkSearchList() " + DateTime.Now.ToString("o");
            searchThread.Start();            
        }

        private CheckBox AddItemToStackPanel (string computer)
        {
            CheckBox chBox = new CheckBox();
            chBox.Content = computer;
            myStackPanel.Children.Add(chBox);
            // ApplyTemplate follows the style so named template parts can be found at once, as the
            // saved-item path does with FindName.
            chBox.Style = NetworkSearchList.Resources["ImageCheckBox"] as Style;
            chBox.ApplyTemplate();                        
            return chBox;
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NetworkSearchListDialog_Closing(object sender, CancelEventArgs e)
        {
            _updateProgress = false;    // stops the fake progress bar indicator update thread
            _settingsHelper.WriteWindowSettings(this);
            // Saves only when OK was pressed and the panel holds results; a leading Label means
            // the search placeholder is still showing. Every child is then cast to CheckBox.
            if (this.DialogResult == true && myStackPanel.Children.Count > 0 && !(myStackPanel.Children[0] is Label))
            {
                List<string> saved = new List<string>(myStackPanel.Children.Count);
                foreach (CheckBox box in myStackPanel.Children)
                {
                    if (box.IsChecked == true)
                        saved.Add(box.Content.ToString());
                }
                // Replaces the saved list with the checked names, including saved entries that
                // were left checked.
                _settingsHelper.WriteStringList(DataSourceDefine.NETWORK_SEARCH_LIST_SECTION, saved);
            }
        }

    }
}
