/*
 * A ribbon bar that edits the beam angle, intensity scale and X/Y beam widths of the IBeamMaker
 * held by the core logic trunk, and shows or hides itself to follow the core's BeamSizeOn flag,
 * sending its own visibility changes back. The constructor loads ranges and current values,
 * attaches handlers to three routers, registers the routers with the trunk and asks it to refresh
 * them. Core notifications read the new value on the calling thread. They then marshal the control
 * update to the GUI thread with a per-control flag raised so the user handlers don't echo it back,
 * and signal a ManualResetEvent that InitializeDone waits on. User edits go the other way: they
 * convert degrees and percentages back, write to IBeamMaker and pass errors to the consumer's
 * CoreErrorHandler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.TreePattern.Interfaces;
using Fenreria.TreePattern;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.BeamMaker;
using System.Threading;




namespace Fenreria.Source.BeamMaker.UI 
{
    // Interaction logic for BeamSize.xaml
    public partial class BeamSizeVC : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Private fields 
        /// <summary>
        /// Remains null until the constructor assigns it after InitializeComponent. The user and
        /// visibility handlers and both range setters return early on null, so change events raised
        /// while the XAML loads are ignored.
        /// </summary>
        private ICoreLogicTrunk _bmTrunk;
        /// <summary>
        /// All three routers use the client name "BeamSizeVC"; each is registered with the trunk
        /// only after its handlers are attached in the constructor.
        /// </summary>
        private BMBeamMakerRouter _BeamMakerRouter = new BMBeamMakerRouter("BeamSizeVC");
        private RawDataSourceRouter _rdsRouter = new RawDataSourceRouter("BeamSizeVC");
        private BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter("BeamSizeVC");
        private IConsumer _consumer;
        /// <summary>
        /// Each FiredByServer flag is true only while code on the GUI thread writes the matching
        /// control. The matching user handler then returns at once, so a value that came from the
        /// core is not written back to it.
        /// </summary>
        private bool _beamAngleChangeFiredByServer;
        private bool _intensityChangeFiredByServer;
        private bool _beamSizeXChangeFiredByServer;
        private bool _beamSizeYChangeFiredByServer;
        private bool _visibilityFiredByServer;
         
        /// <summary>
        /// Created unsignaled and never reset; each is set the first time its notification has been
        /// applied on the GUI thread, and InitializeDone waits on all nine.
        /// </summary>
        private ManualResetEvent _beamSizeOnEvent     = new ManualResetEvent( false );
        private ManualResetEvent _intensityEvent      = new ManualResetEvent( false );
        private ManualResetEvent _beamAngleEvent      = new ManualResetEvent( false );
        private ManualResetEvent _beamSizeXEvent      = new ManualResetEvent( false );
        private ManualResetEvent _beamSizeYEvent      = new ManualResetEvent( false ); 
        private ManualResetEvent _pixelScaleXEvent    = new ManualResetEvent( false );
        private ManualResetEvent _pixelScaleYEvent    = new ManualResetEvent( false );
        private ManualResetEvent _beamTypeEvent       = new ManualResetEvent( false ); 
        private ManualResetEvent _frameFormatEvent    = new ManualResetEvent( false );

        #endregion private fields

        public BeamSizeVC( ICoreLogicTrunk trunk )
        {
            InitializeComponent(); 
             // If a valid trunk object has not been passed in, throw an exception
            if( trunk == null )
            {
                // The trunk is checked after InitializeComponent, so a null trunk throws only once
                // the XAML has loaded.
                throw new ArgumentException( "Valid trunk object required to create FrameFormatSelectVC" );
            } 
             // Store the core logic trunk object (contains interface and callback pattern information)
            _bmTrunk = trunk;
             // Store a reference to the IConsumer interface contained in the trunk.
            _consumer = _bmTrunk.GetInterfaceX( DataSourceInterfaces.CONSUMER.ToString() ) as IConsumer; 

            // By default we configure the beam size to be turned off.
            Visibility = Visibility.Collapsed;

            // Attached after the default Collapsed is set, so that default is not sent to the core
            // as BeamSizeOn = false.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler( BeamSizeVC_IsVisibleChanged );

            IBeamMaker iBeamMaker = (IBeamMaker) _bmTrunk.GetInterfaceX( BeamMakerInterfaces.BEAMMAKER.ToString() );

            double minIntensityScale;
            double maxIntensityScale;
            double defIntensityScale;
            double minBeamAngle;
            double defBeamAngle;
            double maxBeamAngle;

            iBeamMaker.GetBeamIntensityScaleRange( out minIntensityScale, out maxIntensityScale, out defIntensityScale );
            iBeamMaker.GetBeamAngleRange( out minBeamAngle, out maxBeamAngle, out defBeamAngle );

            // The core works in radians and the spin edit in degrees, so x * 360 / (2π) converts
            // between them. The limits get one extra degree on each side, so a range of 0 to π
            // shows as -1 to 181. The flag keeps spinEditAngle_ValueChanged from sending these
            // assignments back.
            _beamAngleChangeFiredByServer = true;
            spinEditAngle.Minimum = (decimal) (minBeamAngle* 360.0 / (2*Math.PI) - 1.0);
            spinEditAngle.Maximum = (decimal) (maxBeamAngle* 360.0 / (2*Math.PI) + 1.0);
            spinEditAngle.Value = (decimal) (iBeamMaker.BeamAngle * 360.0 / (2 * Math.PI));
            spinEditAngle.Change = 1M; 
            _beamAngleChangeFiredByServer = false;

            _intensityChangeFiredByServer = true;
            // Intensity scale is shown as a percentage, so a scale range of 0 to 2 becomes 0 to
            // 200 and a current scale of 0.5 shows as 50.
            spinEditIntensity.Minimum = (decimal) ( minIntensityScale * 100.0 );
            spinEditIntensity.Maximum = (decimal) ( maxIntensityScale * 100.0 );
            spinEditIntensity.Value   = (decimal) ( iBeamMaker.BeamIntensityScale * 100.0 );
            spinEditIntensity.Change = 1M; 
            _intensityChangeFiredByServer = false;

            // Width limits and values are read through the trunk's IBeamMaker inside these
            // helpers, the same path later notifications use.
            SetMinMaxXRange();
            SetMinMaxYRange(); 

             // Add event handlers for the BMBeamMakerAccessRouter class.
            _accessRouter.BeamSizeOnChange += new Interfaces.Events.Void_Object( _accessRouter_BeamSizeOnChange );
            
             // Add event handlers for the BMBeamMakerRouter class. 
            _BeamMakerRouter.BeamIntensityScaleChange += new Interfaces.Events.Void_Object(_BeamMakerRouter_IntensityChanged);  
            _BeamMakerRouter.BeamAngleChange          += new Interfaces.Events.Void_Object(_BeamMakerRouter_BeamAngleChange); 
            _BeamMakerRouter.BeamWidthXChange         += new Interfaces.Events.Void_Object(_BeamMakerRouter_BeamSizeXChanged);
            _BeamMakerRouter.BeamWidthYChange         += new Interfaces.Events.Void_Object(_BeamMakerRouter_BeamSizeYChanged);
            _BeamMakerRouter.PixelScaleXChange        += new Interfaces.Events.Void_Object(_BeamMakerRouter_PixelScaleXChange);
            _BeamMakerRouter.PixelScaleYChange        += new Interfaces.Events.Void_Object(_BeamMakerRouter_PixelScaleYChange);
            _BeamMakerRouter.BeamTypeChange           += new Interfaces.Events.Void_Object(_BeamMakerRouter_BeamTypeChange);

             // Add event handlers for the RawDataSource router class.
            _rdsRouter.FrameFormatChange +=new Interfaces.Events.Void_Object(_rdsRouter_FrameFormatChange);

             // Initialize this class with the current values as the core logic initialization may have succeeded before
             // the callbacks were registered.
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_IntensityChanged );
            // BeamSelectedChange is wired to every IBeamMaker handler, so a single beam selection
            // refreshes all displayed values. The handlers that test their sender throw unless it
            // is an IBeamMaker.
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_BeamAngleChange );
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_BeamSizeXChanged );
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_BeamSizeYChanged );
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_PixelScaleXChange );
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_PixelScaleYChange );
            _BeamMakerRouter.BeamSelectedChange += new Interfaces.Events.Void_Object( _BeamMakerRouter_BeamTypeChange );

            // Registration follows the handler wiring, so any notification the trunk sends to
            // these routers already finds its subscribers.
            _bmTrunk.AddCallback( _accessRouter ); 
            _bmTrunk.AddCallback( _BeamMakerRouter );
            _bmTrunk.AddCallback( _rdsRouter );

            // Requested only after all three routers are registered, so whatever the trunk sends
            // back reaches handlers that are already attached.
            _bmTrunk.EventRefresh( _accessRouter ); 
            _bmTrunk.EventRefresh( _BeamMakerRouter ); 
            _bmTrunk.EventRefresh( _rdsRouter ); 
        } 

        /// <summary>
        /// Runs on the thread that raised the notification and reads BeamType there. A read failure
        /// goes to CoreErrorHandler and the method stops; otherwise the control update is queued to
        /// the GUI thread. A sender that is not an IBeamMaker throws before the try, so that
        /// exception reaches the caller.
        /// </summary>
        private void _BeamMakerRouter_BeamTypeChange(object sender)
        {
            if (!(sender is IBeamMaker))
            {
                throw new ArgumentException("IBeamMaker Expected!");
            }

            //Possibly Called by server queued event therefore use try/catchs 
            GeneratorType generatorType;        
            try
            {
                generatorType = (sender as IBeamMaker).BeamType;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {

                    // The Y width spin edit is disabled only for GeneratorType.Array; every other
                    // type enables it again.
                    spinEditBeamSizeY.IsEnabled = (generatorType != GeneratorType.Array);
                    _beamTypeEvent.Set();
                }));
        }


        /// <summary>
        /// Ignores the sender and re-reads the X width range and value on the GUI thread, so a
        /// pixel scale change and a beam selection both end in a full reload of spinEditBeamSizeX.
        /// </summary>
        private void _BeamMakerRouter_PixelScaleXChange(object sender)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    SetMinMaxXRange();
                    _pixelScaleXEvent.Set();
                }));
        }

        private void _BeamMakerRouter_PixelScaleYChange(object sender)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    SetMinMaxYRange();
                    _pixelScaleYEvent.Set();
                }));
        }

        /// <summary>
        /// A frame format change reloads both width axes, X first, before signalling
        /// _frameFormatEvent.
        /// </summary>
        void _rdsRouter_FrameFormatChange(object sender)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    SetMinMaxXRange();
                    SetMinMaxYRange();
                    _frameFormatEvent.Set();
                }));
        }

        /// <summary>
        /// Reads the X width range and current width from the trunk's IBeamMaker, then writes
        /// Minimum, Maximum, Value and a step of 1 with the flag set. If any read throws, the error
        /// goes to CoreErrorHandler and the spin edit keeps its old settings. Every caller shown
        /// runs on the GUI thread, either the constructor or a dispatcher delegate.
        /// </summary>
        private void SetMinMaxXRange()
        {
            //Check For Initialized
            if (_bmTrunk == null)
            {
                return;
            }

            double minBeamSizeX;
            double defBeamSizeX;
            double maxBeamSizeX;
            double beamSizeX;

            //Possibly Called by server queued event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());

                iBeamMaker.GetBeamWidthXRange(out minBeamSizeX, out maxBeamSizeX, out defBeamSizeX);
                beamSizeX = iBeamMaker.BeamWidthX;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // Minimum and Maximum are written before Value, so the value is assigned once the new
            // limits are already in place.
            _beamSizeXChangeFiredByServer = true;
            spinEditBeamSizeX.Minimum = (decimal)minBeamSizeX;
            spinEditBeamSizeX.Maximum = (decimal)maxBeamSizeX;
            spinEditBeamSizeX.Value = (decimal)beamSizeX;
            spinEditBeamSizeX.Change = 1M;
            _beamSizeXChangeFiredByServer = false;
        }

        /// <summary>
        /// Same steps as SetMinMaxXRange, for the Y axis and spinEditBeamSizeY.
        /// </summary>
        private void SetMinMaxYRange()
        {
            //Check For Initialized
            if (_bmTrunk == null) 
            {
                return;
            }

            double minBeamSizeY;
            double defBeamSizeY;
            double maxBeamSizeY;
            double beamSizeY;

            //Possibly Called by server queued event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());
                iBeamMaker.GetBeamWidthYRange(out minBeamSizeY, out maxBeamSizeY, out defBeamSizeY);
                beamSizeY = iBeamMaker.BeamWidthY;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            _beamSizeYChangeFiredByServer = true;
            spinEditBeamSizeY.Minimum = (decimal)minBeamSizeY;
            spinEditBeamSizeY.Maximum = (decimal)maxBeamSizeY;
            spinEditBeamSizeY.Value = (decimal)beamSizeY;
            spinEditBeamSizeY.Change = 1M;
            _beamSizeYChangeFiredByServer = false;
        }

        /// <summary>
        /// Reads BeamSizeOn on the notifying thread, then on the GUI thread shows the bar when it
        /// is true and collapses it when false. The flag keeps BeamSizeVC_IsVisibleChanged from
        /// sending the change back to the core.
        /// </summary>
        void _accessRouter_BeamSizeOnChange(object sender)
        {
            if (!(sender is IBeamMakerAccess))
            {
                throw new ArgumentException("IBeamMakerAccess Expected!");
            }

            //Possibly Called by server queued event therefore use try/catchs 
            bool beamSizeOn;
            try
            {
                beamSizeOn = (sender as IBeamMakerAccess).BeamSizeOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    _visibilityFiredByServer = true;
                    if (beamSizeOn == true)
                    {
                        Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Visibility = Visibility.Collapsed;
                    }
                    _visibilityFiredByServer = false;

                    // Set only after the visibility was applied, so this event does not release
                    // InitializeDone before the bar reflects the core's setting.
                    _beamSizeOnEvent.Set(); 
                }));

        } // End of _accessRouter_BeamSizeOnChange

        /// <summary>
        /// Pushes a local visibility change to the core as BeamSizeOn. The value is read on the GUI
        /// thread, and the remote write runs on a new thread for each change so the GUI thread is
        /// not held by it. Remoting and socket exceptions are dropped without a report; any other
        /// exception goes to CoreErrorHandler.
        /// </summary>
        void BeamSizeVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_visibilityFiredByServer == true)
            {
                return;
            }

            if (_bmTrunk == null) // Not Initialized
            {
                return;
            }

            // Read the visibility on the GUI thread before handing it to the worker thread.
            bool beamSizeVisible = (Visibility == System.Windows.Visibility.Visible);

            // Uses the control's own Visibility, not IsVisible, so if only an ancestor's
            // visibility changed, the unchanged own setting is sent again.
            System.Threading.Thread beamSizeON = new System.Threading.Thread(new System.Threading.ThreadStart(delegate()
            {

                try
                {
                    IBeamMakerAccess iBeamMakerAccess = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
                    
                    // Turn BeamSize on or off based on whether or not this control's visibility is on or off.
                    if (beamSizeVisible)
                    {
                        iBeamMakerAccess.BeamSizeOn = true;
                    }
                    else
                    {
                        iBeamMakerAccess.BeamSizeOn = false;
                    }
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                }

                catch (Exception ee)
                {
                    _consumer.CoreErrorHandler(ee);
                }

            }));

            // The thread name carries the start time in round-trip ("o") format, so threads from
            // separate changes can be told apart.
            beamSizeON.Name = "BeamSizeVC_IsVisibleChanged() " + DateTime.Now.ToString("o");
            beamSizeON.Start();
        } // End of BeamSizeVC_IsVisibleChanged


        // User has changed the angle value 
        private void spinEditAngle_ValueChanged( object sender, RoutedPropertyChangedEventArgs<decimal> e )
        {
            // Skips values written by the constructor or _BeamMakerRouter_BeamAngleChange, which
            // would otherwise be sent straight back to the core.
            if( _beamAngleChangeFiredByServer )
                return;

            if( _bmTrunk == null ) // Not Initialized
            {
                return;
            }

            //Possibly Called by user event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker) _bmTrunk.GetInterfaceX( BeamMakerInterfaces.BEAMMAKER.ToString() );

                // Degrees to radians: 90 becomes π/2, about 1.5708, the unit the constructor
                // converted from.
                iBeamMaker.BeamAngle = ( (double) e.NewValue * Math.PI / 180 ); 
            }
            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
            }

        } // End of spinEditAngle_ValueChanged

        // Core Server has changed the BeamMaker BeamAngle value
        void _BeamMakerRouter_BeamAngleChange( object sender )
        {
            // Converts the core's radians to degrees on the notifying thread, so π/4 becomes 45,
            // then sets spinEditAngle on the GUI thread with the flag raised. A read failure is
            // reported and nothing is queued, so _beamAngleEvent stays unset.
            if( !( sender is IBeamMaker ) )
            {
                throw new ArgumentException( "IBeamMaker Expected!" );
            }

            //Possibly Called by server queued event therefore use try/catchs 
            double beamAngle;
            try
            {
                beamAngle = ( sender as IBeamMaker ).BeamAngle * 180 / Math.PI;
            }
            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
                return;
            }

            // Since this change event came from another thread we must marshal it to our GUI thread
            spinEditAngle.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart( delegate
                {
                    // The flag is raised and lowered on the GUI thread around the single
                    // assignment, so only change events raised during it are ignored.
                    _beamAngleChangeFiredByServer = true;
                    spinEditAngle.Value = (decimal) beamAngle;
                    _beamAngleChangeFiredByServer = false;
                    _beamAngleEvent.Set();
                    
                } ) );

        } // End of _BeamMakerRouter_BeamAngleChange


        // User has changed the Intensity value 
        private void Control_IntensityChanged( object sender, RoutedPropertyChangedEventArgs<decimal> e )
        {
            if( _intensityChangeFiredByServer )
                return;

            if( _bmTrunk == null )
            {
                return;
            }
            //Possibly Called by user event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker) _bmTrunk.GetInterfaceX( BeamMakerInterfaces.BEAMMAKER.ToString() );

                // Percent back to scale: 75 becomes 0.75, the inverse of the constructor's ×100.
                iBeamMaker.BeamIntensityScale = (double) e.NewValue / 100.0;
            }

            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
            }

        } // End of Control_IntensityChanged

        // Core Server has changed the BeamMaker Intensity value
        void _BeamMakerRouter_IntensityChanged( object sender )
        {
            // Writes the new percentage, so a scale of 1.2 becomes 120, to sliderIntensity rather
            // than spinEditIntensity. With the flag set, Control_IntensityChanged ignores any
            // change event raised during this assignment.
            if( !( sender is IBeamMaker ) )
            {
                throw new ArgumentException( "IBeamMaker Expected!" );
            }

            //Possibly Called by server queued event therefore use try/catchs 
            double beamIntensity;
            try
            {
                beamIntensity = ( sender as IBeamMaker ).BeamIntensityScale * 100.0;
            }
            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
                return;
            }

            // Since this change event came from another thread we must marshal it to our GUI thread
            sliderIntensity.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart( delegate
                {
                    _intensityChangeFiredByServer = true;
                    sliderIntensity.Value = beamIntensity;
                    _intensityChangeFiredByServer = false;
                    _intensityEvent.Set();
                } ) );

        } // End of _BeamMakerRouter_IntensityChanged


        // User has changed the BeamSizeX value 
        private void Control_BeamSizeXChanged( object sender, RoutedPropertyChangedEventArgs<decimal> e )
        {
            // Widths go to the core unconverted; the value the spin edit shows becomes BeamWidthX
            // as is.
            if( _beamSizeXChangeFiredByServer )
                return;

            if( _bmTrunk == null )
            {
                return;
            }
            //Possibly Called by user event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker) _bmTrunk.GetInterfaceX( BeamMakerInterfaces.BEAMMAKER.ToString() );

                iBeamMaker.BeamWidthX = (double) e.NewValue;
            }

            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
            }
        }

        // User has changed the BeamSizeY value 
        private void Control_BeamSizeYChanged( object sender, RoutedPropertyChangedEventArgs<decimal> e )
        {
            // Same as Control_BeamSizeXChanged, for BeamWidthY and its own flag.
            if( _beamSizeYChangeFiredByServer )
                return;

            if( _bmTrunk == null )
            {
                return;
            }
            //Possibly Called by user event therefore use try/catchs 
            try
            {
                IBeamMaker iBeamMaker = (IBeamMaker) _bmTrunk.GetInterfaceX( BeamMakerInterfaces.BEAMMAKER.ToString() );

                iBeamMaker.BeamWidthY = (double) e.NewValue;
            }

            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
            }
        }

        // Core Server has changed the BeamMaker BeamSizeX value
        void _BeamMakerRouter_BeamSizeXChanged( object sender )
        {
            // Only the current width is copied into spinEditBeamSizeX; its limits stay as
            // SetMinMaxXRange last set them.
            if( !( sender is IBeamMaker ) )
            {
                throw new ArgumentException( "IBeamMaker Expected!" );
            }

            //Possibly Called by server queued event therefore use try/catchs 
            double beamSizeX;
            try
            {
                beamSizeX = ( sender as IBeamMaker ).BeamWidthX;
            }
            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
                return;
            }

            // Since this change event came from another thread we must marshal it to our GUI thread
            spinEditBeamSizeX.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart( delegate
                {
                    _beamSizeXChangeFiredByServer = true;
                    spinEditBeamSizeX.Value = (decimal) beamSizeX;
                    _beamSizeXChangeFiredByServer = false;
                    _beamSizeXEvent.Set();
                } ) );

        } // End of _BeamMakerRouter_BeamSizeXChanged 

        // Core Server has changed the BeamMaker BeamSizeY value
        void _BeamMakerRouter_BeamSizeYChanged( object sender )
        {
            // Mirror of _BeamMakerRouter_BeamSizeXChanged for BeamWidthY and spinEditBeamSizeY.
            if( !( sender is IBeamMaker ) )
            {
                throw new ArgumentException( "IBeamMaker Expected!" );
            }

            //Possibly Called by server queued event therefore use try/catchs 
            double beamSizeY;
            try
            {
                beamSizeY = ( sender as IBeamMaker ).BeamWidthY;
            }
            catch( Exception ex )
            {
                _consumer.CoreErrorHandler( ex );
                return;
            }

            // Since this change event came from another thread we must marshal it to our GUI thread
            spinEditBeamSizeY.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart( delegate
                {
                    _beamSizeYChangeFiredByServer = true;
                    spinEditBeamSizeY.Value = (decimal) beamSizeY;
                    _beamSizeYChangeFiredByServer = false;
                    _beamSizeYEvent.Set();
                } ) );

        } // End of _BeamMakerRouter_BeamSizeYChanged

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString
        {
            // The key is the name of BeamMakerVisibility.BEAMSIZE, as returned by ToString on the
            // enum value.
            get { return Fenreria.Interfaces.BeamMaker.BeamMakerVisibility.BEAMSIZE.ToString(); }
        }

        #endregion
         
        #region IInitialized Members

        /// <summary>
        /// Waits for each of the nine events in turn, up to 10 seconds apiece, so the worst case is
        /// 90 seconds. An event already set returns at once, and a timeout is ignored. The events
        /// are set from delegates queued to this control's dispatcher, so the waits can be met only
        /// while that dispatcher is free to run them.
        /// </summary>
        public void InitializeDone()
        {
            // Ensure at least one response from the core for each request before allowing the GUI to update. 
            _beamSizeOnEvent.WaitOne( 10000 );
            _intensityEvent.WaitOne( 10000 );
            _beamAngleEvent.WaitOne( 10000 );
            _beamSizeXEvent.WaitOne( 10000 );
            _beamSizeYEvent.WaitOne( 10000 );
            _pixelScaleXEvent.WaitOne( 10000 );
            _pixelScaleYEvent.WaitOne( 10000 );
            _beamTypeEvent.WaitOne( 10000 );
            _frameFormatEvent.WaitOne( 10000 );
        }

        #endregion IInitialized
    }
}
