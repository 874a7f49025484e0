/*
 * Lets the user choose which frame the frame computers process: a buffered frame picked by number
 * in a spin edit, or a named special frame picked from a drop-down menu. The constructor registers
 * callbacks for source start/stop status and frame-buffer events, then asks both sources to
 * refresh so the control starts from current state. Those callbacks marshal work onto the
 * control's dispatcher, which enables menu items, moves the spin edit and locks the controls while
 * the source is running. A flag set while the server writes the spin value stops that write from
 * sending a frame back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

using EvsaLix.Application;

using DevComponents.WpfRibbon;

using Fenreria.Capture.UI.Properties;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Capture.UI
{
	/// <summary>
	/// FrameSelectionUI UI.
	/// </summary>
	[ SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" ) ]
	public partial class FrameSelectionUI : UserControl, IComponentConnector
	{
		private ICoreLogicTrunk _dataSourceTrunk;
		private readonly string _uniqueKey;
		private delegate void UpdateCurrentFrameNumber( int num );
		private delegate void UpdateBufferSize( int totalNumber );
		private delegate void UpdateEnableFrameSelection();
		/// <summary>
		/// Mirrors whether the source status is Running; while true, frame selection controls are
		/// disabled and spin changes do not dispatch frames.
		/// </summary>
		private bool _running;
		/// <summary>
		/// While true, frameSpinEdit_ValueChanged returns early, so values written by the
		/// constructor or SetCurrentFrameNumber are not treated as user selections.
		/// </summary>
		private bool _currentFrameValueChangefiredByServer;
		private ButtonDropDown _ultracalMenuItem;
		private ButtonDropDown _referenceMenuItem;
		private delegate void EnableReference();
		private delegate void EnableUltracal();

		/// <summary>
		/// Initializes UI.
		/// </summary>
		/// <param name="dataSourceTrunk">Plugins DataSourceTrunk.</param>
		public FrameSelectionUI( ICoreLogicTrunk dataSourceTrunk )
		{
			_uniqueKey = Guid.NewGuid().ToString();
			// Kept true through initialization so spin limits and the refreshed current frame do
			// not trigger dispatches; cleared at the end of the constructor.
			_currentFrameValueChangefiredByServer = true;
			Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

			InitializeComponent();
			_dataSourceTrunk = dataSourceTrunk;

			SourceStartStopChangeRouter ssr = new SourceStartStopChangeRouter();
			ssr.SourceStatusChange += UpdateStatus;
			var ss = _dataSourceTrunk.GetInterfaceX( DataSourceInterfaces.START_STOP_SOURCE.ToString() ) as ISourceStartStop;
			// Without status callbacks the control could not lock itself while running, so a
			// failed registration aborts construction.
			if( !ss.AddCallback( ssr ) )
			{
				throw new InvalidOperationException( "FrameSelectionUI unable to register for SourceStatus changes" );
			}

			// Tell them to refresh the current status so we don't need to wait for a status change to initialize ourselves
			ss.EventRefresh( ssr );

			InitializeSpinControl();
			InitializeComboBox();

			var router = new FrameBufferRouter();
			router.FrameServe += UpdateSlider;
			router.BufferSize += UpdateSpinEdit;
			router.UltracalAvailable += EventRouter_UltracalAvailable;
			router.ReferenceAvailable += EventRouter_ReferenceAvailable;

			if( !_dataSourceTrunk.AddCallback( router ) )
			{
				throw new Exception( "FrameSelectionUI unable to register for needed events" );
			}

			(_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as ISupportServerChange).EventRefresh( router );
			_currentFrameValueChangefiredByServer = false;
		}

		/// <summary>
		/// True while the user has Reference selected, so a newly available reference frame is
		/// recomputed immediately.
		/// </summary>
		private bool _displayingRefFrame;

		private void EventRouter_ReferenceAvailable( object sender )
		{
			if( _displayingRefFrame )
			{
				DispatchFrame( ( sender as IFrameBuffer ).GetSpecialFrame( SpecialFrame.Reference.ToString() ) );
			}
			// Menu items belong to the UI thread, so enabling goes through the dispatcher at Send
			// priority.
			Dispatcher.BeginInvoke( DispatcherPriority.Send, new EnableReference( ReferenceEnable ) );
		}

		private void ReferenceEnable()
		{
			// The Reference item is never created for LaserBeamAnalyzer applications, so it can be
			// null here.
			if( _referenceMenuItem != null )
				_referenceMenuItem.IsEnabled = true;
		}

		private void EventRouter_UltracalAvailable( object sender )
		{
			Dispatcher.BeginInvoke( DispatcherPriority.Send, new EnableUltracal( UltracalEnable ) );
		}
		private void UltracalEnable()
		{
			_ultracalMenuItem.IsEnabled = true;
		}

		private void InitializeComboBox()
		{
			List<string> dropDownEntries = FB.GetSpecialFrameList();

			// initialize buffered frame entry
			    ButtonDropDown control = new ButtonDropDown
			    {
			        Role = eButtonRole.Gallery, 
			        IsCheckable = true,
			        Tag = "Buffered Frame",
			        Header = Properties.Resources.bufferedFrameHeader
			    };
			    FrameNameButton.Items.Add( control );
			    control.Click += Control_FrameNameChanged;
			// The buffered entry is added first and checked, making it the initial selection.
			UpdateFrameNameTag( control.Tag.ToString() );

			IApplicationInfo appInfo = _dataSourceTrunk.GetInterface<IApplicationInfo>( Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString() );

			// populate menu with available special frame types
			foreach( string entry in dropDownEntries )
			{
				// Every special frame gets a menu entry except Reference when the application is a
				// LaserBeamAnalyzer.
				if( !( entry == "Reference" && appInfo.ApplicationType == EvsaLix.Application.ApplicationTypes.LaserBeamAnalyzer ) )
				{
					control = new ButtonDropDown
					{
					    Role = eButtonRole.Gallery, 
					    IsCheckable = true,
					    Tag = entry,
					    Header = DeterminMenuItemHeader( entry )
					};
				    FrameNameButton.Items.Add( control );
				    control.Click += Control_FrameNameChanged;
					// Special entries start disabled; only Ultracal and Reference are enabled
					// later, by their availability callbacks.
					control.IsEnabled = false;

					// save copies of the menu items that are conditionally enabled
					if( entry == SpecialFrame.Ultracal.ToString() )
						_ultracalMenuItem = control;
					if( entry == SpecialFrame.Reference.ToString() )
						_referenceMenuItem = control;

				}
			}
			UpdateCurrentSelection( Properties.Resources.bufferedFrameHeader );
		}

		/// <summary>
		/// Maps known special frame names to localized headers; any other name is shown as is.
		/// </summary>
		private string DeterminMenuItemHeader( string name )
		{
			switch( name )
			{
				case "Ultracal" :
					return Properties.Resources.specialFrameUltracal;
				case "Reference" :
					return Properties.Resources.specialFrameReference;
				case "GainCorrect" :
					return Properties.Resources.specialFrameGainCorrect;
				default :
					return name;
			}
		}

		private void InitializeSpinControl()
		{
			frameSpinEdit.Maximum = FB.NumFrames;
			frameSpinEdit.Minimum = 1;
			// Stepping past Maximum wraps to Minimum (and back), over the range 1 to the buffer's
			// frame count.
			frameSpinEdit.RolloverChange = true;
		}

		private void DispatchFrame( IFrame frame )
		{
			MFC.ComputeFrame( frame );
		}
		private bool _processed = true;

		private void Control_FrameNameChanged( object sender, RoutedEventArgs args )
		{
			// Tag holds the untranslated frame key used for lookups, while Header holds the
			// localized text.
			string frameName = ( sender as ButtonDropDown ).Tag.ToString();
			UpdateFrameNameTag( frameName );
			_displayingRefFrame = frameName == "Reference";
			if( frameName == "Buffered Frame" )
			{
				DispatchFrame( FB.GetFrame( ( int )frameSpinEdit.Value ) );
			}
			else
			{
				DispatchFrame( FB.GetSpecialFrame( frameName ) );
			}
		}

		private void UpdateFrameNameTag( string frameName )
		{
			FrameNameButton.Tag = frameName;
			UpdateCurrentSelection( frameName );
			foreach( ButtonDropDown button in FrameNameButton.Items )
			{
				// Exactly the item whose Tag matches is checked, giving radio-style behaviour
				// among checkable items.
				button.IsChecked = button.Tag.ToString() == frameName;
			}
		}
		private void UpdateCurrentSelection( string frameName )
		{
			// Example: "Buffered Frame" becomes "Buffered frame", the button header becomes "B"
			// and the tip reads "Buffered frame " plus the isSelected text; special frames show
			// their raw tag such as "Ultracal".
			if( frameName == "Buffered Frame" )
			{
				frameName = "Buffered frame";
			}
			FrameNameButton.Header = frameName[ 0 ].ToString();
			FrameSelectionTip.Content = frameName + " " + Properties.Resources.isSelected;
		}

		/// <summary>
		/// Starts signaled so the first request dispatches at once; each WaitOne consumes the
		/// signal until the worker sets it again.
		/// </summary>
		private readonly AutoResetEvent _frameDispatched = new AutoResetEvent( true );

		/// <summary>
		/// Coalesces rapid spin changes: if a dispatch is still busy after 10 ms, the request only
		/// sets _processed to false. When the worker finishes, it sees that flag and re-runs this
		/// method on the UI thread, which reads the spin edit's latest value, so intermediate
		/// values are skipped.
		/// </summary>
		private void selectBufferedFrame( object sender, RoutedEventArgs args )
		{
			int val = ( int )frameSpinEdit.Value;

			if( !_frameDispatched.WaitOne( 10 ) )
			{
				_processed = false;
			}
			else
			{
				new Thread( new ThreadStart( () =>
				{
				// Reset before computing so only requests arriving during this dispatch cause a
				// follow-up.
				_processed = true;
				DispatchFrame( FB.GetFrame( val ) );
				// Signal before checking _processed so the follow-up call can acquire the event.
				_frameDispatched.Set();
					if( !_processed )
					{
					frameSpinEdit.Dispatcher.BeginInvoke( new ThreadStart( () => selectBufferedFrame( null, null ) ) );
					}
				}
				) ).Start();
			}
		}


		private void frameSpinEdit_ValueChanged( object sender, RoutedPropertyChangedEventArgs<decimal> args )
		{
			if( _currentFrameValueChangefiredByServer )
			{
				return;
			}
			// Any user change to the frame number switches the selection back to the buffered
			// frame.
			UpdateFrameNameTag( "Buffered Frame" );
			if( !_running )
			{
				selectBufferedFrame( null, null );
			}
		}

		/// <summary>
		/// Updates UI with the current Status (Running or Stopped).
		/// </summary>
		public void UpdateStatus( object sender )
		{
			// Runs on the UI thread at Render priority; when the source starts, the selection is
			// forced back to the buffered frame and reference tracking stops.
			Dispatcher.BeginInvoke( DispatcherPriority.Render, new ThreadStart( () =>
			                                                                   {
			                                                                   _running = ( sender as ISourceStartStop ).Status == DataSourceStatus.Running;
			                                                                   if( _running )
			                                                                   {
			                                                                   	UpdateFrameNameTag( "Buffered Frame" );
			                                                                   	_displayingRefFrame = false;
			                                                                   }
			                                                                   frameSlider.IsEnabled = !_running;
			                                                                   frameSpinEdit.IsEnabled = !_running;
			                                                                   FrameNameButton.IsEnabled = !_running;
			                                                                   }
				) );
		}

		private void UpdateSlider( object sender )
		{
			// The frame number is read on the calling thread and passed as the delegate argument,
			// then applied on the UI thread.
			Dispatcher.BeginInvoke( DispatcherPriority.Send,
			                        new UpdateCurrentFrameNumber( SetCurrentFrameNumber ), ( sender as IFrameBuffer ).CurrentFrameNum );
		}

		private void SetCurrentFrameNumber( int slot )
		{
			// The flag brackets the assignment so the ValueChanged handler it raises returns
			// without dispatching a frame.
			_currentFrameValueChangefiredByServer = true;
			frameSpinEdit.Value = slot;
			_currentFrameValueChangefiredByServer = false;
		}

		private void UpdateSpinEdit( object sender )
		{
			Dispatcher.BeginInvoke( DispatcherPriority.Send,
			                        new UpdateBufferSize( SetNewSize ),
			                        ( sender as IFrameBuffer ).NumFrames );
		}

		private void SetNewSize( int size )
		{
			// Keeps the spin range in step with the buffer's frame count reported by the server.
			frameSpinEdit.Maximum = size;
		}

		private IFrameBuffer FB
		{
			get
			{
				// Resolved from the trunk on every access instead of being cached.
				return (IFrameBuffer)_dataSourceTrunk.GetInterfaceX( DataSourceInterfaces.FRAMEBUFFER.ToString() );
			}
		}

		private IManageFrameComputers MFC
		{
			get
			{
				return ( IManageFrameComputers )_dataSourceTrunk.GetInterfaceX( DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString() );
			}
		}

	}
}
