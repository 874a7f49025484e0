using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using DevComponents.WpfRibbon;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir.UI
{
    /// <summary>
    /// Root UI for the SWIR source. It builds the ribbon panels and disables them all while the
    /// source is running.
    /// </summary>
    public class SwirCameraUI : AbstractGUI
    {
        #region Fields (5) 

        private readonly List<UIElement> _panels; // keep a reference to all of the user interface panels
        private readonly ICoreLogicTrunk _swirCoreLogicTrunk;
        /// <summary>
        /// Static so that a later instance can find and unhook the router that an earlier instance
        /// registered.
        /// </summary>
        private static SourceStartStopChangeRouter _sourceStartStopChangeRouter;
        #endregion Fields 

        #region Constructors (1) 

        public SwirCameraUI(ICoreLogicTrunk dataSourcecoreLogicTrunk)
            : base(dataSourcecoreLogicTrunk)
        {
            // If this is a 2nd instance of the source the old update status event will still be hooked
            // up to the start/stop router but with an instance to the 1st SwirCameraUI's UpdateStatus. We
            // remove the old callback from the start/stop router object and do the new callback
            // setup in its place. The router is static so that a rehook can be recognised.
            ISourceStartStop cameraStartStop =
            dataSourcecoreLogicTrunk.GetInterfaceX("START_STOP_SOURCE") as
                                                       ISourceStartStop;
            // Detaching the previous router first stops the old instance's UpdateStatus from still
            // being called next to the new one.
            if (_sourceStartStopChangeRouter != null && cameraStartStop != null)
            {
                ((ISupportServerChange)cameraStartStop).RemoveCallback(_sourceStartStopChangeRouter);
            }

            // A fresh router is created on every construction and bound to this instance's
            // UpdateStatus.
            _sourceStartStopChangeRouter = new SourceStartStopChangeRouter();
            _sourceStartStopChangeRouter.SourceStatusChange +=
                UpdateStatus;

            // With no start/stop interface, the router is never registered, and the panels keep
            // their default enabled state.
            if (cameraStartStop != null)
            {
                ((ISupportServerChange)cameraStartStop).AddCallback(_sourceStartStopChangeRouter);
            }

            // EventRefresh pushes the current status at once, so the panels start in the right
            // state without waiting for a change.
            if (cameraStartStop != null)
            {
                // manually refresh the data
                ((ISupportServerChange)cameraStartStop).EventRefresh(_sourceStartStopChangeRouter);
            }

            // The panels talk to the raw data source trunk. It is given the outer trunk's CONSUMER
            // so that errors from the panels reach the same handler.
            _swirCoreLogicTrunk =
                (ICoreLogicTrunk)
                dataSourcecoreLogicTrunk.
                    GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            _swirCoreLogicTrunk.AddInterfaceX("CONSUMER",
                                                             dataSourcecoreLogicTrunk.
                                                                 GetInterfaceX("CONSUMER"));
            _panels = new List<UIElement>();

            // Get the language and set globalization
            System.Globalization.CultureInfo language = SPGlobalization.GetGlobalization().GetCulture;
            // The culture is set on the constructing thread so that panels built later on this
            // thread pick up the configured language.
            System.Threading.Thread.CurrentThread.CurrentCulture = language;
            System.Threading.Thread.CurrentThread.CurrentUICulture = language;
        }

        #endregion Constructors 

        #region Properties (1) 

        public override object UICollection
        {
            get
            {
                // The panels are built once, on first access. Later calls return the same list, so
                // callbacks are not registered twice.
                if (_panels.Count == 0)
                {
                    if (_swirCoreLogicTrunk == null)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    _panels.Add(new SwirFrameFormatSelectUI(_swirCoreLogicTrunk));
                    _panels.Add(new SwirEGBUI(_swirCoreLogicTrunk));
                    _panels.Add(new SwirTriggerUI(_swirCoreLogicTrunk));
                    _panels.Add(new SwirInfoUI(_swirCoreLogicTrunk));
                    _panels.Add(new SwirCaptureUI(_swirCoreLogicTrunk));
                }

                return _panels;
            }
        }

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public void UpdateStatus(Object sender)
        {
            // Panels are enabled for every status except Running.
            bool isEnabled = !((sender as ISourceStartStop).Status == DataSourceStatus.Running);
            if (Application.Current != null)
            {
                // Status changes can arrive off the UI thread, so IsEnabled is changed through the
                // dispatcher. With no Application, nothing is updated.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                                                           new ThreadStart(delegate
                                                                               {
                                                                                   _panels.ForEach(ui => ui.IsEnabled = isEnabled);
                                                                               }));
            }
        }

        #endregion Methods 
    }
}
