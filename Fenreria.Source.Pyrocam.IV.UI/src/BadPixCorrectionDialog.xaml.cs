using System;
using System.Linq;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV.UI
{
    /// <summary>
    /// The camera's bad pixel list, which the bad pixel correction panel's launcher opens: the pixels read from
    /// the camera, to which pixels are added and from which they are removed until the list is written back.
    /// </summary>
    public partial class BadPixCorrectionDialog : Window
    {
        private readonly IBadPixelCorrection _badPixelCorrection;

        public BadPixCorrectionDialog(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            var cameraTrunk = (ISupportGetInterfaceX)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _badPixelCorrection = cameraTrunk?.GetInterfaceX(RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString()) as IBadPixelCorrection
                                  ?? throw new InvalidOperationException("BadPixCorrectionDialog is unable to get the camera's bad pixel correction");
            foreach (var pixel in _badPixelCorrection.PixelList)
            {
                _pixels.Items.Add(pixel);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (_pixels.Items.Count < _badPixelCorrection.GetMaxBadPixel)
            {
                _pixels.Items.Add(new Pixel((int)_x.Value, (int)_y.Value));
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            _pixels.Items.Remove(_pixels.SelectedItem);
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            _badPixelCorrection.PixelList = _pixels.Items.Cast<IPixel>().ToList();
        }
    }
}
