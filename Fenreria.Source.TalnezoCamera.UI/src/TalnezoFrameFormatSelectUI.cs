using System;
using System.Threading;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// The Talnezo camera's frame formats: the raw data source's list, its current format selected;
    /// choosing another sets it off the UI thread.
    /// </summary>
    public class TalnezoFrameFormatSelectUI : RibbonBar
    {
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly IConsumer _consumer;
        private readonly RawDataSourceRouter _rdsRouter = new RawDataSourceRouter(nameof(TalnezoFrameFormatSelectUI));
        private readonly ComboBox _formats = new ComboBox { MinWidth = 120, Margin = new System.Windows.Thickness(4) };
        /// <summary>
        /// True while Show replaces the list and selection, so SelectionChanged does not send the
        /// camera's own format back.
        /// </summary>
        private bool _firedFromServer;

        public TalnezoFrameFormatSelectUI(ICoreLogicTrunk trunk)
        {
            Header = "Frame Format";
            _xenTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = _xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            Items.Add(_formats);
            _formats.SelectionChanged += (sender, e) =>
            {
                // Skips changes made by Show, and a selection that is not a string name, such as
                // no selection.
                if (_firedFromServer || !(_formats.SelectedItem is string name))
                    return;
                // The name is captured here. The format is set on its own thread so a slow camera
                // does not block the UI.
                new Thread(() =>
                {
                    try
                    {
                        ((IRawDataSource)_xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())).SetFrameFormatByName(name);
                    }
                    catch (Exception ex)
                    {
                        _consumer?.CoreErrorHandler(ex);
                    }
                }).Start();
            };
            // A format change and an online change both rebuild the whole list and selection.
            _rdsRouter.FrameFormatChange += Show;
            _rdsRouter.CameraOnlineChange += Show;
            _xenTrunk.AddCallback(_rdsRouter);
            _xenTrunk.EventRefresh(_rdsRouter);
        }

        private void Show(object sender)
        {
            if (!(sender is IRawDataSource source))
                return;
            string[] names;
            string current;
            try
            {
                // When offline the list is empty and nothing is selected, so the box is cleared.
                names = new string[0];
                current = null;
                if (source.IsOnline)
                {
                    var list = source.GetSupportedFrameFormats();
                    names = new string[list.Count];
                    list.CopyTo(names, 0);
                    current = source.CurrentFrameFormatName;
                }
            }
            catch (Exception ex)
            {
                _consumer?.CoreErrorHandler(ex);
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The list is replaced before the selection is set, and the flag covers both
                // steps. A null current format leaves nothing selected.
                _firedFromServer = true;
                _formats.ItemsSource = names;
                _formats.SelectedItem = current;
                _firedFromServer = false;
            }));
        }
    }
}
