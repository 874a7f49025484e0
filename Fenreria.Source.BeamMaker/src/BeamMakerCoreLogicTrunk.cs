/*
 * Defines a plain value type holding beam-array layout numbers, and a data-server trunk that
 * builds its named interface objects lazily and routes callbacks and persisted state to them. The
 * trunk fills its interface dictionary on first demand: the first lookup of any name other than
 * ENUMERATOR, or any call to AddInterfaceX, registers the full set of BM objects under fixed
 * string keys. AddCallback, RemoveCallback and EventRefresh check which change interfaces a
 * callback implements and forward it to each matching object. GetState and SetState gather and
 * spread a PersistentStateDictionary keyed by section names.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Mutable value type whose six public fields are set together by the constructor; copies made
    /// by assignment are independent of each other.
    /// </summary>
    public struct BeamArrayStruct
    {
        /// <summary>
        /// Set the offset from the centroid of new beams to the centroid of previous beam
        /// </summary>
        public double CentroidDeltaX, CentroidDeltaY;

        /// <summary>
        /// The number of rows in the array
        /// </summary>
        public int MRows, NCols;
        public double OffsetX, OffsetY;

        /// <summary>
        /// Assigns each argument to the field of the same position, so the argument order must
        /// match the field order shown above.
        /// </summary>
        public BeamArrayStruct(double centDeltaX, double centDeltaY, int mrows, int ncols, double offsetx, double offsety)
        {
            CentroidDeltaX = centDeltaX;
            CentroidDeltaY = centDeltaY;
            MRows = mrows;
            NCols = ncols;
            OffsetX = offsetx;
            OffsetY = offsety;
        }
    }

    /// <summary>
    /// Builds on the base data-server trunk, and keeps the interface dictionary empty until
    /// something asks for it.
    /// </summary>
    public class BeamMakerCoreLogicTrunk : Fenreria.DataSource.DataServerCoreLogicTrunk
    {

        #region Member Variables
             
        #region Initialization
        /// <summary>
        /// False until InitializeMembers runs; once true it stays true, so the member set is
        /// created at most once per instance.
        /// </summary>
        bool _initialized;
        /// <summary> 
        /// The idea here is to delay the loading of interfaces until one of them are asked for.  You can then call AddInterface 
        /// Explicitly to make the server bigger
        /// </summary>
        void InitializeMembers()
        {
            // The flag is set before any add, so a call back into GetInterfaceX or AddInterfaceX
            // made while these objects are built does not start initialization a second time.
            _initialized = true;

            // Calls the base AddInterfaceX directly, so these adds skip the override and its
            // EGB_SERVER handling.
            base.AddInterfaceX("BEAMMAKERACCESS", new BMBeamMakerAccess(this));
            base.AddInterfaceX("FRAMERATE", new BMFrameRate(this));
            base.AddInterfaceX("RAW_CAPTURE", new BMRawCapture(this));
            base.AddInterfaceX("LAGUERRE", new BMLaguerre(this));
            base.AddInterfaceX("HERMITE", new BMHermite(this));
            base.AddInterfaceX("DONUT", new BMDonut(this));
            // One noise object serves two keys, so NOISE and EGB return the same instance and
            // share its callbacks and state.
            var noise = new BMNoise(this);
            base.AddInterfaceX("NOISE", noise); 
            base.AddInterfaceX("EGB", noise);
            base.AddInterfaceX("RAW_DATA_SOURCE", new BMRawDataSource(this)); 
            base.AddInterfaceX("BEAMMAKER", new BMBeamMaker(this));
        }

        #endregion


        public override object GetInterfaceX(string interfaceX)
        {
            // Names already in the dictionary return at once, without initializing the other
            // members.
            if (_interfaceDict.ContainsKey(interfaceX)) { return _interfaceDict[interfaceX]; }
            else if (interfaceX == "ENUMERATOR")
            {
                // The enumerator is created on its first request and cached, without filling the
                // rest of the dictionary.
                _interfaceDict[interfaceX] = new BMRawDataSourceEnumerator();
                return _interfaceDict[interfaceX];
            }

            // Any other name fills the dictionary first, and only then does the base lookup run;
            // an unknown name gets whatever the base returns for it.
            if (!_initialized) { InitializeMembers(); } 
            return base.GetInterfaceX(interfaceX);
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            // Initializing first means BEAMMAKERACCESS exists before the EGB_SERVER branch looks
            // it up.
            if (!_initialized) { InitializeMembers(); }

            if (interfaceX == "EGB_SERVER")
            { 
                // The router's StatusChanged event is wired to the access object, and the router
                // is then registered as a callback on the incoming server object.
                var usmServer = new Fenreria.Shared.UltracalRouter();

                var bmAccess = this.GetInterfaceX("BEAMMAKERACCESS") as Fenreria.Interfaces.BeamMaker.IBeamMakerAccess;
                if (bmAccess != null)
                {
                    usmServer.StatusChanged += bmAccess.UltracalStatusChange;
                }

                // The object passed with EGB_SERVER is cast directly to ISupportServerChange, so
                // any other type throws an InvalidCastException before the base add runs.
                var result = ((ISupportServerChange)o).AddCallback(usmServer);
                if (!result) { throw new Exception("Null callback type was passed in to BeamMakerCoreLogicTrunk.AddCallback() "); }
            }

            // Reached for every name, EGB_SERVER included, once its router setup has succeeded.
            base.AddInterfaceX(interfaceX, o);
        }

        /// <summary>Override the add callback method so that we can pass all the callbacks through</summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null) { throw new Exception("Null callback type was passed in to BeamMakerCoreLogicTrunk.AddCallback()"); }

            // Starts false and is ORed with each forwarded result, so the method returns true if
            // any target accepted the callback, and false if the callback matches none of the
            // change interfaces.
            bool result = false;

            // These checks do not exclude each other. A callback that implements both
            // IFrameRateChange and INoiseChange is added to FRAMERATE and to NOISE.
            if (callback is IBeamMakerAccessChange)
            {
                result |= (GetInterfaceX("BEAMMAKERACCESS") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is IFrameRateChange)
            {
                result |= (GetInterfaceX("FRAMERATE") as ISupportServerChange).AddCallback(callback);
            } 
            if (callback is IBeamMakerChange)
            {
                result |= (GetInterfaceX("BEAMMAKER") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is ILaguerreChange)
            {
                result |= (GetInterfaceX("LAGUERRE") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is IHermiteChange)
            {
                result |= (GetInterfaceX("HERMITE") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is IDonutChange)
            {
                result |= (GetInterfaceX("DONUT") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is INoiseChange)
            {
                result |= (GetInterfaceX("NOISE") as ISupportServerChange).AddCallback(callback);
            }
            if (callback is Fenreria.Interfaces.IRawDataSourceChange)
            {
                result |= (GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange).AddCallback(callback);
            }
            // Uses the NOISE key, which holds the same object as EGB. A callback that implements
            // both INoiseChange and IEGBChange is therefore passed to that object twice.
            if (callback is IEGBChange)
            {
                result |= (GetInterfaceX("NOISE") as ISupportServerChange).AddCallback(callback);
            }

            return result;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null) { throw new Exception("Null callback type was passed in to BeamMakerCoreLogicTrunk.AddCallback()"); }

            // Same OR rule as AddCallback: true if any matching target reports a removal.
            bool result = false;

            if (callback is IBeamMakerAccessChange)
            {
                result |= (GetInterfaceX("BEAMMAKERACCESS") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is IFrameRateChange)
            {
                result |= (GetInterfaceX("FRAMERATE") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is IBeamMakerChange)
            {
                result |= (GetInterfaceX("BEAMMAKER") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is ILaguerreChange)
            {
                result |= (GetInterfaceX("LAGUERRE") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is IHermiteChange)
            {
                result |= (GetInterfaceX("HERMITE") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is IDonutChange)
            {
                result |= (GetInterfaceX("DONUT") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is INoiseChange)
            {
                result |= (GetInterfaceX("NOISE") as ISupportServerChange).RemoveCallback(callback);
            }
            if (callback is Fenreria.Interfaces.IRawDataSourceChange)
            {
                result |= (GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange).RemoveCallback(callback);
            }
            // As in AddCallback, this goes to the shared noise object.
            if (callback is IEGBChange)
            {
                result |= (GetInterfaceX("NOISE") as ISupportServerChange).RemoveCallback(callback);
            }

            return result;
        }

        /// <summary>
        /// Asks each matching object to resend its current values to this callback. No result is
        /// returned.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            if (callback == null) { throw new Exception("Null callback type was passed in to BeamMakerCoreLogicTrunk.AddCallback() "); }

            if (callback is IBeamMakerAccessChange)
            {
                (GetInterfaceX("BEAMMAKERACCESS") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is IFrameRateChange)
            {
                (GetInterfaceX("FRAMERATE") as ISupportServerChange).EventRefresh(callback);
            } 
            if (callback is IBeamMakerChange)
            {
                (GetInterfaceX("BEAMMAKER") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is ILaguerreChange)
            {
                (GetInterfaceX("LAGUERRE") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is IHermiteChange)
            {
                (GetInterfaceX("HERMITE") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is IDonutChange)
            {
                (GetInterfaceX("DONUT") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is INoiseChange)
            {
                (GetInterfaceX("NOISE") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is Fenreria.Interfaces.IRawDataSourceChange)
            {
                (GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange).EventRefresh(callback);
            }
            if (callback is IEGBChange)
            {
                (GetInterfaceX("NOISE") as ISupportServerChange).EventRefresh(callback);
            }
        }


        #endregion

        #region Persistent Implementation


        public override IPersistentStateDictionary GetState()
        {
            // Section keys differ from interface keys, for example BEAMMAKER_ACCESS against
            // BEAMMAKERACCESS and FRAME_RATE against FRAMERATE, and SetState reads them back by
            // the section names.
            var state = new PersistentStateDictionary(); 

            // The null-conditional call stores null under a section when its object is missing or
            // is not IPersistent, so every one of the five keys is always present.
            state["BEAMMAKER_ACCESS"] = (GetInterfaceX("BEAMMAKERACCESS") as IPersistent)?.GetState();
            state["FRAME_RATE"] = (GetInterfaceX("FRAMERATE") as IPersistent)?.GetState();
            state["BEAMMAKER"] = (GetInterfaceX("BEAMMAKER") as IPersistent)?.GetState();
            state["NOISE"] = (GetInterfaceX("NOISE") as IPersistent)?.GetState();
            state["RAW_DATA_SOURCE"] = (GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.GetState(); 

            return state;
        }
  

        public override void SetState(IPersistentStateDictionary nodes)
        {
            // Each section sits in its own try with an empty catch, so a failed cast or a failing
            // SetState in one section does not stop the sections after it. A null dictionary makes
            // every ContainsKey throw inside these blocks, so the method simply returns.
            try
            {
                // Sections are applied in this fixed order, raw data source first and access
                // settings last; changing the order changes which object receives its state first.
                if (nodes.ContainsKey("RAW_DATA_SOURCE")) { (GetInterfaceX("RAW_DATA_SOURCE") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["RAW_DATA_SOURCE"]); }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey("BEAMMAKER")) { (GetInterfaceX("BEAMMAKER") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["BEAMMAKER"]); }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey("FRAME_RATE")) { (GetInterfaceX("FRAMERATE") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["FRAME_RATE"]); }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey("LAGUERRE")) { (GetInterfaceX("BEAMMAKER") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["LAGUERRE"]); }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey("HERMITE")) { (GetInterfaceX("BEAMMAKER") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["HERMITE"]); }
            }
            catch { }
            try
            {
                if (nodes.ContainsKey("DONUT")) { (GetInterfaceX("BEAMMAKER") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["DONUT"]); }
            }
            catch { }
            try
            {
                // The noise section restores the shared NOISE/EGB object, so EGB state is covered
                // by this single entry.
                if (nodes.ContainsKey("NOISE")) { (GetInterfaceX("NOISE") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["NOISE"]); }
            }
            catch { }
            try
            {
                // Access settings are applied last of all the sections.
                if (nodes.ContainsKey("BEAMMAKER_ACCESS")) { (GetInterfaceX("BEAMMAKERACCESS") as IPersistent)?.SetState((IPersistentStateDictionary)nodes["BEAMMAKER_ACCESS"]); }
            }
            catch { }
        }
   

        #endregion
    }
}
