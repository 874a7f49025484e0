/*
 * Fills the info panel with the camera's pixel scale and firmware version, read once at
 * construction from the raw data source on the given trunk.
 */
using System;
using System.Windows;

using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGR2.UI
{
    /// <summary>
    /// Interaction logic for PGRInfoVC.xaml
    /// </summary>
    public partial class PGRInfoVC : IVisibilityPersistence
    {

        public PGRInfoVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            if (trunk == null)
                throw new ArgumentException("Valid ICoreLogicTrunk object required to create PGRInfoVC");

            Visibility = Visibility.Visible;
            var rawdata =
                trunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) as
                    IPGRRawDataSource;
            if (rawdata == null)
                throw new ArgumentException("Valid IPGRRawDataSource object required to create PGRInfoVC");

            // SP907 models show twice the reported pixel scale, so 3.75 is shown as 7.5 µm. Other
            // models show the scale as reported.
            var pgr2 = rawdata as IPGR2RawDataSource;
            double pixelScale = rawdata.PixelScaleXum;
            if (pgr2 != null && pgr2.IsSP907)
                pixelScale = pgr2.PixelScaleXum * 2.0;

            // The X scale fills both labels, and the number is formatted with the current thread's
            // culture, so the decimal separator can differ by locale.
            _pixelScaleXString.Text = _pixelScaleYString.Text = pixelScale + " µm";
            _firmwareVersion.Content = "v: " + rawdata.FirmwareVersion;
        }

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString
        {
            get { return PGRPrivileges.INFO_PRIVILEGE.ToString(); }
        }

        #endregion
    }
}
