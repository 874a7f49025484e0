using System.Windows;

namespace Fenreria.Source.PGRCamera.UI
{
    using System;
    using System.Windows.Controls;

    using DevComponents.WpfRibbon;
    using TreePattern.Interfaces;
    using Interfaces;
    using Interfaces.DataServer;
    using Interfaces.DataSource;
    using Interfaces.PGRCamera;
    using Interfaces.RawDataSource;

    /// <summary>
    /// The view controller for the PGR camera visibility information.
    /// </summary>
    public partial class PGRInfoVC
        : RibbonBar, IVisibilityPersistence
    {
        /// <summary>
        /// Initializes a new instance of the PGRInfoVC class.
        /// </summary>
        /// <param name="trunk">The core logic trunk associated with this view controller.</param>
        public PGRInfoVC(ICoreLogicTrunk trunk)
        {
            this.InitializeComponent();

            // Checked only after InitializeComponent, so the named text blocks already exist when
            // the constructor gives up on a null trunk.
            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create SPInfoVC");
            }

            var consumer = trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            this.Visibility = Visibility.Visible;

            var rawDataSource = trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource;

            // The raw data source is read as IPGRRawDataSource for every field; the scales are
            // shown once, at construction, and do not follow later changes.
            this._pixelScaleXString.Text = (rawDataSource as IPGRRawDataSource).PixelScaleXum.ToString() + " µm";
            this._pixelScaleYString.Text = (rawDataSource as IPGRRawDataSource).PixelScaleYum.ToString() + " µm";
            this._firmwareVersion.Content = "v: " + (rawDataSource as IPGRRawDataSource).FirmwareVersion;
        }

        /// <summary>
        /// Gets persistence string used for visibility persistence.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get
            {
                // The key under which this panel's shown or hidden state is persisted; it must
                // stay distinct from the trigger panel's key.
                return PGRPrivileges.INFO_PRIVILEGE.ToString();
            }
        }
    }
}
