using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera.UI
{
    /// <summary>
    /// The connected SP camera's model, serial number and MCU and FPGA versions, read from its raw
    /// data source whenever the camera comes online.
    /// </summary>
    public class SPInfoUI : RibbonBar
    {
        private readonly ICoreLogicTrunk _spTrunk;
        private readonly RawDataSourceRouter _rdsRouter = new RawDataSourceRouter(nameof(SPInfoUI));
        private readonly TextBlock _info = new TextBlock { Margin = new Thickness(4) };

        public SPInfoUI(ICoreLogicTrunk spTrunk)
        {
            Header = "Camera";
            _spTrunk = spTrunk;
            Items.Add(_info);
            // Only online changes refresh the text. Going offline leaves the last camera's details
            // shown.
            _rdsRouter.CameraOnlineChange += Show;
            _spTrunk.AddCallback(_rdsRouter);
            _spTrunk.EventRefresh(_rdsRouter);
        }

        private void Show(object sender)
        {
            string text;
            // Reads happen on the notifying thread. A failure goes to the consumer and the text
            // stays as it was.
            try
            {
                var source = sender as ISPRawDataSource;
                if (source == null || !source.IsOnline)
                    return;
                var camera = source.DataSourceInfo;
                // Three lines: model 7 with serial 42 gives "7 #42", then "MCU …" and "FPGA …".
                text = string.Join(Environment.NewLine, camera.ModelNumber + " #" + camera.SerialNumber,
                    "MCU " + source.MCUVersion, "FPGA " + source.FPGAVersion);
            }
            catch (Exception ex)
            {
                (_spTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer)?.CoreErrorHandler(ex);
                return;
            }

            // Only the assignment runs on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => _info.Text = text));
        }
    }
}
