/*
 * Shows the camera's horizontal and vertical pixel scale in micrometres and its firmware version.
 * These values are read once in the constructor from the Pyrocam III raw data source, fetched from
 * the given trunk. Errors while reading them go to the consumer's error handler instead of leaving
 * the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.III.UI
{
    public partial class PyrocamIIICameraInfoUI : IVisibilityPersistence
    {
        #region Member Variables
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        // ICoreLogicTrunk interface
        private ICoreLogicTrunk _pyrocamIIICoreLogicTrunk;

        // IConsumer
        private IConsumer _consumer;
        #endregion

        // IPyrocamIIIRawDataSource
        private IPyrocamIIIRawDataSource _pyrocamIIIRawDataSource;
          
        #region Constructor / Destructor
        public PyrocamIIICameraInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _pyrocamIIICoreLogicTrunk = trunk;

            // Fetched with as and used only to report read errors in the catch blocks below.
            _consumer = _pyrocamIIICoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            _pyrocamIIIRawDataSource = _pyrocamIIICoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPyrocamIIIRawDataSource;
            if (_pyrocamIIIRawDataSource == null)
            {
                throw new NullReferenceException("PyrocamIIITriggerMethodUI::PyrocamIIITriggerMethodUI() - IPyrocamIIIRawDataSource is null");
            }

            // If either scale value fails to read, the error is reported and the constructor
            // returns early, leaving the firmware label unset. A firmware failure alone leaves the
            // scale texts in place.
            try
            {
                _pixelScaleXString.Text = _pyrocamIIIRawDataSource.PixelScaleXum + " µm";
                _pixelScaleYString.Text = _pyrocamIIIRawDataSource.PixelScaleYum + " µm";
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
            try
            {
                // The label shows "v: " followed by the version text.
                _firmwareVersion.Content = "v: " + _pyrocamIIIRawDataSource.FirmwareVersion;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }
        #endregion

        public string VisibilityPersistenceString => PyrocamIIIPrivileges.CAMERAINFO_PRIVILEGE.ToString();
    }
}
