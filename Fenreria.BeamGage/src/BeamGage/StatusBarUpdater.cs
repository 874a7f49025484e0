/*
 * Turns notifications from ultracal, the setup manager and the data manager into status bar text
 * and progress values. The constructor looks up each source through the trunk, registers a router
 * as its callback, hooks the router's events to the handlers here, and throws
 * InvalidOperationException if any lookup or registration fails. Handlers compute a message or
 * percentage and assign it to the write-only Text and Percentage properties, which find the status
 * bar and marshal onto the WPF dispatcher when an application exists. The two private flags
 * coordinate the sources: while a file manager reports LOADING, progress values and ultracal
 * status text are ignored so the loading message stays visible.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.BeamGage
{
    /// <summary>
    /// Class for the purpose of updating the status bar when doing things like loading new setup files.
    /// </summary>
    public class StatusBarUpdater
    {
        /// <summary>
        /// Root trunk from which the status bar, data source trunk, setup manager and data manager
        /// are looked up by interface name.
        /// </summary>
        TreePattern.Interfaces.ICoreLogicTrunk _BeamGage;
        /// <summary>
        /// Write-only sink for status text. The status bar is looked up on every set, so if none is
        /// found the message is silently dropped rather than failing.
        /// </summary>
        string Text
        {
            set
            {
                // Both flags are true when an ultracal message arrives while a file load is
                // showing, so the loading text is kept.
                if(_setupLoading && _ultracalStatusChange)
                {
                    // The Setups Loading in progress; hence ignoring the Ultracal Status change.
                    return;
                }
                 IStatusBar statusBar = (IStatusBar)_BeamGage.GetInterfaceX(UIInterfaces.STATUS_BAR.ToString());

                if(statusBar == null)
                {
                    return;
                }   // We're probably in setup mode or something.
                // Without a WPF Application the status bar is updated directly on the calling
                // thread; otherwise BeginInvoke queues the update at Send priority and returns
                // without waiting.
                if (Application.Current == null)
                {
                    statusBar.UpdateStatus(value);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                    {
                        // The ready text is passed with 0.0 so the progress indicator is cleared
                        // along with the message.
                        if (value == Fenreria.BeamGage.Properties.Resources.statusBarReadyText)
                        {
                            statusBar.UpdateStatus(value, 0.0);
                        }
                        else
                        {
                            statusBar.UpdateStatus(value);
                        }
                    }));
                }
            }
        }

        double Percentage
        {
            set
            {
                // Any progress value, whether from the data manager or from ultracal averaging, is
                // dropped while a load is in progress.
                if (_setupLoading)
                {
                    return;
                }
                IStatusBar statusBar = (IStatusBar)_BeamGage.GetInterfaceX(UIInterfaces.STATUS_BAR.ToString());

                if (statusBar == null)
                {
                    return;
                }   // We're probably in setup mode or something.

                if (Application.Current == null)
                {
                    statusBar.UpdateStatus(value);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                    {
                        statusBar.UpdateStatus(value);
                    }));
                }
            }
        }

        public StatusBarUpdater(TreePattern.Interfaces.ICoreLogicTrunk BeamGage)
        {
            // The resource culture is set first so every status string read later comes out in the
            // configured culture.
            Fenreria.BeamGage.Properties.Resources.Culture = Shared.SPGlobalization.GetGlobalization().GetCulture;
            _BeamGage = BeamGage;

            //Ultracal router
            UltracalRouter ultracalRouter = new UltracalRouter();
            ultracalRouter.StatusChanged += new Interfaces.Events.Void_Object(router_StatusChanged);
            ultracalRouter.FiveFrames += new Interfaces.Events.Void_Object(router_FiveFrames);
            // The ultracal client is not on the root trunk; it is found inside the data source
            // trunk. Each missing piece or failed registration throws InvalidOperationException,
            // so construction fails as a whole.
            TreePattern.Interfaces.ICoreLogicTrunk dsTrunk = _BeamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as TreePattern.Interfaces.ICoreLogicTrunk;
            if (dsTrunk == null) { throw (new InvalidOperationException("StatusBarUpdater is unable to get the DataSource Trunk")); }
            IUltracalNotification ultracalNotifier = dsTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL_CLIENT.ToString()) as IUltracalNotification;
            if (ultracalNotifier == null) { throw (new InvalidOperationException("StatusBarUpdater is unable find an Ultracal Notifier in the DataSource Trunk")); }
            if (!ultracalNotifier.AddCallback(ultracalRouter)) { throw (new InvalidOperationException("StatusBarUpdater is unable to register with the Ultracal Notifier")); }

            //Setup manager router
            SetupManagerRouter setupRouter = new SetupManagerRouter();
            setupRouter.Working += new Interfaces.Events.Void_Object(setupRouter_Working);
            // This is a direct cast, so an object of another type raises InvalidCastException
            // before the null check is reached.
            TreePattern.Interfaces.ISupportServerChange setupManager =
                (TreePattern.Interfaces.ISupportServerChange)_BeamGage.GetInterfaceX(Fenreria.Interfaces.Setup.PersisterInterfaces.SETUP_MANAGER.ToString());
            if (setupManager == null) { throw (new InvalidOperationException("StatusBarUpdater is unable to register for SetupManager events")); }
            if (!setupManager.AddCallback(setupRouter)) { throw (new InvalidOperationException("StatusBarUpdater is unable to register for SetupManager events")); }

            //Data Manager router
            TreePattern.Interfaces.ISupportServerChange dataManager =
                (TreePattern.Interfaces.ISupportServerChange)_BeamGage.GetInterfaceX(Fenreria.Interfaces.Setup.PersisterInterfaces.DATA_MANAGER.ToString());
            if (dataManager == null) { throw (new InvalidOperationException("StatusBarUpdater is unable to register for DataManager events")); }
            DataManagerRouter dataRouter = new DataManagerRouter();
            dataRouter.Working += new Interfaces.Events.Void_Object(dataRouter_Working);
            dataRouter.DataManagerFrameProcessed += new Interfaces.Events.Void_Object(dataRouter_DataManagerFrameProcessed);
            if (!dataManager.AddCallback(dataRouter)) { throw (new InvalidOperationException("StatusBarUpdater is unable to register for DataManager events")); }
        }
        void printUpdate(object sender)
        {
        }
        void dataRouter_DataManagerFrameProcessed(object sender)
        {
            // A sender of another type throws InvalidCastException at the cast; a null sender
            // reaches the check and throws InvalidOperationException.
            var dataManager = (IDataManager)sender;
            if (dataManager == null) { throw (new InvalidOperationException("Expecting an IDataManager here")); }
            this.Percentage = dataManager.DataPercentage;
        }
        void dataRouter_Working(object sender)
        {
            SetFileManagerText(Fenreria.BeamGage.Properties.Resources.statuBarDataText, sender as IFileManager);
        }
        void setupRouter_Working(object sender)
        {
            
            SetFileManagerText(Fenreria.BeamGage.Properties.Resources.statusBarSetupText, sender as IFileManager);
        }
        /// <summary>
        /// Shared by the data and setup managers. The loading flag is cleared on every call and set
        /// again only for LOADING, so loading a data file also suppresses progress, while SAVING
        /// does not. For example, LOADING with the setup label gives the loading text, setup label,
        /// file text and working file path joined by spaces. Any status other than LOADING or
        /// SAVING leaves the ready text, which also zeroes progress.
        /// </summary>
        private void SetFileManagerText(string type, IFileManager manager)
        {
            if (manager == null) { throw (new InvalidOperationException("Expecting an IFileManager here")); }
            string statusText = Fenreria.BeamGage.Properties.Resources.statusBarReadyText;
            _setupLoading = false;
            string file = manager.CurrentWorkingFile;
            switch (manager.Status)
            {
                case FileManagerStatus.LOADING:
                    statusText = Fenreria.BeamGage.Properties.Resources.statusBarLoadingText + " " +type + " " + Fenreria.BeamGage.Properties.Resources.statusBarFileText + " " + file;
                    _setupLoading = true;
                    break;
                case FileManagerStatus.SAVING:
                    statusText = Fenreria.BeamGage.Properties.Resources.statusBarSavingText + " " + type + " " + Fenreria.BeamGage.Properties.Resources.statusBarFileText + " " + file;
                    break;
            }
            this.Text = statusText;
        }

        void router_FiveFrames(object sender)
        {
            // The averaged percentage reported by the ultracal notifier becomes the progress
            // value.
            this.Percentage = (sender as IUltracalNotification).PercentAveraged;
        }

        /// <summary>
        /// The flag is raised only while Text is assigned, and the setter checks it synchronously,
        /// so a setup load in progress keeps its message instead of the ultracal ready or
        /// in-process text.
        /// </summary>
        void router_StatusChanged(object sender)
        {
            // BG-8743: Setups Manager has 2 separate states for regular Loading/Saving and Ultracal transfer
            _ultracalStatusChange = true;
            string statusText = Fenreria.BeamGage.Properties.Resources.statusBarReadyText;
            if((sender as IUltracalNotification).UltracalInProcess)
            {
                statusText = Fenreria.BeamGage.Properties.Resources.statusBarUltracalInProcessText;
            }
            this.Text = statusText;
            _ultracalStatusChange = false;
        }

        #region private data members
        /// <summary>
        /// Flag to indicate System Setups Loading working state hence don't override the 
        /// Status Bar message set by Setups Manager, fix for BG-8743
        /// </summary>
        private bool _setupLoading = false;

		/// <summary>
		/// Flag to indicate Ultracal Status updation in BeamGage, fix for BG-8743
		/// </summary>
		private bool _ultracalStatusChange = false;
        #endregion
    }
}
