/*
 * Keeps a phase slider in step with the beam maker's phase in both directions. Phase or
 * beam-selection changes from the server arrive through a router registered on the trunk. The
 * phase is read on the calling thread and then pushed to the slider on the UI dispatcher. When the
 * user moves the slider, the value is snapped to 30-degree steps and written back to the beam
 * maker. A flag raised around the dispatcher's slider update keeps a server value from being
 * echoed back, and any exception goes to the consumer's error handler.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.BeamMaker;
using DataSourceInterfaces = Fenreria.Interfaces.DataSource.DataSourceInterfaces;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public partial class BeamAdvancedVC : IVisibilityPersistence, IInitialized
    {
        readonly ICoreLogicTrunk _bmTrunk;
        /// <summary>
        /// True only while the dispatcher applies a phase that came from the server, so
        /// PhaseValueChanged shows it but does not write it back.
        /// </summary>
        bool _beamPhaseFiredByServer;
        Interfaces.DataServer.IConsumer _consumer;

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString { get { return BeamMakerVisibility.BEAMADVANCED.ToString(); } }

        #endregion
        public BeamAdvancedVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create BeamAdvancedVC");
            }
            _bmTrunk = trunk;

            Visibility = Visibility.Visible;

            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as Interfaces.DataServer.IConsumer;

            //IBeamMaker events.
            var accessRouter = new BMBeamMakerRouter("BeamAdvancedVC");
            accessRouter.BeamPhaseChange += BeamPhaseChange;
            // Both events run the same handler, so a change of selected beam also refreshes the
            // phase shown.
            accessRouter.BeamSelectedChange += BeamPhaseChange;
            _bmTrunk.EventRefresh(accessRouter);
            _bmTrunk.AddCallback(accessRouter);
        }

        void BeamPhaseChange(object sender)
        {
            double phase;
            var bm = sender as IBeamMaker;
            if (bm == null)
            {
                throw new ArgumentException("BeamAdvancedVC Expected!");
            }
            try
            {
                // The phase is read before dispatching, so a failing read is reported and the
                // slider is left as it was.
                phase = bm.Phase;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            PhaseSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                // Setting PhaseSlider.Value raises PhaseValueChanged at once on this thread, while
                // the flag is still true.
                _beamPhaseFiredByServer = true;
                PhaseSlider.Value = phase;
                UpdateFeedback(phase);
                _beamPhaseFiredByServer = false;
            }));
        }

        void PhaseValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // For example, 0.6 rad divided by π/6 gives 1.146, which rounds to 1, so 0.5236 rad
            // (30 degrees) is shown and sent.
            var phaseVal = Adjust(e.NewValue);
            UpdateFeedback(phaseVal);

            // The feedback text above is updated even for server-driven values; only the write to
            // the beam maker is skipped.
            if (_beamPhaseFiredByServer || _bmTrunk == null) return;
            try
            {

                var bm = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());
                bm.Phase = phaseVal;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        void UpdateFeedback(double phase)
        {
            // π/6 formats as "0.524 rad = 30.000 deg", using the current culture's decimal
            // separator.
            PhaseText.Text = string.Format("{0:0.000} rad = {1:0.000} deg", phase, phase * 180 / Math.PI);
        }

        double Adjust(double value)
        {
            const double Sector = Math.PI / 6; // 30 degrees
            // Math.Round rounds halves to even, so π/12 (a ratio of exactly 0.5) snaps to 0 rather
            // than to π/6.
            return Sector * Math.Round(value / Sector);
        }

        public void InitializeDone() { }

    }
}
