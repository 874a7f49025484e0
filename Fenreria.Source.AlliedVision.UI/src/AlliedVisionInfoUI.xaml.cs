/*
 * Builds a ribbon bar that shows the pixel scale of the current frame format in micrometres. It
 * reads the scale once in the constructor and never refreshes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.Source.AlliedVision.UI
{
    public partial class AlliedVisionInfoUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        public AlliedVisionInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
      
            if (trunk == null)
                throw new ArgumentException(@"Valid trunk object required to create AlliedVisionInfoUI");

            Visibility = System.Windows.Visibility.Visible;
            var rawDataSource = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
            // If the source is missing or its current frame format is not an IRawFrame, the
            // null-conditional chain yields null and the text is just " µm".
            _pixelScaleXString.Text = (rawDataSource?.CurrentFrameFormat as IRawFrame)?.PixelScaleXum.ToString() + " µm";
            _pixelScaleYString.Text = (rawDataSource?.CurrentFrameFormat as IRawFrame)?.PixelScaleYum.ToString() + " µm";
        }

        public string VisibilityPersistenceString =>
            PleoraPrivileges.INFORMATION.ToString();

        #region IInitialized Members

        /// <summary>
        /// Returns at once, as the constructor fills both fields before returning.
        /// </summary>
        public void InitializeDone() { }

        #endregion
    }
}
