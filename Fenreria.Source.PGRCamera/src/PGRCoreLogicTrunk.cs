/*
 * Acts as a lazily filled interface registry for a camera data source. GetInterfaceX turns a
 * string key into an object, creating the camera API, the shared raw data source, EGB, trigger,
 * frame rate, bits-per-pixel, binning or privilege helper on first request and registering it
 * through AddInterfaceX. Power meter keys are forwarded to a separate power meter trunk. The
 * callback, state and privilege methods reach their components through GetInterfaceX, so calling
 * them can create those components. EGB, trigger and frame rate need a FLYCAPTURE_CONTEXT entry to
 * be registered first, and Dispose releases the camera API.
 */
using EvsaLix.Application;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Privilege;
using Fenreria.Privileges;
using Fenreria.Shared;
using System;
using Configuration = EvsaLix.Configuration;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// The PGR Core Logic Trunk
    /// </summary>
    public class PGRCoreLogicTrunk : DataSource.DataServerCoreLogicTrunk, IPrivilege
    {
        /// <summary>
        /// Created on the first request for any of the three power meter keys and then reused. The
        /// objects it returns are handed straight back to the caller and are not registered in this
        /// trunk's dictionary, so every such request goes through it.
        /// </summary>
        private Interfaces.PowerMeter.IPowerMeterCoreLogicTrunk _powerMeterCoreLogicTrunk;
        /// <summary>
        /// Set only when AddInterfaceX receives the "IAppLogger" key, so it stays null until then
        /// and uses go through the null-conditional operator.
        /// </summary>
        private IAppLogger _logger = null;

        /// <summary>
        /// The PGR api
        /// </summary>
        PGRCameraAPI _pgrApi = null;

        /// <summary>
        /// Adds the interface x.
        /// </summary>
        /// <param name="interfaceX">The interface x.</param>
        /// <param name="o">The o.</param>
        public override void AddInterfaceX(string interfaceX, object o)
        {
            // A null privilege helper is recorded directly and the base is not called. Once this
            // entry exists, the ContainsKey check in GetInterfaceX is true for the key, so the
            // lazy PrivilegeHelper creation there is skipped.
            if( interfaceX == Interfaces.Privilege.PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString() && o == null )
            {
                _interfaceDict[interfaceX] = null;
                return;
            }
            // The logger is captured for local use but still falls through to the base call below.
            // If o is not an IAppLogger, the as cast leaves _logger null and no message is
            // written.
            if ( interfaceX == "IAppLogger")
            {
                _logger = o as IAppLogger;
                _logger?.Information("Fenreria.Source.PGRCamera.PGRCoreLogicTrunk::AddInterfaceX(IAppLogger)");
            }
            // The lazy creation in GetInterfaceX relies on this call making the key present in
            // _interfaceDict. Without that, each request for a key would build a new object.
            base.AddInterfaceX(interfaceX, o);
        }

        /// <summary>
        /// Get an interface object to the PGR Camera
        /// </summary>
        /// <param name="interfaceX">string object designating the interface</param>
        /// <returns>The object or null if the string object is invalid</returns>
        public override object GetInterfaceX(string interfaceX)
        {
            // Objects are created only for keys not yet present. Keys already registered skip this
            // block and go straight to the base lookup at the end.
            if (!_interfaceDict.ContainsKey(interfaceX))
            { 
                if (interfaceX == Interfaces.PGRCamera.PGRInterfaces.PGR_CAMERA_API.ToString())
                {
                    // Kept in a field as well as the dictionary so that Dispose can release it.
                    _pgrApi = new PGRCameraAPI();
                    AddInterfaceX(Interfaces.PGRCamera.PGRInterfaces.PGR_CAMERA_API.ToString(), _pgrApi);
                }
                if (
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.RawCapture.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_CAPTURE.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.LICENSING.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.ENUMERATOR.ToString()) ||
                    (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString())
                    )
                {
                    // All these raw-data keys share one PGRRawDataSource instance. Asking for any
                    // of them registers them all.
                    CreateRawDataSource();
                }
                // FLYCAPTURE_CONTEXT is never added by this class, so it must already be
                // registered by other code. Until it is, requests for EGB, TRIGGER and FRAMERATE
                // throw.
                if (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString())
                {
                    //  We need the CameraHandle to get this interface
                    if (!_interfaceDict.ContainsKey(Interfaces.PGRCamera.PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()))
                    {
                        // Nothing in this class catches this exception when it comes through
                        // AddCallback, RemoveCallback, EventRefresh, GetState or GetPrivilege.
                        // SetState and SetPrivilege wrap each step in an empty catch, so there it
                        // only skips that component.
                        throw new Exception("Connect must be called before getting an EGB object");
                    }
                    AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString(), new PGREGB(this));
                }
                if (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString())
                {
                    //  We need the CameraHandle to get this interface
                    if (!_interfaceDict.ContainsKey(Interfaces.PGRCamera.PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()))
                    {
                        throw new Exception("Connect must be called before getting a TRIGGER object");
                    }
                    AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString(), new PGRTrigger(this));
                }
                if (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString())
                {
                    //  We need the CameraHandle to get this interface
                    if (!_interfaceDict.ContainsKey(Interfaces.PGRCamera.PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()))
                    {
                        throw new Exception("Connect must be called before getting a FRAMERATE object");
                    }
                    AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString(), new PGRFrameRate(this));
                }
                // Unlike EGB, trigger and frame rate, the bits-per-pixel and binning objects have
                // no FLYCAPTURE_CONTEXT precondition.
                if (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.BITSPERPIXEL.ToString())
                {
                    AddInterfaceX(interfaceX, new PGRBitsPerPixel(this));
                }
                if (interfaceX == Interfaces.RawDataSource.RawDataSourceInterfaces.BINNING.ToString())
                {
                    AddInterfaceX(interfaceX, new PGRBinning(this));
                }
                if (
                   (interfaceX == Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) ||
                   (interfaceX == Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) ||
                   (interfaceX == Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER.ToString())
                   )
                {
                    // Only one power meter trunk is built, and it serves all three power meter
                    // keys.
                    if (_powerMeterCoreLogicTrunk == null)//check if the Power Meter CLT is initialize
                    {
                        _powerMeterCoreLogicTrunk = new PowerMeter.PowerMeterCoreLogicTrunk();
                    }
                    // This returns early, bypassing AddInterfaceX and the base lookup. The result
                    // is never cached here, so each call is forwarded again.
                    return _powerMeterCoreLogicTrunk.GetInterfaceX(interfaceX);
                }
                // Reached only when no entry exists for this key, which includes the case where
                // AddInterfaceX has not stored a null helper.
                if (interfaceX == Interfaces.Privilege.PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
                {
                    AddInterfaceX(Interfaces.Privilege.PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), PrivilegeHelper.GetPrivilegeHelper());
                }
                if (interfaceX == Interfaces.Privilege.PrivilegeInterfaces.IPRIVILEGE.ToString())
                {
                    // The trunk itself implements IPrivilege, so it answers this key without
                    // registering anything.
                    return this;
                }
            }

            // For keys that none of the branches above recognise, nothing is created and the base
            // alone decides the result.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Create the RawData classes
        /// </summary>
        private void CreateRawDataSource()
        {
            //  Make sure that these classes have not already been created
            if (!_interfaceDict.ContainsKey(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()))
            {
                //  First get the RawDataSource class
                object rds = new PGRCamera.PGRRawDataSource(this);

                //  The IRawDataCallback is used to connect the RawDataThread to the Driver
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), rds);

                // The guard at the top of this method tests this key, so its presence marks the
                // whole group of eight keys as already built.
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString(), rds);
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawCapture.ToString(), rds);
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_CAPTURE.ToString(), rds);
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString(), rds);
                // The same object answers licensing requests, so licensing and raw data capture
                // are served by one instance.
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.LICENSING.ToString(), rds);
                // The raw data source enumerates the cameras too, as the data server asks its trunk.
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.ENUMERATOR.ToString(), rds);
                AddInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSourceEnumerator.ToString(), rds);
            }
        }
        /// <summary>
        /// Method AddCallback - calls the relevant Add Callback function for objects implementing interfaces
        /// </summary>
        /// <param name="callback">IServerChange callback</param>
        /// <returns>bool</returns>
        public override bool AddCallback(TreePattern.Interfaces.IServerChange callback)
        {
            // ret starts false and each component's result is OR-ed in, so the method returns true
            // if any component accepted the callback. A callback that implements several change
            // interfaces is registered with each matching component.
            bool ret = false;
            if (callback is Interfaces.RawDataSource.Config.IEGBChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                // A plain assignment is used here; since ret is still false at this point, it
                // gives the same result as the |= used below.
                ret = persistent.AddCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IFrameRateChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.AddCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.ITriggerChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.AddCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBitsPerPixelChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.AddCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBinningChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BINNING.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.AddCallback(callback);
            }
            {
                // This block has no type test, so every callback, whatever it implements, is also
                // passed to the raw data source. As a result, every call creates the raw data
                // source if it does not exist yet.
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.AddCallback(callback);
            }
            return ret;
        }
        /// <summary>
        /// Method RemoveCallback - calls the relevant Remove Callback function for objects implementing interfaces
        /// </summary>
        /// <param name="callback">callback</param>
        /// <returns>bool</returns>
        public override bool RemoveCallback(TreePattern.Interfaces.IServerChange callback)
        {
            // Routes callbacks with the same type tests as AddCallback, so a callback is removed
            // from the same set of components it was added to. The result is true if any component
            // reports a removal.
            bool ret = false;
            if (callback is Interfaces.RawDataSource.Config.IEGBChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret = persistent.RemoveCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IFrameRateChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.RemoveCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.ITriggerChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.RemoveCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBitsPerPixelChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.RemoveCallback(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBinningChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BINNING.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.RemoveCallback(callback);
            }
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                ret |= persistent.RemoveCallback(callback);
            }
            return ret;
        }
        /// <summary>
        /// Method EventRefresh
        /// </summary>
        /// <param name="callback">caller object</param>
        public override void EventRefresh(TreePattern.Interfaces.IServerChange callback)
        {
            // Uses the same routing as AddCallback but returns nothing. Each component matching
            // the callback's interfaces refreshes it, and the raw data source always does.
            if (callback is Interfaces.RawDataSource.Config.IEGBChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IFrameRateChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.ITriggerChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBitsPerPixelChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
            if (callback is Interfaces.RawDataSource.Config.IBinningChange)
            {
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BINNING.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
            {
                // This unconditional step runs for every callback, as in AddCallback and
                // RemoveCallback.
                var persistent = GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as TreePattern.Interfaces.ISupportServerChange;
                persistent.EventRefresh(callback);
            }
        }

        /// <summary>
        /// Obtains the current state of all persistent elements
        /// </summary>
        /// <returns>a IPersistentStateDictionary</returns>
        public override Configuration.IPersistentStateDictionary GetState()
        {
            // Four component entries are written. A component that is not
            // Configuration.IPersistent leaves a null value under its key rather than no entry.
            var nodesCLT = new Configuration.PersistentStateDictionary();

            // Get the RAW source
            nodesCLT[PGRCoreLogicTrunkState.RAWDATASOURCE.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as Configuration.IPersistent)?.GetState();

            // Get the EGB
            nodesCLT[PGRCoreLogicTrunkState.EGB.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as Configuration.IPersistent)?.GetState();

            // Get the Trigger
            nodesCLT[PGRCoreLogicTrunkState.TRIGGER.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as Configuration.IPersistent)?.GetState();

            // Get the FrameRate
            nodesCLT[PGRCoreLogicTrunkState.FRAMERATE.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as Configuration.IPersistent)?.GetState();

            //Store the values that are handled by the base
            // Base entries are copied in after the trunk's own, so a base key with the same name
            // overwrites the trunk's value.
            var parentNodes = base.GetState();
            foreach (var k in parentNodes.Keys)
            {
                nodesCLT[k] = parentNodes[k];
            }
            // The result holds RAWDATASOURCE, EGB, TRIGGER and FRAMERATE plus every base key, all
            // in one flat dictionary.
            return nodesCLT;
        }

        /// <summary>
        /// Set the state of all persistent elements  Usually called during App initialization
        /// </summary>
        /// <param name="nodes">a IPersistentStateDictionary</param>
        public override void SetState(Configuration.IPersistentStateDictionary nodes)
        {
            // A null argument returns before base.SetState as well, so neither the components nor
            // the base are updated.
            if (nodes == null)
            {
                return;
            }

            // Retrieve RAW Source
            try
            { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as Configuration.IPersistent)?.SetState((Configuration.IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.RAWDATASOURCE.ToString()]); }
            catch { }

            // Retrieve FrameRate
            try
            { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.FRAMERATE.ToString()) as Configuration.IPersistent)?.SetState((Configuration.IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.FRAMERATE.ToString()]); }
            catch { }

            // Retrieve EGB
            try
            { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as Configuration.IPersistent)?.SetState((Configuration.IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.EGB.ToString()]); }
            catch { }

            //Retrieve Trigger
            try
            { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as Configuration.IPersistent)?.SetState((Configuration.IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.TRIGGER.ToString()]); }
            catch { }

            //Retrieve Power Meter SerialConnect
            try
            {
                // Each component is restored inside its own try, so a missing key, a failed cast
                // or a not-connected exception skips only that component. The order is raw source,
                // frame rate, EGB, trigger, power meter, then the base.
                Configuration.IPersistent pm = GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as Configuration.IPersistent;
                if (pm is null)
                {
                    // Throwing here just jumps to the empty catch below, ending the power meter
                    // step the same way any other failure would.
                    throw new Exception();
                }
                // A null entry under this key leaves the power meter untouched.
                Configuration.IPersistentStateDictionary pmSerialConnect = (Configuration.IPersistentStateDictionary)nodes[PGRCoreLogicTrunkState.POWERMETER_SELECT_CONNECT.ToString()];
                if (pmSerialConnect != null)
                {
                    pm.SetState(pmSerialConnect);
                }
            }
            catch { }

            // Base state is applied only after all the components, so the base step runs even if
            // some component restores failed silently.
            base.SetState(nodes);
        }
        /// <summary>
        /// Get the privilege 
        /// </summary>
        /// <returns></returns>
        public IPrivilegeDictionary GetPrivilege()
        {
            // Unlike SetPrivilege, nothing here is wrapped in try. A component that is missing,
            // not yet connected or not an IPrivilege makes this method throw.
            IPrivilegeDictionary prive = new PrivilegeDictionary();
            prive[Interfaces.RawDataSource.RawDataSourceState.RAWDATASOURCE.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as IPrivilege).GetPrivilege();
            prive[Interfaces.RawDataSource.RawDataSourceState.EGB.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as IPrivilege).GetPrivilege();
            prive[Interfaces.RawDataSource.RawDataSourceState.TRIGGER.ToString()] = (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as IPrivilege).GetPrivilege();
            // The power meter entry is keyed by its interface name. SetPrivilege reads it back
            // under the same key.
            prive[Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()] = (GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPrivilege).GetPrivilege();
            return prive;
        }
        /// <summary>
        /// Set the privilege 
        /// </summary>
        /// <param name="privileges"></param>
        public void SetPrivilege(IPrivilegeDictionary privileges)
        {
            // The raw data source receives the whole dictionary, while EGB, trigger and power
            // meter each get their own entry cast to IPrivilegeDictionary. Any failure, including
            // a missing entry, skips only that component.
            if (privileges is null)
                return;
            // Retrieve rawDataSource
            try { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RawDataSource.ToString()) as IPrivilege).SetPrivilege(privileges); } catch { }
            // Retrieve EGB
            try { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.EGB.ToString()) as IPrivilege).SetPrivilege((IPrivilegeDictionary)privileges[Interfaces.RawDataSource.RawDataSourceState.EGB.ToString()]); } catch { }
            //Retrieve Trigger
            try { (GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString()) as IPrivilege).SetPrivilege((IPrivilegeDictionary)privileges[Interfaces.RawDataSource.RawDataSourceState.TRIGGER.ToString()]); } catch { }
            //Retrieve power meter
            try { (GetInterfaceX(Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()) as IPrivilege).SetPrivilege((IPrivilegeDictionary)privileges[Interfaces.PowerMeter.PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()]); } catch { }
        }
        #region IApplicationTypes Members
        /// <summary>
        /// Returns an enabled/disabled flag for a specific application type GUI control
        /// </summary>
        /// <param name="applicationType">ApplicationTypes enum</param>
        /// <param name="panel">string name of control/panel</param>
        /// <returns>true if control is enabled, false otherwise</returns>
        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            // Flags are stored in _interfaceDict under "<applicationType>_<panel>". With panel
            // "Gain", for example, the key becomes the application type name followed by "_Gain".
            // A missing key returns true. A stored null or a non-bool value throws on the cast,
            // the catch swallows it, and the result is also true.
            try
            {
                string key = applicationType.ToString() + "_" + panel;
                if (_interfaceDict.ContainsKey(key))
                    return (bool)_interfaceDict[key];
            }
            catch { }
            return true; // default to always enabled
        }
        /// <summary>
        /// Returns an enabled/disabled flag for a GUI control
        /// </summary>
        /// <param name="panel">string name of control/panel</param>
        /// <returns>true if control is enabled, false otherwise</returns>
        public bool GetEnabled(string panel)
        {
            // Same lookup using the bare panel name as the key. Missing, null or non-bool entries
            // all end in true.
            try
            {
                if (_interfaceDict.ContainsKey(panel))
                    return (bool)_interfaceDict[panel];
            }
            catch { }
            return true; // default to always enabled
        }

        #endregion

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// Whether to dispose of managed resources, e.g. according to the
        /// Dispose(...) pattern (disposing == true), or whether only 
        /// unmanaged resources should be disposed of (disposing == false)
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The camera API is released only on the managed path. Clearing the field afterwards
            // keeps a second call from disposing it again.
            if (disposing)
            {
                if( _pgrApi != null )
                {
                    _pgrApi.Dispose();
                    _pgrApi = null;
                }
            }

            // The base is called on both paths, after the camera API has been released.
            base.Dispose(disposing);
        }
    }
}
