/*
 * Trigger-mode selector that acts as its own data-binding source. TriggerModes supplies the
 * choices and SelectedTriggerMode holds the selection. The constructor takes an IVimbaTrigger from
 * the trunk, registers a TriggerRouter, and on every trigger-type change reloads the mode and
 * raises PropertyChanged. Setting SelectedTriggerMode writes to the trigger only when the value
 * actually changes, so reloading an unchanged mode does not write it back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.UI
{
    /// <summary>
    /// Interaction logic for VimbaTriggerUI
    /// </summary>
    public partial class VimbaTriggerUI : IInitialized, IVisibilityPersistence, INotifyPropertyChanged
    {
        private readonly IVimbaTrigger _trigger;
        private readonly AutoResetEvent _triggerChangedEvent = new AutoResetEvent(false);

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Static and shared by every instance; it maps each selectable mode to its resource
        /// display text, and only None and TriggerIn are offered.
        /// </summary>
        public static readonly Dictionary<VimbaTriggerMode, string> TriggerModesList = new Dictionary<VimbaTriggerMode, string>
        {
            {VimbaTriggerMode.None, Properties.Resources.None},
            {VimbaTriggerMode.TriggerIn, Properties.Resources.TriggerIn},
        };

        public VimbaTriggerUI(ICoreLogicTrunk vimbaCoreLogicTrunk)
        {
            InitializeComponent();
            // Binding to this instance makes TriggerModes and SelectedTriggerMode visible to the
            // XAML.
            DataContext = this;

            _trigger = (vimbaCoreLogicTrunk
                .GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as IVimbaTrigger);

            if (_trigger == null)
                throw new
                    System.InvalidOperationException(
                        "VimbaTriggerUI was unable to get the trigger from the raw data source");

            var router = new TriggerRouter("VimbaTriggerUI");
            // A false return from AddCallback aborts construction with InvalidOperationException.
            if (!(_trigger as ISupportServerChange).AddCallback(router))
                throw new System.InvalidOperationException(
                    "VimbaTriggerUI is unable to register for trigger change events");

            (_trigger as ISupportServerChange).EventRefresh(router);

            // This handler is attached only after EventRefresh, so the explicit read at the end of
            // the constructor is what provides the initial selection.
            router.TriggerTypeChange += (s) =>
            {
                if (s == null)
                    throw new System.InvalidOperationException(
                        "Expected trigger mode change event to come from IVimbaTrigger");
                // The reloaded mode goes through the setter, which writes to the trigger only if
                // it differs from the cached value; the extra PropertyChanged makes the binding
                // refresh even when it does not.
                SelectedTriggerMode = _trigger.TriggerMode;
                OnPropertyChanged(nameof(SelectedTriggerMode));
            };

            // If the trigger reports the enum's default value, the setter returns early without
            // notifying, so the explicit OnPropertyChanged below ensures the view still shows it.
            SelectedTriggerMode = _trigger.TriggerMode;
            OnPropertyChanged(nameof(SelectedTriggerMode));
        }

        #region SelectedTriggerMode

        public Dictionary<VimbaTriggerMode, string> TriggerModes => TriggerModesList;

        private VimbaTriggerMode _selectedTriggerMode;

        public VimbaTriggerMode SelectedTriggerMode
        {
            get => _selectedTriggerMode;
            set
            {
                // The equality check keeps a mode reloaded from the trigger from being written
                // back to it.
                if (value == _selectedTriggerMode) return;
                _selectedTriggerMode = value;

                // The new mode is written to the trigger before the binding is notified; an
                // exception from this write skips the notification, but the cached field already
                // holds the new value.
                _trigger.TriggerMode = value;

                OnPropertyChanged();
            }
        }

        #endregion

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString => VimbaVisibility.TRIGGER.ToString();

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // nothing to do here
        }

        #endregion

        /// <summary>
        /// When no name is passed, CallerMemberName fills it in with the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
