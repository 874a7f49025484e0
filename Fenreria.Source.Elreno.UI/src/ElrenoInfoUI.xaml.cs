/*
 * Shows the current frame format's X and Y pixel scale in micrometres and the camera's firmware
 * version, all read once in the constructor from the raw data source; nothing is updated
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno.UI
{
    /// <summary>
    /// Interaction logic for ElrenoInfoUI.xaml
    /// </summary>
    public partial class ElrenoInfoUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        public ElrenoInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            var rds = (IRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            if (rds == null) throw new InvalidOperationException(GetType().Name+" was unable to get the raw data source");

            // A direct cast, so a current format that is not an IRawFrame throws
            // InvalidCastException.
            var fr = (IRawFrame) rds.CurrentFrameFormat;
            _pixelScaleXString.Text = (fr.PixelScaleXum).ToString() + " µm";
            _pixelScaleYString.Text = (fr.PixelScaleYum).ToString() + " µm";

            _firmwareVersion.Content = (rds as IPleoraRawDataSource).FirmwareVersion;
        }

        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// Unused for now
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return PleoraPrivileges.INFORMATION.ToString(); }
        }

        #endregion

        /// <summary>
        /// Returns at once; no asynchronous update is awaited.
        /// </summary>
        public void InitializeDone()
        {
            
        }
    }
}
