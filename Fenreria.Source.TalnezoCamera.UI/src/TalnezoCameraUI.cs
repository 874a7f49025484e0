/*
 * Builds the camera control ribbon for a Talnezo source and keeps its panels enabled only while
 * the source is paused. The constructor hooks a start/stop router into the source and resolves the
 * raw-data trunk. It copies the consumer interface onto that trunk and sets the thread culture.
 * UICollection builds the panel list lazily on its first read, choosing panels by camera type.
 * UpdateStatus, fed by the start/stop router, marshals the enabled state onto the WPF dispatcher
 * for the panels in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Threading;
using Fenreria.TreePattern.Interfaces;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;

using Fenreria.Shared.UI;
using Fenreria.Shared;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.Source.TalnezoCamera.UI
{
    public class TalnezoCameraUI : AbstractGUI
    {
        #region Members
        private readonly List<UIElement> _panels;
        private readonly ICoreLogicTrunk _xenTrunk;
        /// <summary>
        /// Static, so the router is shared by every TalnezoCameraUI instance; only the most
        /// recently constructed instance's router stays registered with the source.
        /// </summary>
        private static SourceStartStopChangeRouter __router;
        private string _uniqueKey;
        #endregion

        #region Constructors
        public TalnezoCameraUI(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();

            // Enable or disable the ribbon.
            var ss = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;

            // The router left by an earlier instance is removed before a new one is added, so the
            // source stops calling UpdateStatus on the old UI.
            if(null != __router)
                ss.RemoveCallback(__router);

            __router = new SourceStartStopChangeRouter();
            __router.SourceStatusChange += UpdateStatus;
            ss.AddCallback(__router);
            // This line makes sure our current state is sent so we don't need to query it. 
            ss.EventRefresh(__router);

                    // Panels resolve this raw-data trunk themselves. The consumer added to it on
                    // the next line is what they fetch to report errors through CoreErrorHandler.
                    _xenTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;

                    // Adding Consumer interface
                    _xenTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));

                    _panels = new List<UIElement>();

                    // Handling globalization
                    CultureInfo cinfo = SPGlobalization.GetGlobalization().GetCulture;
                    // The culture is applied to the thread running this constructor only.
                    Thread.CurrentThread.CurrentCulture = cinfo;
                    Thread.CurrentThread.CurrentUICulture = cinfo; 
        }
        #endregion

        #region Properties
        #region AbstractGUILogic ( Override )
        public override object UICollection
        {
            get
            {
                // The list is built only when the list is empty, so later reads return the same
                // list. When the camera type is rejected, nothing is added and the next read tries
                // again.
                if (_panels.Count == 0)
                {
                    if (null == _xenTrunk)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    // Getting Talnezo camera interface
                    ITalnezoCam xenCam = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.XENETH_INTERFACE.ToString()) as ITalnezoCam;

                    // Default and Ninox640 get seven panels. USB gets five, leaving out cooling
                    // and trigger. Any other type throws, so no ribbon is produced for it.
                    switch (xenCam.CameraType)
                    {
                        case TalnezoCameraType.Default:
                        case TalnezoCameraType.Ninox640:
                            _panels.Add(new TalnezoFrameFormatSelectUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoEGBUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoCoolingUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoCorrectionUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoTriggerUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoCaptureUI(CoreLogicTrunk));
                            // The info panel receives the raw-data trunk directly, while the other
                            // panels get CoreLogicTrunk and look the raw-data trunk up themselves.
                            _panels.Add(new TalnezoInfoUI(_xenTrunk));
                            break;
                        case TalnezoCameraType.USB:
                            _panels.Add(new TalnezoFrameFormatSelectUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoEGBUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoCorrectionUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoCaptureUI(CoreLogicTrunk));
                            _panels.Add(new TalnezoInfoUI(_xenTrunk));
                            break;
                        default:
                            throw new CoreLogicException("Unsupported Talnezo camera type detected during camera control loading!");
                    }
                    
                }
                return _panels;
            }
        }
        #endregion
        #endregion

        public void UpdateStatus(object sender)
        {
            var ss = sender as ISourceStartStop;

            // Panels are enabled only in the Paused state; every other status disables them.
            bool enabled = (ss.Status == DataSourceStatus.Paused);

            // When there is no WPF Application object, the update is skipped entirely.
            if (null != System.Windows.Application.Current)
            { 
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
                {
                    // Disable any controls that should not be fidgety while the camera is running. 
                    _panels.ForEach(ui => { ui.IsEnabled = enabled; });
                }));
            }
        }
    }
}
