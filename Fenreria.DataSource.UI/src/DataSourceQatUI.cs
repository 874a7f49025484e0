/*
 * Quick access toolbar GUI that builds the source buttons for the current data source. The
 * constructor throws CoreLogicException when the trunk lacks the source select/connect or
 * start/stop interface. Each read of UICollection rebuilds the button list, first calling Cleanup
 * on the Ultracal buttons from the previous list. The choice of buttons depends on whether a raw
 * data source trunk exists, whether the application type is licensed, and whether the raw source
 * supports Ultracal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;

namespace Fenreria.DataSource.UI
{
    public class DataSourceQatUI : AbstractGUI
    {
        public DataSourceQatUI(ICoreLogicTrunk trunk)
            : base(trunk)
        {

            ISourceSelectConnect selectCon = trunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect;
            ISourceStartStop sourceStartStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (selectCon == null || sourceStartStop == null)
            {
                throw new CoreLogicException("CoreLogicTrunk did not contain required interface");
            }
        }

        public override Object UICollection
        {
            get { return InitializePanels(); }
        }

        private List<UIElement> _buttons;
        /// <summary>
        /// Example: a trunk with licensing that accepts the application type and a raw source with
        /// SupportsUltracal gives [StartStop, Ultracal]; a licence that rejects it gives an empty
        /// list; no raw trunk gives [StartStop].
        /// </summary>
        private List<UIElement> InitializePanels()
        {
            //must clean up the old buttons before creating new ones.
            if (_buttons != null)
                foreach (UIElement button in _buttons)
                {
                    if (button is SourceUltracalQatButton) ((SourceUltracalQatButton) button).Cleanup();
                }
            _buttons = new List<UIElement>();
            ICoreLogicTrunk ultracalTrunk = ((ISupportGetInterfaceX)CoreLogicTrunk).GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            if (ultracalTrunk != null)
            {
                try
                {
                    // Stays true when no licensing interface exists, so the buttons are then not
                    // gated by a licence.
                    bool licensedForAPL = true;
                    IRawDataSourceLicense license = ((ISupportGetInterfaceX)ultracalTrunk).GetInterfaceX(RawDataSourceInterfaces.LICENSING.ToString()) as IRawDataSourceLicense;
                    if (license != null)
                        licensedForAPL = license.IsLicensed(((ISupportGetInterfaceX)CoreLogicTrunk).GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString()).ApplicationType);

                    if (licensedForAPL)
                        _buttons.Add(new SourceStartStopQatButton(CoreLogicTrunk));

                    IRawDataSource rds = ((ISupportGetInterfaceX)ultracalTrunk).GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                    if (rds != null)
                    {
                        // The Ultracal button is added only with a licence, and only when the raw
                        // source reports Ultracal support.
                        if (licensedForAPL && rds.SupportsUltracal)
                            _buttons.Add(new SourceUltracalQatButton(CoreLogicTrunk));
                    }
                }
                catch//if the source trunk exists, but the requested interfaces don't, assume a non-UCAL datasource
                {
                    _buttons.Add(new SourceStartStopQatButton(CoreLogicTrunk));
                }
            }
            else//no rds trunk == no UCAL 
            {
                _buttons.Add(new SourceStartStopQatButton(CoreLogicTrunk));
            }

            return _buttons;
        }
    }
}
