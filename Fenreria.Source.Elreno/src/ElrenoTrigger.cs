using System;
using Fenreria.Interfaces.Elreno;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;

namespace Fenreria.Source.Elreno
{
    public class ElrenoTrigger : SingletonRefObject, ITrigger, TreePattern.Interfaces.ISupportServerChange
    {
        #region Private data
        private readonly IPleoraRawDataSource _ds;
        private readonly TreePattern.Interfaces.ICoreLogicTrunk _dsTrunk;
        private readonly ServerChangeCollection<ITriggerChange> _callbacks = 
                                                                new ServerChangeCollection<ITriggerChange>();
        #endregion

        #region CTOR
        public ElrenoTrigger(TreePattern.Interfaces.ICoreLogicTrunk trunk)
        {
            if (trunk == null) 
                throw new ArgumentNullException("trunk");
            _dsTrunk = trunk;

            _ds = (IPleoraRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString());
            if (_ds == null)
                throw new InvalidOperationException("No raw data source found in the trunk");
        }
        #endregion

        #region ITrigger Members
        public bool TriggerIn
        {
            get
            {
                // A disconnected device reads as not triggered, so GetState then saves false.
                if (!_ds.IsConnected) return false;
                return _ds.UseEnumParameter("ExposureMode", 
                        p => p.Value == (int)PleoraExposureModes.TRIGGER_CONTROLLED);
            }
            // Hack - since there isn't a real TriggerIn on the device, we pull this together out of exposure mode
            // and PLC_I0, plus track the FormatChanging bit of the DataSourceBase so we can suppress frames
            // reporting a format change as they come back.
            // This hack depends on the fact that we'll always be saving and restoring PLC_I0 and ExposureMode in device state, otherwise
            // all bets would be off.
            set
            {
                if (!_ds.IsConnected) return;

                // Need previous settings for hack
                int curExpMode = _ds.UseEnumParameter("ExposureMode", p => p.Value);

                // In this method, the only transitions we can cause are
                // - Get a trigger by setting true and current mode is trigmode or other single frame mode
                // - Go back to normal freerun by setting false and currently in TriggerMode
                var testSet = false;
                // Requesting true only proceeds from ExposureMode 4 or 1. Requesting false only
                // proceeds from mode 3, and this overrides the first test, so a false request from
                // 4 or 1 does nothing.
                if (curExpMode == (int)PleoraExposureModes.INTERNAL_TRIGGER || curExpMode == (int)PleoraExposureModes.TIMED)
                    testSet = value;
                if (!value)
                    testSet = (curExpMode == (int)PleoraExposureModes.TRIGGER_CONTROLLED);

                // Any other combination, such as true while already in mode 3, returns before
                // touching the device, and no callback fires.
                if (!testSet) return;

                var fr = (IFrameRate) _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
                if (fr == null)
                    throw new InvalidOperationException("Trigger is unable to get FrameRate control");
                var egb = (IEGB) _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
                if (egb == null)
                    throw new InvalidOperationException("Trigger unable to get the EGB object");

                // The three parameters are nested so all of them are open together while the
                // writes below run.
                _ds.UseEnumParameter("PLC_I0", plc_I0 =>
                    _ds.UseBooleanParameter("LineInverter", lineInverter =>
                    _ds.UseEnumParameter("ExposureMode", expMode =>
                    {
                        if (value)    // Entering trigger acquisition mode - Set frame rate at 17 fps, bit0 choice on PLC_I0, set lineinverter to positive polarity, set exposure mode to trigger mode
                        {
                            // The frame rate is written before ExposureMode switches to 3.
                            fr.FrameRate = 17; // Gigabit camera limitation for trigger mode
                            plc_I0.Value = 0;
                            expMode.Value = (int)PleoraExposureModes.TRIGGER_CONTROLLED;
                            lineInverter.Value = true;  // Positive polarity for trigger
                            // Assigning the exposure to itself writes the current value back to
                            // the device after the mode change.
                            egb.Exposure = egb.Exposure; // Redo the exposure time
                        }
                        else  // Go back to normal freerun operating mode
                        {
                            plc_I0.Value = 11;
                            expMode.Value = (int)PleoraExposureModes.TIMED;
                            // Since we're potentially about to change formats, we're really just going from
                            // one trigger to the other, for all intents and purposes.
                            (fr as IAmConcernedWithFormatChanges).FormatChanging = true;
                            // Don't set the frame rate back yet - we don't know what the FrameRate control is set up for.
                        }
                    })));

                // Tell anyone else who cares
                _callbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        public double TriggerInDelay
        {
            // These members are fixed values and their setters do nothing; only TriggerIn changes
            // the device.
            get { return 0.0; }
            set {}
        }

        public TriggerPolarity TriggerInPolarity
        {
            get { return TriggerPolarity.Negative; }
            set {}
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = max = 0;
            units = string.Empty;
        }

        public bool SupportsTriggerOut {
            get { return false; }
        }

        public bool TriggerOut {
            get { return false; }
            set { }
        }

        public double TriggerOutDelay {
            get { return 0; }
            set { }
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = max = 0;
            units = string.Empty;
        }

        #endregion

        #region ISupportServerChange Members

        public bool AddCallback( TreePattern.Interfaces.IServerChange callback)
        {
            // A callback that is not an ITriggerChange is passed on as null, so the result comes
            // from the collection.
            return _callbacks.AddCallback(callback as ITriggerChange);
        }

        public bool RemoveCallback(TreePattern.Interfaces.IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ITriggerChange);
        }

        /// <summary>
        /// Sends the current state to a single callback without notifying the others.
        /// </summary>
        public void EventRefresh(TreePattern.Interfaces.IServerChange callback)
        {
            var c = callback as ITriggerChange;
            if (c == null) return;
            c.TriggerInChanged(this);
        }
        #endregion

        #region IPersistent Members
        /// <summary>
        /// A missing key leaves the current mode unchanged. A stored value that is not a bool makes
        /// the cast throw.
        /// </summary>
        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {
            if (nodes == null) return;
            if (nodes.ContainsKey(ElrenoTriggerState.TRIGGERED.ToString()))
                TriggerIn = (bool) nodes[ElrenoTriggerState.TRIGGERED.ToString()];
        }

        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            EvsaLix.Configuration.IPersistentStateDictionary dic = new EvsaLix.Configuration.PersistentStateDictionary();
            dic[ElrenoTriggerState.TRIGGERED.ToString()] = TriggerIn;
            return dic;
        }
        #endregion
    }
}
