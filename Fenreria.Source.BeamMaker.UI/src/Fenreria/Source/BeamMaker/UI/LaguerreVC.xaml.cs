/*
 * A ribbon bar that keeps two combo boxes in step with the PTerms and LTerms values of the
 * Laguerre interface, in both directions. When the user picks an item, its index is written to the
 * ILaguerre object fetched from the trunk. When the server reports a change through the router,
 * the new value is pushed into the matching combo box on the UI thread. A flag per value stops
 * that server-driven update from being written straight back. Failures in either direction are
 * passed to the consumer's error handler.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Shared.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Source.BeamMaker.UI;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Fenreria.Source.BeamMaker.UI
{

    /// <summary>
    /// LaguerreVC Class
    /// </summary>
    public partial class LaguerreVC : DevComponents.WpfRibbon.RibbonBar,
            IVisibilityPersistence
    {
        #region Private Data
        private ICoreLogicTrunk _bmTrunk;
        private IConsumer _consumer;
        /// <summary>
        /// The router's change events are hooked in the constructor, and the router is then
        /// registered with the trunk.
        /// </summary>
        BMLaguerreRouter __laguerreRouter = new BMLaguerreRouter("LaguerreVC");
        /// <summary>
        /// This is true only inside the queued dispatcher delegate while SelectedIndex is being
        /// set, so Control_PTermsChanged ignores the selection change that this causes.
        /// </summary>
        private bool _bPTermsFiredByServer = false;
        private bool _bLTermsFiredByServer = false;
        #endregion

        #region Construction/Destruction
        public LaguerreVC(ICoreLogicTrunk trunk)
        {
            // Standard Initialization
            InitializeComponent();

            // Creation only allowed with a valid trunk
            if (trunk == null)
            {
                // This throws before any handler or callback is registered.
                throw new ArgumentException("Valid trunk object required"
                        + " to create LaguerreVC");
            }
            _bmTrunk = trunk;

            // Get the server
            _consumer = _bmTrunk.GetInterfaceX
                (DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            // Hook the event functions
            __laguerreRouter.PTermsChange += __laguerreRouter_PTermsChanged;
            // The handlers are attached before the router is registered and refreshed, so events
            // raised during AddCallback or EventRefresh reach them.
            __laguerreRouter.LTermsChange += __laguerreRouter_LTermsChanged;

            // And the event router for change notifications
            _bmTrunk.AddCallback(__laguerreRouter);
            _bmTrunk.EventRefresh(__laguerreRouter);
        }
        #endregion

        #region Control Events
        public void Control_PTermsChanged(object sender, SelectionChangedEventArgs e)
        {
            // let the server know laguerre has changed.
            if (_bPTermsFiredByServer)
            {
                return;
            }

            if (null == _bmTrunk)
            {
                return;
            }

            try
            {
                ILaguerre laguerre = (ILaguerre)_bmTrunk.GetInterfaceX
                        (BeamMakerInterfaces.LAGUERRE.ToString());

                // The selected index is used directly as the term count, so index 3 sets PTerms to
                // 3, and -1 (no selection) writes nothing.
                int newIndex = (sender as ComboBox).SelectedIndex;

                if (newIndex != -1)
                {
                    laguerre.PTerms = newIndex;
                }
            }
            catch (Exception e1)
            {
                // Any exception, including a failed cast of the interface, is reported here
                // instead of escaping the WPF event.
                this._consumer.CoreErrorHandler(e1);
            }
        }

        public void Control_LTermsChanged(object sender, SelectionChangedEventArgs e)
        {
            // let the server know laguerre has changed.
            if (_bLTermsFiredByServer)
            {
                return;
            }

            if (null == _bmTrunk)
            {
                return;
            }

            try
            {
                ILaguerre laguerre = (ILaguerre)_bmTrunk.GetInterfaceX
                        (BeamMakerInterfaces.LAGUERRE.ToString());

                int newIndex = (sender as ComboBox).SelectedIndex;

                if (newIndex != -1)
                {
                    laguerre.LTerms = newIndex;
                }
            }
            catch (Exception e1)
            {
                this._consumer.CoreErrorHandler(e1);
            }
        }
        #endregion

        #region Server Event Handlers
        public void __laguerreRouter_PTermsChanged(object sender)
        {
            // A sender that is not an ILaguerre throws, and is not reported through the consumer.
            if (!(sender is ILaguerre))
            {
                throw new ArgumentException("ILaguerre Expected!");
            }

            int pTerms;

            try
            {
                // The value is read on the calling thread before dispatching. If the read fails,
                // it is reported and the combo box is left unchanged.
                pTerms = ((sender as ILaguerre).PTerms);
            }
            catch (Exception e)
            {
                this._consumer.CoreErrorHandler(e);
                return;
            }

            // BeginInvoke queues the update without waiting. Setting the flag inside the same
            // delegate keeps it raised while SelectedIndex fires SelectionChanged synchronously on
            // the UI thread.
            comboboxPTerms.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bPTermsFiredByServer = true;

                comboboxPTerms.SelectedIndex = pTerms;

                _bPTermsFiredByServer = false;
            }));
        }

        public void __laguerreRouter_LTermsChanged(object sender)
        {
            if (!(sender is ILaguerre))
            {
                throw new ArgumentException("ILaguerre Expected!");
            }

            int lTerms;
            try
            {
                lTerms = ((sender as ILaguerre).LTerms);
            }
            catch (Exception e)
            {
                this._consumer.CoreErrorHandler(e);
                return;
            }

            // Same queued pattern as PTerms, guarded by the LTerms flag.
            comboboxLTerms.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bLTermsFiredByServer = true;

                comboboxLTerms.SelectedIndex = lTerms;

                _bLTermsFiredByServer = false;
            }));
        }
        #endregion

        #region IVisibilityPersistence Members
        /// <summary>
        /// Get the visibility string for persistence
        /// </summary>
        public string VisibilityPersistenceString
        {
            get
            {
                // The enum member's name serves as this bar's persistence key.
                return BeamMakerVisibility.LAGUERREVC.ToString();
            }
        }
        #endregion
    }
}
