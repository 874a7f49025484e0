/*
 * Read-only information panel that shows the pixel scale along X and Y in micrometres and the
 * firmware version. It is filled once in the constructor from the trunk's raw data source. No
 * callback is registered, so the values shown do not change afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.UI
{
    /// <summary>
    /// Interaction logic for VimbaInfoUI
    /// </summary>
    public partial class VimbaInfoUI : IVisibilityPersistence, IInitialized
    {
        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString => PleoraPrivileges.INFORMATION.ToString();

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // ignore, i'm always done
        }

        #endregion

        public VimbaInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            // The trunk is checked only after InitializeComponent; a null trunk throws
            // ArgumentException.
            if (trunk == null)
            {
                throw new System.ArgumentException("Valid trunk object required to create VimbaInfoUI");
            }

            Visibility = Visibility.Visible;

            var rawDataSource = trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IVimbaRawDataSource;

            // The current frame format is cast directly to IRawFrame, which throws
            // InvalidCastException if it does not implement that interface.
            var fmt = (IRawFrame)rawDataSource.CurrentFrameFormat;

            // The scale is formatted with the default ToString and " µm" is appended, so 3.45
            // shows as "3.45 µm", with a culture-dependent decimal separator.
            _pixelScaleXString.Text = fmt.PixelScaleXum + " µm";
            _pixelScaleYString.Text = fmt.PixelScaleYum + " µm";
            _firmwareVersion.Content = rawDataSource.FirmwareVersion;
        }
    }
}
