using System;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// The data source's frame format bar, shown for a source that supports custom frame formats: it
    /// lists the formats that the selected source supports, checks the current one, and sets the one
    /// the user picks.
    /// </summary>
    public class FrameFormatSelectUI : RibbonBar, IVisibilityPersistence
    {
        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private readonly ButtonDropDown _formats = new ButtonDropDown();

        public FrameFormatSelectUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _dataSourceTrunk = dataSourceTrunk ?? throw new ArgumentNullException(nameof(dataSourceTrunk));
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            Header = Properties.Resources.FrameFormat;
            _formats.ToolTip = Properties.Resources.SelectTheSizeOfTheFrame;
            // The list is rebuilt every time the popup opens. That way it reflects whichever
            // source is selected at that moment and which format it currently reports.
            _formats.PopupOpened += (s, e) => FillFormats();
            Items.Add(_formats);
            UpdateHeader();
        }

        public string VisibilityPersistenceString => DataSourcePrivileges.FRAMEFORMAT_PRIVILEGE.ToString();

        /// <summary>
        /// This resolves through two interface lookups on every access. It yields null when either
        /// lookup fails, so every caller must handle a missing source.
        /// </summary>
        private IRawDataSource RawDataSource =>
            (_dataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ISupportGetInterfaceX)?
                .GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;

        private void FillFormats()
        {
            // The list is cleared before the null check so that, without a source, the popup shows
            // an empty list rather than entries from an earlier source.
            _formats.Items.Clear();
            var source = RawDataSource;
            if (source == null)
                return;
            var current = source.CurrentFrameFormatName;
            foreach (var name in source.GetSupportedFrameFormats())
            {
                var item = new ButtonDropDown { Header = name, IsCheckable = true, IsChecked = name == current };
                item.Click += Format_Click;
                _formats.Items.Add(item);
            }
        }

        private void Format_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header was set to the format name in FillFormats, so it is passed back
                // unchanged as the name to select.
                RawDataSource?.SetFrameFormatByName((string)((ButtonDropDown)sender).Header);
            }
            catch (Exception ex)
            {
                // The error is only reported. The header is still refreshed below, so it shows
                // whatever format the source actually ended up with.
                MessageBox.Show(ex.Message, Properties.Resources.FrameFormat, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            UpdateHeader();
        }

        private void UpdateHeader()
        {
            try
            {
                // This falls back to the unavailable text when there is no source, when it reports
                // no name, or when asking for the name throws.
                _formats.Header = RawDataSource?.CurrentFrameFormatName ?? Properties.Resources.sourceUnavailable;
            }
            catch (Exception)
            {
                _formats.Header = Properties.Resources.sourceUnavailable;
            }
        }
    }
}
