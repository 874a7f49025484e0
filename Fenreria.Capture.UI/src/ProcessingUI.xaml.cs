/*
 * Ribbon bar for setting the data source processor's frame summing count, frame averaging count
 * and convolution algorithm, and for showing changes the processor reports back. The constructor
 * hides each control whose privilege is off and fills the convolution drop-down. It then registers
 * a ProcessorRouter with the trunk and asks the processor to refresh it, so the current values
 * arrive through the same callbacks as later changes. Those callbacks move control updates onto
 * the dispatcher, and each setter signals a ManualResetEvent. InitializeDone waits on the three
 * events so a caller can hold off until the first values have been shown.
 */
using DevComponents.WpfRibbon;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Capture.UI
{
    public partial class ProcessingUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Kept so the processor interface can be looked up again in each handler instead of being
        /// cached.
        /// </summary>
        private ICoreLogicTrunk _dataSourceTrunk;

        /// <summary>
        /// Each event starts unset and is set by the first matching Set* call. Nothing resets them,
        /// so later updates leave them set.
        /// </summary>
        private ManualResetEvent _summingInitialized = new ManualResetEvent(false);
        private ManualResetEvent _avgInitialized = new ManualResetEvent(false);
        private ManualResetEvent _convolutionInitialized = new ManualResetEvent(false);

        public ProcessingUI(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            // When no IPrivilege is returned, all three controls keep the visibility they were
            // given in XAML.
            var prvIf = (dataSourceTrunk as ISupportGetInterfaceX).GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as IPrivilege;
            if (prvIf != null)
            {
                bool enabled = prvIf.GetEnabled(SummingAveragePrivileges.SUMMING_PRIVILEGE.ToString());
                SummingStack.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                enabled = prvIf.GetEnabled(SummingAveragePrivileges.AVERAGE_PRIVILEGE.ToString());
                AverageStack.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
                enabled = prvIf.GetEnabled(SummingAveragePrivileges.CONVOLUTION_PRIVILEGE.ToString());
                ConvolutionSelection.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            }

            _dataSourceTrunk = dataSourceTrunk;

            // The drop-down items are built before the router is registered and refreshed, so a
            // convolution value delivered by that refresh finds buttons whose Tag it can match.
            InitConvolution();

            ProcessorRouter processorRouter = new ProcessorRouter();

            processorRouter.SummingChange += new Void_Object(this.SummingChanged);
            processorRouter.AveragingChange += new Void_Object(this.AverageChanged);
            processorRouter.ConvolutionChange += new Void_Object(this.ConvolutionChanged);

            // If no data source object accepts the router, construction fails. After a successful
            // registration, EventRefresh on the processor pushes the current values through the
            // router, which triggers the first SetSumming, SetAveraging and SetConvolution calls.
            if (!dataSourceTrunk.AddCallback(processorRouter))
            {
                throw new System.InvalidOperationException("No data source objects register the callback for a processorRouter");
            }

            (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as ISupportServerChange).EventRefresh(processorRouter);
        }

        public void SummingChanged(object sender)
        {
            UpdateSum((sender as IProcessor).FrameSummingCount);
        }

        /// <summary>
        /// Signature shared by SetSumming and SetAveraging so either can be queued with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void UpdateSpin(ushort val);

        void UpdateSum(ushort num)
        {
            // BeginInvoke returns at once, and Send is the highest dispatcher priority, so the
            // spin edit is updated ahead of other queued UI work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateSpin(this.SetSumming), num);
        }

        public void AverageChanged(object sender)
        {
            UpdateAverage((sender as IProcessor).FrameAverageCount);
        }

        void UpdateAverage(ushort num)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateSpin(this.SetAveraging), num);
        }

        void SetSumming(ushort value)
        {
            // The ValueChanged handler is detached while the server's value is assigned, so that
            // value is not written straight back to the processor through SummingChange.
            SummingSpinEdit.ValueChanged -= SummingChange;
            SummingSpinEdit.Value = value;
            SummingSpinEdit.ValueChanged += SummingChange;
            _summingInitialized.Set();
        }

        void SetAveraging(ushort value)
        {
            AveragingSpinEdit.ValueChanged -= AveragingChanged;
            AveragingSpinEdit.Value = value;
            AveragingSpinEdit.ValueChanged += AveragingChanged;
            _avgInitialized.Set();
        }

        /// <summary>
        /// Clamps the user's value to the range 1 to 65535 before it is cast to ushort and sent to
        /// the processor. For example, 0 becomes 1 and 70000 becomes 65535.
        /// </summary>
        void SummingChange(object sender, RoutedEventArgs e)
        {
            SummingSpinEdit.Value = Math.Max(SummingSpinEdit.Value, 1);
            SummingSpinEdit.Value = Math.Min(SummingSpinEdit.Value, ushort.MaxValue);

            (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor).FrameSummingCount = (ushort)SummingSpinEdit.Value;
        }

        /// <summary>
        /// Same clamping as SummingChange, applied to the averaging count and written to
        /// FrameAverageCount.
        /// </summary>
        void AveragingChanged(object sender, RoutedEventArgs e)
        {
            AveragingSpinEdit.Value = Math.Max(AveragingSpinEdit.Value, 1);
            AveragingSpinEdit.Value = Math.Min(AveragingSpinEdit.Value, ushort.MaxValue);

            (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor).FrameAverageCount = (ushort)AveragingSpinEdit.Value;
        }

        private delegate void UpdateConvolution(ConvolutionAlgorithm alg);

        /// <summary>
        /// Checks the one button whose Tag equals alg, unchecks all the others and copies the
        /// matching header onto the drop-down. If no Tag matches, every button ends up unchecked
        /// and the header is left unchanged.
        /// </summary>
        void SetConvolution(ConvolutionAlgorithm alg)
        {
            foreach (ButtonDropDown button in ConvolutionSelection.Items)
            {
                bool check = ((ConvolutionAlgorithm)button.Tag == alg);
                button.IsChecked = check;
                if (check)
                {
                    ConvolutionSelection.Header = button.Header;
                }
            }

            _convolutionInitialized.Set();
        }

        /// <summary>
        /// Adds one radio button per entry from Processor.GetConvoltions(), in key order. The
        /// dictionary value becomes the header and the algorithm becomes the Tag. Items[0] is then
        /// checked as a default until the processor reports its own value, which requires the list
        /// to be non-empty.
        /// </summary>
        void InitConvolution()
        {
            ButtonDropDown button = new ButtonDropDown();
            button.Role = eButtonRole.Radio;

            var cList = Processor.GetConvoltions();
            foreach (var algorithm in cList.Keys)
            {
                button = new ButtonDropDown();
                button.Role = eButtonRole.Radio;
                button.Tag = algorithm;
                button.Header = cList[algorithm];
                button.IsCheckable = true;
                ConvolutionSelection.Items.Add(button);
                button.Click += new RoutedEventHandler(Control_ConvolutionChanged);
            }

            ConvolutionSelection.Header = (ConvolutionSelection.Items[0] as ButtonDropDown).Header;
            (ConvolutionSelection.Items[0] as ButtonDropDown).IsChecked = true;
        }

        /// <summary>
        /// Only writes the algorithm to the processor. The check marks and header are updated when
        /// the processor reports the change through ConvolutionChanged and SetConvolution.
        /// </summary>
        void Control_ConvolutionChanged(object sender, RoutedEventArgs args)
        {
            Processor.Convolution = (ConvolutionAlgorithm)((sender as ButtonDropDown).Tag);
        }

        public void ConvolutionChanged(object sender)
        {
            ServerUpdateConvolution((sender as IProcessor).Convolution);
        }

        void ServerUpdateConvolution(ConvolutionAlgorithm convolutionAlgorithm)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateConvolution(this.SetConvolution), convolutionAlgorithm);
        }

        /// <summary>
        /// Looked up on every access, so it reflects whatever the trunk returns at that moment and
        /// may be null.
        /// </summary>
        IProcessor Processor
        {
            get
            {
                return _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor;
            }
        }

        /// <summary>
        /// Key under which this bar's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get
            {
                return CapturePrivileges.SUMMINGAVERAGE_RIBBONBAR_PRIVILEGE.ToString();
            }
        }

        /// <summary>
        /// Each wait lasts at most 10 seconds, so the worst case is 30 seconds in total. The return
        /// values are ignored, so the method returns after a timeout just as it does after a
        /// signal.
        /// </summary>
        public void InitializeDone()
        {
            _summingInitialized.WaitOne(10000);
            _avgInitialized.WaitOne(10000);
            _convolutionInitialized.WaitOne(10000);
        }
    }
}
