/*
 * Status text showing the current capture rate. The constructor registers a CaptureRateRouter on
 * the trunk and throws if registration fails. Each RateChange is marshalled to the UI thread and
 * shown as an integer followed by Hz.
 */
using EvsaLix.Extensions;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.Events;
using System.Windows.Controls;

namespace Fenreria.Capture.UI
{
    /// <summary>
    /// Interaction logic for CaptureRateStatus.xaml
    /// </summary>
    public partial class CaptureRateStatus : UserControl
    {
        #region factory
        public CaptureRateStatus(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            CaptureRateRouter captureRateChanger = new CaptureRateRouter();
            captureRateChanger.RateChange += UpdateRate;

            if (!dataSourceTrunk.AddCallback(captureRateChanger))
            {
                throw new System.Exception("CaptureRateStatus unable to register for the CaptureRateChange event");
            }
        }
        #endregion factory

        #region helpers

        #region UI manipulations
        private void SetRate(int frames)
        {
            // E.g. a value of 30 shows "30 Hz".
            Rate.Text = frames.ToString() + " Hz";
        }
        #endregion UI manipulations
        #endregion helpers

        #region events from core logic
        private void UpdateRate(int value)
        {
            // Rate callbacks come from core logic, so the text is set through the main-thread
            // invoker.
            UserInterfaceTask.OnMain.Invoke(() => { SetRate(value); });
        }
        #endregion events from core logic
    }
}
