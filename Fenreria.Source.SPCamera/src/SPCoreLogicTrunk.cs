using System;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.SPCamera
{
    public class SPCoreLogicTrunk : DataServerCoreLogicTrunk
    {
        private bool _initialized = false;

        //
        // don't add the member instances directly to the member variable dictionary
        // with object initializers. there seems to be an existence check for dependencies
        // and if you do this you'll cause a nullreference exception. 
        //
        private void InitializeMembers()
        {
            // The flag is set before any member is added, so a GetInterfaceX call made while
            // members are being built returns without starting initialization again.
            _initialized = true;

            // An API instance already in the dictionary is kept, so every member shares one API
            // object instead of getting a replacement.
            if (!_interfaceDict.ContainsKey(SPCameraInterfaces.SP_CAMERA_API.ToString()))
            {
                AddInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString(), new SPCameraAPI());
            }
            AddInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString(), new ServerMessage());
            AddInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString(), new SPAccess(this));
            AddInterfaceX(SPCameraInterfaces.BINNING.ToString(), new SPBinning(this));
            AddInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString(), new SPBitsPerPixel(this));

            AddInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString(), new SPFrameRate(this));
            AddInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString(), new SPTrigger(this));

            // One raw data source instance is registered under several keys (the capture panel asks
            // IRawDataSource, the consumer and the panels' choice LICENSING). Callbacks and state
            // handled through RAW_DATA_SOURCE therefore affect the object returned for the other
            // keys as well.
            SPRawDataSource ds = new SPRawDataSource(this);
            AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), ds);
            AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_EX.ToString(), ds);
            AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_0.ToString(), ds);
            AddInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString(), ds);
            AddInterfaceX(RawDataSourceInterfaces.LICENSING.ToString(), ds);
            // The raw data source is also the capture, through which the data server's provider reads frames.
            AddInterfaceX(RawDataSourceInterfaces.RAW_CAPTURE.ToString(), ds);


            AddInterfaceX(RawDataSourceInterfaces.EGB.ToString(), new SPEGB(this));
        }

        /// <summary>
        /// Members are created lazily on the first lookup of any key. Keys are the ToString() names
        /// of the interface enums, so a lookup must use the same enum text.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            if (!_initialized)
            {
                InitializeMembers();
            }
            if (_interfaceDict.ContainsKey(interfaceX))
            {
                return _interfaceDict[interfaceX];
            }
            // The enumerator is not created during initialization. It is built on first request
            // and cached, and the API entry is made sure to exist before the enumerator is
            // constructed.
            if (interfaceX == RawDataSourceInterfaces.ENUMERATOR.ToString())
            {
                if (!_interfaceDict.ContainsKey(SPCameraInterfaces.SP_CAMERA_API.ToString()))
                {
                    _interfaceDict[SPCameraInterfaces.SP_CAMERA_API.ToString()] = new SPCameraAPI();
                }
                _interfaceDict[interfaceX] = new SPRawDataSourceEnumerator(this);
                return _interfaceDict[interfaceX];
            }
            if (!_initialized)
            {
                InitializeMembers();
            }
            // Keys this class does not hold fall through to the base trunk.
            return base.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// AddCallback is used to register with participating members of the SPCoreLogicTrunk, a class implementing 
        /// the IServerChange interface and signaling it wants to be called back for changes in the SPCoreLogicTrunk members
        /// </summary>
        /// <param name="callback">class implementing the IServerChange Interface</param>
        public override bool AddCallback(IServerChange callback)
        {
            // A null callback throws ArgumentException rather than returning false.
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPCoreLogicTrunk.AddCallback() ");
            }
            // One callback may implement several change interfaces and is registered with every
            // matching member. The result is true if at least one member accepted it, and false if
            // none matched or none accepted.
            bool ret = false;

            if(callback is ISPAccessChange)
            {
                // Each member looked up here must implement ISupportServerChange. Otherwise the
                // `as` cast yields null and the call throws NullReferenceException.
                ret |= (GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if(callback is IServerMessageChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            // Lens, gamma and license changes are raised by the raw data source, so these
            // callbacks register there rather than with a separate member.
            if(callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange || callback is IRawDataSourceLicenseChange )
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if(callback is IFrameRateChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if(callback is IBitsPerPixelChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if(callback is IEGBChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if(callback is ITriggerChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            if (callback is IBinningChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as ISupportServerChange).AddCallback(callback);
            }
            return (ret);
        }

        /// <summary>
        /// RemoveCallback is used to Unregister with participating members of the SPCoreLogicTrunk, a class implementing 
        /// the IServerChange interface and signaling it wants to be called back for changes in the SPCoreLogicTrunk members
        /// </summary>
        /// <param name="callback">class implementing the IServerChange Interface</param>
        public override bool RemoveCallback(IServerChange callback)
        {
            // A null callback throws ArgumentException.
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPCoreLogicTrunk.RemoveCallback() ");
            }
            // Removal mirrors AddCallback member for member. The result is true if at least one
            // member removed the callback.
            bool ret = false;

            if(callback is ISPAccessChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is IServerMessageChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange || callback is IRawDataSourceLicenseChange )
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is IFrameRateChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is IBitsPerPixelChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is IEGBChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            if(callback is ITriggerChange)
            {
                ret |= (GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
             if (callback is IBinningChange)
            {
                ret |= (GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as ISupportServerChange).RemoveCallback(callback);
            }
            return (ret);    
        }

        /// <summary>
        /// EventRefresh should be called by a class implementing the IServerChange interface when 
        /// it has been registered and has stated it wants to be kept up to date with changes
        /// to the SPCoreLogicTrunk.  The class will pass itself in to have changes in the corelogictrunk
        /// pushed back to it using the methods it has defined in it's IServerchange interface
        /// </summary>
        /// <param name="callback">class implementing the IServerChange Interface</param>
        public override void EventRefresh(IServerChange callback)
        {
            // A null callback throws ArgumentException.
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPCoreLogicTrunk.EventRefresh() ");
            }

            // The callback is passed to each matching member, which uses the methods defined on
            // its change interface to bring it up to date.
            if(callback is ISPAccessChange)
            {
                (GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is IServerMessageChange)
            {
                (GetInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is IFrameRateChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is IBitsPerPixelChange)
            {
                (GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is IEGBChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
            if(callback is ITriggerChange)
            {
                (GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
                        if (callback is IBinningChange)
            {
                (GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as ISupportServerChange).EventRefresh(callback);
            }
        }
        /// <summary>
        /// GetState returns the PersistentStateDictionary of the SPCoreLogicTrunk members merged with
        /// the state of the DataServerCoreLogicTrunk
        /// </summary>
        /// <returns>
        ///	IPersistentStateDictionary</returns>
        public override IPersistentStateDictionary GetState()
        {
            // Only access, raw data source, EGB, trigger and frame rate are written here. Each
            // entry is keyed by the SPCoreLogicTrunkState name, which SetState must read back with
            // the same keys.
            IPersistentStateDictionary nodes = new PersistentStateDictionary();

            string key = SPCoreLogicTrunkState.SP_ACCESS.ToString();
            nodes[key] = (GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString()) as IPersistent).GetState();            

            key = SPCoreLogicTrunkState.RAW_DATA_SOURCE.ToString();
            nodes[key] = (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent).GetState();   

            key = SPCoreLogicTrunkState.EGB.ToString();
            nodes[key] = (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent).GetState();   

            key = SPCoreLogicTrunkState.TRIGGER.ToString();
            nodes[key] = (GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as IPersistent).GetState(); 

            key = SPCoreLogicTrunkState.FRAME_RATE.ToString();
            nodes[key] = (GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as IPersistent).GetState(); 

            IPersistentStateDictionary parentNodes = base.GetState();

            // Base state is copied in last, so a base key equal to a member key overwrites the
            // member's entry.
            foreach (string spct_key in parentNodes.Keys)
            {
                nodes[spct_key] = parentNodes[spct_key];
            }
            return nodes;
        }

        /// <summary>
        /// SetState calls the SetState in all of the SPCoreLogicTrunk members with their respective PersistentStateDictionary before
        /// passing the PersistentStateDictionary off to the DataServerCoreLogicTrunk SetState method
        /// </summary>
        /// <param name="nodes"> the PersistentStateDictionary to serialize the state of the SPCoreLogicTrunk and it's members</param>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            // A null dictionary leaves every member and the base state unchanged; the base
            // SetState is not called.
            if (nodes == null)
            {
                return;
            }
            // Each member is restored in its own try block. A missing key, a wrong entry type or a
            // failing member is skipped, and the remaining members are still restored.
            try
            {
                (GetInterfaceX(SPCameraInterfaces.SP_ACCESS.ToString()) as IPersistent).SetState((IPersistentStateDictionary)nodes[SPCoreLogicTrunkState.SP_ACCESS.ToString()]);
            }
            catch { }
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPersistent).SetState((IPersistentStateDictionary)nodes[SPCoreLogicTrunkState.RAW_DATA_SOURCE.ToString()]);
            }
            catch { }
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IPersistent).SetState((IPersistentStateDictionary)nodes[SPCoreLogicTrunkState.EGB.ToString()]);
            }
            catch { }
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as IPersistent).SetState((IPersistentStateDictionary)nodes[SPCoreLogicTrunkState.TRIGGER.ToString()]);
            }
            catch { }
            try
            {
                (GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as IPersistent).SetState((IPersistentStateDictionary)nodes[SPCoreLogicTrunkState.FRAME_RATE.ToString()]);
            }
            catch { }
            // The base state is applied after all members have been restored.
            base.SetState(nodes); // sets the binding dictionary

        }
    }
}
