/*
 * Dialog that lists the compatible data sources reported by the source-select interface of the
 * given trunk. When the user confirms, it passes the chosen one back to SelectDataSource. The list
 * box rows and _dataSources share the same order, so a selected index maps directly to an entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamGage.UI
{
    public partial class CompatibleDataSourcesUI
    {
        #region Constructor

        /// <summary>
        /// The trunk must be stored before InitializeDataSourceList runs, because that method reads
        /// it.
        /// </summary>
        public CompatibleDataSourcesUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _dataSourceTrunk = dataSourceTrunk;
            InitializeComponent();
            InitializeDataSourceList();
        }

        #endregion Constructor

        #region Private Methods

        private void SelectCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SelectClick(object sender, RoutedEventArgs e)
        {
            if (dataSource_listBox.HasItems && dataSource_listBox.SelectedItem != null)
            {
                // The index is valid for _dataSources only because InitializeDataSourceList adds
                // one row per entry, in list order.
                int index = dataSource_listBox.SelectedIndex;

                if (dataSource_listBox.SelectedItem != null)
                {
                    var compatibleDs =
                        (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as
                         ISourceSelectConnect);
                    compatibleDs.SelectDataSource(_dataSources[index]);
                }
            }
            // The dialog closes whether or not a source was chosen. Cancel also just closes, so
            // the caller cannot tell from the dialog which way it ended.
            Close();
        }

        private void InitializeDataSourceList()
        {
            _dataSources =
                (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as
                 ISourceSelectConnect).CompatibleDataSources;

            foreach (IDSInfo dsInfo in _dataSources)
            {
                dataSource_listBox.Items.Add(dsInfo.DisplayName(true));
            }
        }

        #endregion Private Methods

        #region Instance Data

        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private IList<IDSInfo> _dataSources;

        #endregion Instance Data
    }
}
