using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// The connected Talnezo camera's model, serial number and product id, read from its raw data
    /// source whenever the camera comes online.
    /// </summary>
    public class TalnezoInfoUI : RibbonBar
    {
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly RawDataSourceRouter _rdsRouter = new RawDataSourceRouter(nameof(TalnezoInfoUI));
        private readonly TextBlock _info = new TextBlock { Margin = new Thickness(4) };

        public TalnezoInfoUI(ICoreLogicTrunk xenTrunk)
        {
            Header = "Camera";
            _xenTrunk = xenTrunk;
            Items.Add(_info);
            // Only online changes refresh the text. Going offline leaves the last camera's details
            // shown.
            _rdsRouter.CameraOnlineChange += Show;
            _xenTrunk.AddCallback(_rdsRouter);
            _xenTrunk.EventRefresh(_rdsRouter);
        }

        private void Show(object sender)
        {
            string text;
            try
            {
                // A sender of another type, or an offline camera, leaves the text unchanged.
                if (!(sender is ITalnezoRawDataSource source) || !source.IsOnline)
                    return;
                var camera = source.DataSourceInfo;
                // Two lines: model 7 with serial 42 and product 3 gives "7 #42", then "Product 3".
                text = camera.ModelNumber + " #" + camera.SerialNumber + Environment.NewLine + "Product " + source.ProductID;
            }
            catch (Exception ex)
            {
                (_xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer)?.CoreErrorHandler(ex);
                return;
            }

            // Only the assignment runs on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => _info.Text = text));
        }
    }
}
