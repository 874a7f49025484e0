/*
 * Builds the Pyrocam IV ribbon panels and enables or disables them as the data source starts,
 * stops or pauses. The constructor subscribes UpdateStatus to start/stop changes and asks for the
 * current status at once. It also copies the consumer into the raw data source trunk, where panels
 * such as PyrocamIVTriggerMethodUI look it up, and sets the thread culture. UICollection creates
 * the six panels on first access and returns the same list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Fenreria.Source.Pleora;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared.UI;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.TreePattern.Interfaces;
using System.Globalization;

namespace Fenreria.Source.Pyrocam.IV.UI
{
	public class PyrocamIVUI : AbstractGUI
	{
		private readonly List<UIElement> _panels;
		private readonly ICoreLogicTrunk _pyrocamIVCoreLogicTrunk;
		private readonly SourceStartStopChangeRouter _router;
		public PyrocamIVUI(ICoreLogicTrunk trunk) : base(trunk)
		{
			ISourceStartStop sourcestartstop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;

			if(_router !=  null)
			{
				sourcestartstop.RemoveCallback(_router);
			}
			_router = new SourceStartStopChangeRouter();
			_router.SourceStatusChange += UpdateStatus;
			sourcestartstop.AddCallback(_router);
			sourcestartstop.EventRefresh(_router);
			_pyrocamIVCoreLogicTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;

            // The panels get the outer trunk, then fetch the raw trunk from it and the consumer
            // from that raw trunk, so the consumer must be registered before UICollection is read.
            _pyrocamIVCoreLogicTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));
			_panels = new List<UIElement>();
			// Set the global culture
			CultureInfo ci = SPGlobalization.GetGlobalization().GetCulture;
			// The culture is set only on the thread that runs this constructor.
			System.Threading.Thread.CurrentThread.CurrentCulture = ci;
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;  
		}
		public override Object UICollection
		{
			get
			{
				// Once filled, the cached list is returned as is; a missing raw trunk throws only
				// on the first build.
				if(_panels.Count != 0)
				{
					return _panels;
				}
				if(_pyrocamIVCoreLogicTrunk == null)
				{
					throw new CoreLogicException("No Core Logic Object has been set");
				}
				_panels.Add(new PyrocamIVTriggerMethodUI(CoreLogicTrunk));
				_panels.Add(new PyrocamIVEGBUI(CoreLogicTrunk));
				_panels.Add(new PyrocamIVCaptureUI(CoreLogicTrunk));
				_panels.Add(new BadPixCorrectionUI(CoreLogicTrunk));
				_panels.Add(new GainCorrectionUI(CoreLogicTrunk));
				_panels.Add(new PyrocamIVCameraInfoUI(CoreLogicTrunk));
				return _panels;
			}
		}
		public void UpdateStatus(Object sender)
		{
			// Only Paused disables the panels; every other status enables them, and nothing is
			// dispatched when there is no WPF Application.
			bool enabled = !((sender as ISourceStartStop).Status == DataSourceStatus.Paused);
			if(Application.Current != null)
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(delegate()
				{
					_panels.ForEach(delegate(UIElement ui)
					{
						ui.IsEnabled = enabled;
					});
				}));
			}
		}
	}
}
