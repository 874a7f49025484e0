/*
 * Ribbon bar for switching reference subtraction on and off and for choosing between a
 * current-frame reference and a Gauss reference. The constructor registers three routers, each
 * refreshed straight away so the current state is pushed in. The processor router reports the
 * on/off state, the frame buffer router reports that a reference is available, and the subtraction
 * router reports the chosen type. Every handler moves its control updates onto the dispatcher. Two
 * of the handlers set the events that InitializeDone waits on.
 */
using DevComponents.WpfRibbon;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Capture.UI
{
    public partial class ReferenceUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private ICoreLogicTrunk _dataSourceTrunk;

        /// <summary>
        /// A per-instance GUID returned by UniqueKey.
        /// </summary>
        private string _uniqueKey;

        /// <summary>
        /// _referenceInitialized is set by SetReference and _buttonInitialized by
        /// sRouter_SubtractionChange. Neither is ever reset.
        /// </summary>
        private ManualResetEvent _referenceInitialized;
        private ManualResetEvent _buttonInitialized;

        public ReferenceUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            _referenceInitialized = new ManualResetEvent(false);
            _buttonInitialized = new ManualResetEvent(false);

            InitializeComponent();

            _dataSourceTrunk = dataSourceTrunk;

            ProcessorRouter processorRouter = new ProcessorRouter();
            processorRouter.ReferenceChange += new Void_Object(processorRouter_ReferenceChange);

            if (!_dataSourceTrunk.AddCallback(processorRouter))
            {
                throw new System.InvalidOperationException("No data source objects registered the callback for a processorRouter");
            }
            FrameBufferRouter fbRouter = new FrameBufferRouter();
            fbRouter.ReferenceAvailable += new Void_Object(FBRouter_ReferenceAvailable);

            if (!_dataSourceTrunk.AddCallback(fbRouter))
            {
                throw new System.InvalidOperationException("No data source objects registered the callback for a FBRouter");
            }
            
            (_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as ISupportServerChange)?.EventRefresh(fbRouter);
            (Processor as ISupportServerChange).EventRefresh(processorRouter);

            // This router is registered on the reference-subtract interface itself rather than on
            // the trunk. If registration is refused, construction fails. The refresh that follows
            // delivers the current subtraction type.
            SubtractionRouter subRouter = new SubtractionRouter();
            subRouter.SubtractionChange += new Void_Object(sRouter_SubtractionChange);
            if (!(ReferenceSubtract as ISupportServerChange).AddCallback(subRouter))
            {
                throw new Exception("ReferenceUI not able to register for subtraction change events");
            }

            (ReferenceSubtract as ISupportServerChange).EventRefresh(subRouter);

        }

        /// <summary>
        /// Throws if the sender is not an IReferenceSubtract. On the dispatcher it clears both
        /// buttons and restores the arrow cursor set by SetGaussReference. It then checks the
        /// button matching the type only while the subtract checkbox is enabled, so both stay
        /// unchecked until a reference has been reported available. None leaves both buttons
        /// unchecked.
        /// </summary>
        void sRouter_SubtractionChange(object sender)
        {
            IReferenceSubtract subtract = sender as IReferenceSubtract;
            if (subtract == null)
            {
                throw new System.InvalidOperationException("Expected an IReferenceSubtract here");
            }

            ReferenceSubtraction type = subtract.Subtract;
            
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                CurrentBtn.IsChecked = false;
                GaussBtn.IsChecked = false;
                Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;

                switch (type)
                {
                    case ReferenceSubtraction.None:
                        break;
                    case ReferenceSubtraction.Current:
                        CurrentBtn.IsChecked = ReferencSubtractCheck.IsEnabled;
                        break;
                    case ReferenceSubtraction.Gauss:
                        GaussBtn.IsChecked = ReferencSubtractCheck.IsEnabled;
                        break;
                    default:
                        break;
                }

                _buttonInitialized.Set();
            }));
        }

        /// <summary>
        /// ReferenceSubtractionOn is read on the calling thread, and only the resulting bool is
        /// passed to the dispatcher.
        /// </summary>
        void processorRouter_ReferenceChange(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateReference(this.SetReference), (sender as IProcessor).ReferenceSubtractionOn);
        }

        private delegate void UpdateReference(bool enable);

        /// <summary>
        /// Switches the tooltip between the cancel and apply texts to match the new state, then
        /// updates the checkbox and signals the first reference update.
        /// </summary>
        void SetReference(bool check)
        {
            if (check)
            {
                ReferencSubtractCheckToolTip.Header = Properties.Resources.CancelReferenceHeader;
                ReferencSubtractCheckToolTip.Content = Properties.Resources.CancelReferenceContent;
            }
            else
            {
                ReferencSubtractCheckToolTip.Header = Properties.Resources.ApplyReferenceHeader;
                ReferencSubtractCheckToolTip.Content = Properties.Resources.ApplyReferenceContent;
            }
            ReferencSubtractCheck.IsChecked = check;

            _referenceInitialized.Set();
        }

        /// <summary>
        /// Only ever enables the checkbox. Nothing in this class disables it again.
        /// </summary>
        void FBRouter_ReferenceAvailable(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
            {
                ReferencSubtractCheck.IsEnabled = true;
            }));
        }

        public string UniqueKey
        {
            get
            {
                return _uniqueKey;
            }
        }

        /// <summary>
        /// Writes the negation of the checkbox's current IsChecked to the processor. The checkbox
        /// is then set from the processor's own report through SetReference.
        /// </summary>
        void ReferenceSubtractOnOff(object sender, RoutedEventArgs e)
        {
            Processor.ReferenceSubtractionOn = !(ReferencSubtractCheck.IsChecked);
        }

        IProcessor Processor
        {
            get
            {
                return _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor;
            }
        }

        /// <summary>
        /// Looked up on every access, like Processor.
        /// </summary>
        private IReferenceSubtract ReferenceSubtract
        {
            get
            {
                return _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.REFERENCE_SUBTRACT.ToString()) as IReferenceSubtract;
            }
        }

        /// <summary>
        /// The button state is left to sRouter_SubtractionChange, which runs once the change is
        /// reported.
        /// </summary>
        void SetCurrentReference(object sender, RoutedEventArgs e)
        {
            ReferenceSubtract.Subtract = ReferenceSubtraction.Current;
        }

        /// <summary>
        /// Shows a wait cursor and checks the Gauss button straight away. The setter then runs on a
        /// new thread so the UI stays responsive while the reference is generated. The cursor and
        /// buttons are reset by sRouter_SubtractionChange when the change is reported.
        /// </summary>
        void SetGaussReference(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
            GaussBtn.IsChecked = true;
            CurrentBtn.IsChecked = false;
            Thread thread = new Thread(() =>
            {                
                ReferenceSubtract.Subtract = ReferenceSubtraction.Gauss;
            });
            thread.Name = "Generating a Gauss Reference Frame";
            thread.Start();
        }
        public string VisibilityPersistenceString
        {
            get
            {
                return CapturePrivileges.REFERENCE_PRIVILEGE.ToString();
            }
        }

        /// <summary>
        /// Each wait lasts at most 10 seconds. Timeouts are ignored, so the method returns either
        /// way.
        /// </summary>
        public void InitializeDone()
        {
            _referenceInitialized.WaitOne(10000);
            _buttonInitialized.WaitOne(10000);
        }
    }
}
