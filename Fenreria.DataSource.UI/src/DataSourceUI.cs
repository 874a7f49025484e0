/*
 * Builds the data source ribbon tab from the services in the core logic trunk. The constructor
 * applies the application culture to the constructing thread and to resource lookups, and checks
 * for two required trunk interfaces. InitializePanels makes the bars on first use: a source select
 * bar whose local, data file and BM buttons are shown or collapsed by privilege, plus a video
 * trigger bar when a raw data source trunk exists. UICollection and RibbonBars both return that
 * one cached list, so whichever is read first fixes its contents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Fenreria.DataSource.UI.Properties;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Privilege;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Data Source UI class
    /// </summary>
    public class DataSourceUI : RibbonDockUI
    {
        /// <summary>
        /// An empty list means the bars have not been built yet, and InitializePanels fills it only
        /// in that case; nothing here clears it afterwards.
        /// </summary>
        private readonly List<UIElement> _uiElements;

        public DataSourceUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            // Setting Resources.Culture makes the Resources.source tab name use the
            // SPGlobalization culture, while the thread cultures affect only the thread that runs
            // this constructor.
            System.Globalization.CultureInfo cultureInfo = SPGlobalization.GetGlobalization().GetCulture;
            Resources.Culture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            ISourceSelectConnect selectCon = trunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString())as ISourceSelectConnect;
            ISourceStartStop sourceStartStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            // Both interfaces are required; construction fails early without them.
            if (selectCon == null || sourceStartStop == null)
            {
                throw new CoreLogicException("CoreLogicTrunk did not contain required interface");
            }

            _uiElements = new List<UIElement>();
        }

        public override string VisibilityPersistenceString
        {
            get { return RibbonDockUIPrivilege.DATASOURCE_PRIVILEGE.ToString(); }
        }

        public override Object UICollection
        {
            get { return InitializePanels(); }
        }

        /// <summary>
        /// Builds the bars once; later calls return the same cached list.
        /// </summary>
        private List<UIElement> InitializePanels()
        {
            if (_uiElements.Count == 0)
            {
                // This check runs only while the list is empty, so it is skipped on reads after a
                // successful build.
                if (CoreLogicTrunk == null)
                {
                    throw new CoreLogicException("No Core Logic Object has been set");
                }

                // If anything throws before the first Add, the list stays empty and the next read
                // builds the bars again from the start.
                var sourceSelectRibbonBar = new SourceSelectRibbonBar(CoreLogicTrunk);
                IPrivilege privilegeInterface = ((ISupportGetInterfaceX) CoreLogicTrunk).GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as IPrivilege;
                // With no privilege interface all three source buttons keep their default
                // visibility.
                if (privilegeInterface != null)
                {
                    bool enabled = privilegeInterface.GetEnabled(DataSourcePrivileges.LOCAL_PRIVILEGE.ToString());
                    sourceSelectRibbonBar.btnLocal.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                    enabled = privilegeInterface.GetEnabled(DataSourcePrivileges.FILECONSOLE_PRIVILEGE.ToString());
                    sourceSelectRibbonBar.btnDataFile.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                    enabled = privilegeInterface.GetEnabled(DataSourcePrivileges.BEAMMAKER_PRIVILEGE.ToString());
                    sourceSelectRibbonBar.btnBM.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                }
                _uiElements.Add(sourceSelectRibbonBar);
                // The video trigger bar is added only when a raw data source trunk is present at
                // the first build.
                if ((CoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect).RawDataSourceTrunk != null)
                {
                    _uiElements.Add(new VideoTriggerUI(CoreLogicTrunk));
                }
            }

            return _uiElements;
        }

        public override string RibbonTabName
        {
            get { return Resources.source; }
        }

        /// <summary>
        /// Returns the same list instance as UICollection, so a caller that changes one list also
        /// changes what the other returns.
        /// </summary>
        public override List<UIElement> RibbonBars
        {
            get { return InitializePanels(); }
        }

        public override List<UIElement> DockWindows
        {
            // This UI provides no dock windows.
            get { return null; }
        }

        public override Visibility Visibility { get; set; }
    }
}
