/*
 * Keeps a named set of frame setters, each a frame format, with one of them current, and lets
 * callers select, add or remove formats by name. Selection and set changes are pushed to
 * registered IRawDataSourceChange callbacks through _frameFormatCallbacks, and the same instance
 * is the lock around edits to the set. GetState writes the set and the current name into a flat
 * persistent dictionary under keys built from BMRawDataSourceState names. SetState rebuilds the
 * set from such a dictionary, reselects the saved current format and replays every notification to
 * each callback.
 */
using System;
using System.Collections.Generic;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Source.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using System.Linq;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// Member names, not values, form the keys that GetState writes and SetState reads:
    /// FRAME_FORMAT_OBJECT + 2 becomes "FRAME_FORMAT_OBJECT2". Renaming a member means earlier
    /// saved state is no longer found under the new key.
    /// </summary>
    public enum BMRawDataSourceState
    {
        CURRENT_FORMAT_NAME,
        FRAME_FORMAT_OBJECT,
        FRAME_FORMAT_OBJECT_COUNT
    }

    public class BMRawDataSource : RawDataSourceBase,
                                   IBMRawDataSource,
                                   IRawDataSource,
                                   ISupportServerChange,
                                   ISupportGetInterfaceX,
                                   IPersistent
    {
        /// <summary>
        /// The selected format. It stays null after the dictionary constructor until a format is
        /// selected, and CurrentFrameFormatName reports "None" meanwhile.
        /// </summary>
        private IFrameSetter _currFrameSetterObj;
        /// <summary>
        /// Holds every available format, keyed by its setter's ToString(). Add throws on a repeated
        /// key, so existing keys are removed before a setter is re-added.
        /// </summary>
        private readonly IDictionary<string, IFrameSetter> _frameSetterObjDict;
        /// <summary>
        /// Holds the subscribers to format notifications. The same instance is locked while the
        /// format set is edited, saved or restored.
        /// </summary>
        private ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbacks;

        #region Constructors
        
        /// <summary>
        /// Starts with the built-in format list and selects one of those formats, so a current
        /// format exists right after construction.
        /// </summary>
        public BMRawDataSource(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            _frameSetterObjDict = new Dictionary<string, IFrameSetter>();

            CreateDefaultFormats();
            CommonConstructor();
        }

        /// <summary>
        /// Wraps each given format in a setter keyed by its ToString(). Two formats with the same
        /// key make Add throw, and no format is selected here.
        /// </summary>
        public BMRawDataSource(ICoreLogicTrunk trunk, IDictionary<string, IRawFrameFormat> frameFormats)
            : base(trunk)
        {
            _frameSetterObjDict = new Dictionary<string, IFrameSetter>();

            foreach(var f in frameFormats)
            {
                IFrameSetter newSetter = new BMFrameSetter(_dsTrunk, f.Value);
                _frameSetterObjDict.Add(newSetter.ToString(), newSetter);
            }
            CommonConstructor();
        }

        private void CommonConstructor()
        {
            _frameFormatCallbacks = new ServerChangeCollection<IRawDataSourceChange>(PathInfo.GetDebugName());
        }
        #endregion Constructors

        /// <summary>
        /// Inserts the fixed formats sorted by width, then height. The key width*1000000+height
        /// puts 320x256 (320000256) before 320x320 (320000320).
        /// </summary>
        private void CreateDefaultFormats()
        {
            var frameSetterObjs = new List<BMFrameSetter>
                                      {
                                          new BMFrameSetter(_dsTrunk, 100, 100, DataEncoding.L8),
                                          new BMFrameSetter(_dsTrunk, 250, 250, DataEncoding.L16_12),
                                          new BMFrameSetter(_dsTrunk, 500, 500, DataEncoding.ColorMono12),
                                          new BMFrameSetter(_dsTrunk, 640, 480, DataEncoding.L16),
                                          new BMFrameSetter(_dsTrunk, 1280, 1024, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 160, 160, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 320, 320, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 320, 256, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 640, 512, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 2472, 2064, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 2048, 1536, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 2752, 2192, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 4512, 4512, DataEncoding.Color15),
                                          new BMFrameSetter(_dsTrunk, 5120, 5120, DataEncoding.Color15),
                                      };

            foreach (var f in frameSetterObjs.OrderBy(f => f.Width * 1000000.0 + f.Height))
            {
                _frameSetterObjDict.Add(f.ToString(), f);
            }

            // Index 1 is read from the unsorted list, so the start format is the 250x250 L16_12
            // setter, fetched again under its key.
            var startSetter = frameSetterObjs[1];
            _currFrameSetterObj = _frameSetterObjDict[startSetter.ToString()];
        }


        public void CheckVideoTrigger(ref IRawFrame rawFrame)
        {
            base.CheckVideoTrigger(ref rawFrame);
        }

        /// <summary>
        /// An unknown name returns false with no notification. Otherwise subscribers get
        /// FrameFormatPreChanged before the swap and SetFormat, then FrameFormatChanged and
        /// FrameFormatPostChanged, in that order.
        /// </summary>
        public override bool SetFrameFormatByName(string strFrameFormatName)
        {
            if (!_frameSetterObjDict.ContainsKey(strFrameFormatName)) return false;

            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatPreChanged(this));

            _currFrameSetterObj = _frameSetterObjDict[strFrameFormatName];
            _currFrameSetterObj.SetFormat();

            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatChanged(this));
            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatPostChanged(this));

            return true;
        }

        //If imageMetric is an IRawFrame, it can be added to the list of supported formats.
        public override bool AddCustomFrameFormat(object imageMetric)
        {
            // Any other type throws ArgumentException rather than returning false. The object is
            // also read as IRawFrameFormat for its size and to build the setter.
            var frameFormat = imageMetric as IRawFrame;
            if (frameFormat == null)
                throw new ArgumentException("BeamMaker SetCustomFrameFormat() was passed an unsupported custom type");

            lock (_frameFormatCallbacks)
            {
                // A format narrower or shorter than 4 pixels is refused with false and no
                // notification.
                if (((IRawFrameFormat)frameFormat).Width < 4)
                    return false;
                if (((IRawFrameFormat)frameFormat).Height < 4)
                    return false;
                // The test is written as !(x > 0.0), so a NaN scale is refused along with zero and
                // negative ones.
                if (!(frameFormat.PixelScaleXum > 0.0))
                    return false;
                if (!(frameFormat.PixelScaleYum > 0.0))
                    return false;

                IFrameSetter frameSetterObj = new BMFrameSetter(_dsTrunk, (IRawFrameFormat)frameFormat);

                // A format whose key already exists replaces the old setter instead of making Add
                // throw.
                if (_frameSetterObjDict.ContainsKey(frameSetterObj.ToString()))
                    _frameSetterObjDict.Remove(frameSetterObj.ToString());

                _frameSetterObjDict.Add(frameSetterObj.ToString(), frameSetterObj);

                _frameFormatCallbacks.CallAll(cb => cb.SupportedFrameFormatsChanged(this));
            }

            return true;
        }

        /// <summary>
        /// Returns false rather than remove the last remaining format or the current one. A name
        /// that is not in the set still returns true and still notifies subscribers.
        /// </summary>
        public override bool RemoveFrameFormatByName(string strFormatName)
        {
            lock (_frameFormatCallbacks)
            {
                if (_frameSetterObjDict.Count <= 1)
                    return false;

                if (strFormatName == CurrentFrameFormatName)
                    return false;

                if (_frameSetterObjDict.ContainsKey(strFormatName))
                    _frameSetterObjDict.Remove(strFormatName);

                _frameFormatCallbacks.CallAll(cb => cb.SupportedFrameFormatsChanged(this));

                return true;
            }
        }

        public override string CurrentFrameFormatName
        {
            get
            {
                return _currFrameSetterObj == null ? "None" : _currFrameSetterObj.ToString();
            }
        }

        public override IList<string> GetSupportedFrameFormats()
        {
            // Returns a new list, so SetState can edit the dictionary while it walks the names.
            return _frameSetterObjDict.Values.Select(res => res.ToString()).ToList();
        }

        public override IRawFrameFormat CurrentFrameFormat
        {
            get
            {
                return _currFrameSetterObj;
            }
        }

        public override IDSInfo DataSourceInfo
        {
            get
            {
                return _currentDSInfo;
            }
        }

        public override bool Lens
        {
            set
            {
                // Does nothing
            }
        }

        public override bool SupportsPowerMeter
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsVideoTrigger
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A callback that is not an IRawDataSourceChange reaches the format list as null from the
        /// cast. Both registrations run, and the result is true if either reports true.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new Exception("Null callback type was passed in to BeamMaker.AddCallback() ");

            var bb = _frameFormatCallbacks.AddCallback(callback as IRawDataSourceChange);
            bb |= base.AddCallback(callback);
            return bb;
        }

        /// <summary>
        /// Mirrors AddCallback: it unregisters from both lists and returns true if either removal
        /// reports true.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new Exception("Null callback type was passed in to BeamMaker.RemoveCallback() ");

            var bb = _frameFormatCallbacks.RemoveCallback(callback as IRawDataSourceChange);
            bb |= base.RemoveCallback(callback);
            return bb;
        }

        /// <summary>
        /// Replays the whole notification sequence to one subscriber so it catches up on the
        /// current state. Only IRawDataSourceChange routers get this replay, and then the base
        /// class refreshes its own part.
        /// </summary>
        public override void EventRefresh(IServerChange yourRouter)
        {
            if (yourRouter == null)
                throw new Exception("Null callback type was passed in to BeamMaker.EventRefresh()");

            var router = yourRouter as IRawDataSourceChange;
            if (router != null)
            {
                router.CameraOnlineChanged(this);
                router.FrameFormatPreChanged(this);
                router.FrameFormatChanged(this);
                router.FrameFormatPostChanged(this);
                router.SupportedFrameFormatsChanged(this);
            }
            base.EventRefresh(yourRouter);
        }

        /// <summary>
        /// Only the exact string "RAW_DATA_SOURCE" yields this instance; any other name yields
        /// null.
        /// </summary>
        public object GetInterfaceX(string interfaceX)
        {
            return (interfaceX == "RAW_DATA_SOURCE") ? this as IRawDataSource as object : null;
        }

        /// <summary>
        /// With three formats the keys are FRAME_FORMAT_OBJECT_COUNT (3), FRAME_FORMAT_OBJECT0 to
        /// FRAME_FORMAT_OBJECT2, and CURRENT_FORMAT_NAME when a format is selected. The index
        /// follows dictionary enumeration order, and each value is that setter's own nested state.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary primitiveDictionary = new PersistentStateDictionary();
            lock (_frameFormatCallbacks)
            {
                primitiveDictionary[BMRawDataSourceState.FRAME_FORMAT_OBJECT_COUNT + ""] =
                    _frameSetterObjDict.Count;

                int i = 0;
                foreach (var f in _frameSetterObjDict.Values)
                {
                    primitiveDictionary[BMRawDataSourceState.FRAME_FORMAT_OBJECT + i.ToString()] = (f as IPersistent).GetState();
                    ++i;
                }
                if (_currFrameSetterObj != null)
                    primitiveDictionary[BMRawDataSourceState.CURRENT_FORMAT_NAME + ""] =
                        _currFrameSetterObj.ToString();
            }
            return primitiveDictionary;
        }

        /// <summary>
        /// Expects a dictionary shaped like GetState's output. A missing count means zero saved
        /// formats, so the rebuilt set is empty.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            lock (_frameFormatCallbacks)
            {
                //Clear the list of frameformat objects
                if (_currFrameSetterObj != null)
                    _frameSetterObjDict.Remove(_currFrameSetterObj.ToString());

                var countObj = 0;
                var foundCurrent = false;
                if (nodes.ContainsKey(BMRawDataSourceState.FRAME_FORMAT_OBJECT_COUNT + ""))
                    countObj = (int)nodes[BMRawDataSourceState.FRAME_FORMAT_OBJECT_COUNT + ""];

                _frameSetterObjDict.Clear();

                for (var i = 0; i < countObj; ++i)
                {
                    // Creates placeholders of sizes 1x1, 2x2 and so on, one per saved index. Their
                    // real values are loaded below, after which each moves to the key of its
                    // loaded state.
                    IFrameSetter frameSetterObjParse = new BMFrameSetter(_dsTrunk, i + 1, i + 1, DataEncoding.L16);
                    _frameSetterObjDict.Add(frameSetterObjParse.ToString(), frameSetterObjParse);
                }

                // Takes a snapshot list, because the loop below removes and adds dictionary
                // entries and a live enumeration of the dictionary would fail.
                var formats = GetSupportedFrameFormats();
                var j = 0;
                foreach (var format in formats)
                {
                    var frameSetterObjConfig = _frameSetterObjDict[format];
                    _frameSetterObjDict.Remove(format);

                    IPersistentStateDictionary primitiveDictionaryFormatObject;
                    if (nodes.ContainsKey(BMRawDataSourceState.FRAME_FORMAT_OBJECT + j.ToString()))
                    {
                        primitiveDictionaryFormatObject =
                            (IPersistentStateDictionary)nodes[BMRawDataSourceState.FRAME_FORMAT_OBJECT + j.ToString()];
                    }
                    else
                    {
                        // A saved index with no entry drops its placeholder, since the placeholder
                        // was already removed above and is not re-added.
                        ++j;
                        continue;
                    }

                    (frameSetterObjConfig as IPersistent).SetState(primitiveDictionaryFormatObject);

                    // Two saved formats that load to the same key keep only the later one.
                    if (_frameSetterObjDict.ContainsKey(frameSetterObjConfig.ToString()))
                        _frameSetterObjDict.Remove(frameSetterObjConfig.ToString());

                    _frameSetterObjDict.Add(frameSetterObjConfig.ToString(), frameSetterObjConfig);
                    ++j;
                }
                //Make sure we can put the config back to what it was if we can't change it here.
                if (nodes.ContainsKey(BMRawDataSourceState.CURRENT_FORMAT_NAME + "") &&
                    !SetFrameFormatByName((string)nodes[BMRawDataSourceState.CURRENT_FORMAT_NAME + ""]) &&
                    _currFrameSetterObj != null)
                {
                    // This runs only when a saved name exists but is not in the rebuilt set. The
                    // previous setter then stays current and is re-added under its key.
                    _frameSetterObjDict.Add(_currFrameSetterObj.ToString(), _currFrameSetterObj);
                }
                // Every subscriber then gets the full replay from EventRefresh, on top of any
                // notifications SetFrameFormatByName already sent.
                _frameFormatCallbacks.CallAll(cb => EventRefresh(cb));
            }
        }
    }
}
