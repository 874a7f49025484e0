using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGRCamera.UI
{
    /// <summary>
    /// The PGR cameras' user interface, which the main program's data source manager (060) loads for this
    /// source: the trigger and camera information panels, editable while the source is not started. The
    /// commit holds the panels and not this class; it is the PGR2 cameras' one (104) for these panels.
    /// </summary>
    public class PGRCameraUI : AbstractGUI
    {
        private readonly List<UIElement> _panels = new List<UIElement>();
        private readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        private readonly SourceStartStopChangeRouter _router = new SourceStartStopChangeRouter();

        public PGRCameraUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            var startStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            _router.SourceStatusChange += UpdateStatus;
            startStop.AddCallback(_router);
            startStop.EventRefresh(_router);

            _pgrCoreLogicTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            // The panels take the data source's consumer (their error handler) from the camera's trunk.
            _pgrCoreLogicTrunk?.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));
        }

        public override object UICollection
        {
            get
            {
                if (_pgrCoreLogicTrunk == null)
                    throw new CoreLogicException("No Core Logic Object has been set");

                // Built on the first read; later reads return the same panels.
                if (_panels.Count == 0)
                {
                    _panels.Add(new PGRTriggerUI(CoreLogicTrunk));
                    _panels.Add(new PGRInfoVC(_pgrCoreLogicTrunk));
                }

                return _panels;
            }
        }

        public void UpdateStatus(object sender)
        {
            var enabled = (sender as ISourceStartStop).Status != DataSourceStatus.Running;

            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new ThreadStart(() => _panels.ForEach(ui => ui.IsEnabled = enabled)));
        }
    }
}
