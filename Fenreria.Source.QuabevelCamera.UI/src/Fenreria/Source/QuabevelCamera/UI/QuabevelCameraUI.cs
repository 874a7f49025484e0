/*
 * Entry point that sets up the camera source's ribbon panels and keeps them disabled while the
 * source records. The constructor hooks a start/stop status router, shares the source-select
 * interface with the raw data trunk, and applies the configured culture to the constructing
 * thread. UICollection later builds the panels on first request.
 */
#region Includes

using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System.Windows;

#endregion Includes

namespace Fenreria.Source.QuabevelCamera.UI
{
	public class QuabevelCameraUI : AbstractGUI
	{
		#region Member variables

		/// <summary>
		/// Static, so it outlives an instance; a new instance first removes the previous router
		/// from the start/stop interface before registering its own.
		/// </summary>
		private static SourceStartStopChangeRouter _router;
		private readonly ICoreLogicTrunk _lucamTrunk;
		private readonly List<UIElement> _panels;

		#endregion Member variables

		#region Constructor
		public QuabevelCameraUI( ICoreLogicTrunk trunk ) : base( trunk )
		{
			var sss = (ISourceStartStop)trunk.GetInterfaceX( DataSourceInterfaces.START_STOP_SOURCE.ToString() );

			if ( _router != null )
				sss.RemoveCallback( _router );
			_router = new SourceStartStopChangeRouter();
			_router.SourceStatusChange += UpdateStatus;
			sss.AddCallback( _router );
			// The refresh delivers the current status right away through UpdateStatus.
			sss.EventRefresh( _router );

			_lucamTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString() );
			// Hands the raw data trunk the same SOURCE_SELECT_CONNECT object that the outer trunk
			// holds.
			_lucamTrunk.AddInterfaceX( DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), trunk.GetInterfaceX( DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString() ) );

			_panels = new List<UIElement>();

			SPGlobalization myManager = SPGlobalization.GetGlobalization();
			CultureInfo culture = myManager.GetCulture;
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
		}
		#endregion Constructor
		public override object UICollection
		{
			get
			{
				// The list is built once; later calls return the same list of five panels.
				if ( _panels.Count > 0 )
					return _panels;

				if ( null == _lucamTrunk )
					throw new CoreLogicException( "No CoreLogicTrunk has been set for QuabevelCameraUI" );

				_panels.Add(new QuabevelEGBUI(CoreLogicTrunk));
				_panels.Add(new QuabevelCaptureUI(CoreLogicTrunk));
				_panels.Add(new QuabevelTriggerUI(CoreLogicTrunk));
				_panels.Add(new QuabevelInfoUI(CoreLogicTrunk));
				_panels.Add(new BloomingCorrectionUI(CoreLogicTrunk));
				return _panels;
			}
		}

		public void UpdateStatus( object sender )
		{
			// Only Recording disables the panels; any other status enables them.
			var enable = !((sender as ISourceStartStop).Status == DataSourceStatus.Recording);
			if ( Application.Current == null )
				return;
			Application.Current.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(
				delegate
				{
					_panels.ForEach(ui => ui.IsEnabled = enable);

				} ) );
		}
	}
}
