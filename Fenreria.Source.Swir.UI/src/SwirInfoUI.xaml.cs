/*
 * Ribbon bar that shows the pixel pitch of the current frame format in micrometres, read once when
 * constructed; it subscribes to nothing, so later format changes are not shown.
 */
using System;

using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir.UI
{
    public partial class SwirInfoUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Constructors (1) 

        public SwirInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            // Checked after InitializeComponent, so the XAML is loaded before a null trunk aborts
            // construction.
            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create AlliedVisionInfoUI");

            }

            Visibility = System.Windows.Visibility.Visible;

            var rawDataSource = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;

            // If the raw data source is missing or its format is not an IRawFrame, the
            // null-conditionals yield null and the text is just " µm".
            _pixelScaleXString.Text = (rawDataSource?.CurrentFrameFormat as IRawFrame)?.PixelScaleXum + " µm";
            _pixelScaleYString.Text = (rawDataSource?.CurrentFrameFormat as IRawFrame)?.PixelScaleYum + " µm";
        }
        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Nothing here is loaded asynchronously, so there is nothing to wait for.
        /// </summary>
        public void InitializeDone()
        {
            // do nothing
        }

        public string VisibilityPersistenceString => PleoraPrivileges.INFORMATION.ToString();

        #endregion Properties
    }
}
