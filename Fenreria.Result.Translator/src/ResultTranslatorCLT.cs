/*
 * Hands out objects looked up by dotted names whose first segment must name a
 * ResultTranslatorInterfaces member: shared singletons, translated results and statistics created
 * on first request and cached, or unit translators. A newly created result takes the saved state
 * stored under its ResultOnlyName, or else the default format. SetState and GetState move origin,
 * translator state, optical scale, default format and per-result states in and out. When one
 * result's state changes, it is recorded and copied to other results with the same ResultOnlyName
 * and translator type, and _settingResultState blocks the echo while states are pushed. Registered
 * callbacks hear when a ".Displayed" result is added or removed.
 */
namespace Fenreria.Result.Translator {
    using EvsaLix.Configuration;
    using EvsaLix.Results.Translation;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Result.Translator.Translators;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;

    public class ResultTranslatorCLT : IResultTranslator, IPersistent {
        private readonly IResultFactory _resultFactory;
        private readonly ISupportInterfaceX _resultEngine;
        private readonly IOpticalScale _opticalScale;
        private OpticalScaleUpdater _opticalScaleUpdater;
        /// <summary>
        /// These three fields are static, so every instance shares them and each constructor call
        /// replaces them for all instances.
        /// </summary>
        private static IEnumerateResultNames _enumerator;
        private static IOrigin _origin;
        private static TranslationSettings _translatorState;
        /// <summary>
        /// While true, TranslatedResultStateChanged returns at once, so state that this class
        /// pushes into results is neither recorded again nor spread further.
        /// </summary>
        private bool _settingResultState;
        private string _defaultFormat;
        /// <summary>
        /// Both maps are keyed by the full dotted name. They are immutable dictionaries swapped
        /// through ImmutableInterlocked, so a lookup or add works on a consistent snapshot without
        /// a lock.
        /// </summary>
        private ImmutableDictionary<string, ITranslatedResult> _results = ImmutableDictionary.Create<string, ITranslatedResult>();
        private ImmutableDictionary<string, ITranslatedResult> _stats = ImmutableDictionary.Create<string, ITranslatedResult>();
        private ImmutableDictionary<string, ITranslateResults> _translators = ImmutableDictionary.Create<string, ITranslateResults>();
        protected ServerChangeCollection<ITranslatedResultsListChange> _callbacks = new ServerChangeCollection<ITranslatedResultsListChange>();
		/// <summary>
		/// Keyed by ResultOnlyName rather than the full name, so every result and statistic sharing
		/// that name reads and writes one saved state.
		/// </summary>
		private IPersistentStateDictionary _resultStates = new PersistentStateDictionary();


		public ResultTranslatorCLT(ISupportInterfaceX resultEngine) {
            // A null engine fails here with ArgumentException before any other lookup is
            // attempted.
            _resultEngine = resultEngine ?? throw new ArgumentException("ResultTranslator received a null argument");

            // The engine must expose a RESULT_FACTORY entry. If the lookup yields null,
            // construction stops with InvalidOperationException.
            _resultFactory = (IResultFactory)_resultEngine.GetInterfaceX("RESULT_FACTORY");
            if (_resultFactory == null) {
                throw new InvalidOperationException("ResultTranslator was unable to find ResultFactory in the trunk");
            }

            // CreateEnumerator is virtual and is called from the constructor, so an override runs
            // before a derived class's constructor body.
            _enumerator = CreateEnumerator(_resultEngine);
            if (_enumerator == null) {
                throw new InvalidOperationException("ResultTranslator was unable to instantiate an Enumerator");
            }

            _origin = new Origin(_resultEngine);
            if (_origin == null) {
                throw new InvalidOperationException("ResultTranslator was unable to instantiate an Origin");
            }

            _translatorState = new TranslatorState();
            if (_translatorState == null) {
                throw new InvalidOperationException("ResultTranslator was unable to instantiate a TranslatorState object");
            }

            _opticalScale = new OpticalScale();
            _opticalScaleUpdater = new OpticalScaleUpdater(_opticalScale, _resultEngine);
        }

        public virtual void AddInterfaceX(string interfaceX, object o) {
            throw new NotImplementedException();
        }

        public virtual object GetInterfaceX(string interfaceX) {
            // Only the exact empty string returns null. Any other name is split on dots, e.g.
            // "RESULT.Area.FULL_FRAME" gives the segments RESULT, Area and FULL_FRAME.
            if (interfaceX == string.Empty) {
                return null;
            }

            var parts = interfaceX.Split('.');
            var translator = ResultTranslatorInterfaces.ENUMERATOR;
            // TryParse overwrites the initial value. It is case-sensitive, so "result" is
            // rejected, and a numeric segment can parse to a value no case handles, which then
            // falls through to the final throw.
            if (!Enum.TryParse(parts[0], out translator)) {
                throw new InvalidOperationException("ResultTranslatorCLT objects must come from the names in ResultTranslatorInterfaces: " + parts[0]);
            }

            switch (translator) {
                case ResultTranslatorInterfaces.ENUMERATOR: return _enumerator;
                case ResultTranslatorInterfaces.ORIGIN: return _origin;
                case ResultTranslatorInterfaces.STATE: return _translatorState;
                case ResultTranslatorInterfaces.OPTICAL_SCALE: return _opticalScale;
                case ResultTranslatorInterfaces.RESULT_ENGINE: return _resultEngine;
                case ResultTranslatorInterfaces.RESULT:
                case ResultTranslatorInterfaces.DISPLAYEDRESULT: {
                        var created = false;
                        // The factory sets created, so only the request that builds the object
                        // applies saved state or the default format and notifies listeners. Later
                        // requests for the same name get the cached object unchanged.
                        var res = ImmutableInterlocked.GetOrAdd(ref _results, interfaceX, s => { created = true; return new TranslatedResult(_resultEngine, this, interfaceX); });
                        if (!created) {
                            return res;
                        }

                        // Saved state takes precedence over the default format. When neither
                        // exists, the result keeps whatever format it was built with.
                        if (_resultStates.ContainsKey(res.ResultOnlyName)) {
                            SetResultState(res as IPersistent, _resultStates[res.ResultOnlyName] as EvsaLix.Configuration.IPersistentStateDictionary);
                        }
                        else if (_defaultFormat != null) {
                            res.Format = _defaultFormat;
                        }

                        // Listeners are told only when the new result is one that
                        // DisplayedResultList will return, for example a name ending in
                        // ".Displayed".
                        if (IsDisplayed(interfaceX)) {
                            _callbacks.CallAll(cb => cb.TranslatedResultsListChanged(this));
                        }
                        return res;
                    }
                case ResultTranslatorInterfaces.STATISTIC: {
                        // A statistic needs at least three segments. For example, "STATISTIC.Area"
                        // returns null without caching anything, while "STATISTIC.Area.Mean" is
                        // created and cached.
                        if (parts.Length < 3) {
                            return null;
                        }

                        var created = false;
                        var res = ImmutableInterlocked.GetOrAdd(ref _stats, interfaceX, s => { created = true; return new TranslatedResult(_resultEngine, this, interfaceX); });
                        if (!created) {
                            return res;
                        }

                        if (_resultStates.ContainsKey(res.ResultOnlyName)) {
                            SetResultState(res as IPersistent, _resultStates[res.ResultOnlyName] as EvsaLix.Configuration.IPersistentStateDictionary);
                        }
                        else if (_defaultFormat != null) {
                            res.Format = _defaultFormat;
                        }
                        // Statistics never trigger the list-changed callbacks, because listeners
                        // only track results.
                        return res;
                    }
                // Each case supplies a builder that GetTranslator either calls directly or uses to
                // fill its cache. ELLIPSE_STRING shares BaseTranslator, and WAVELENGTH_TRANSLATOR
                // uses a fixed translator given "nm" and "0.0".
                case ResultTranslatorInterfaces.LENGTH_TRANSLATOR: return GetTranslator(parts, () => new LengthTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.DISTANCE_TRANSLATOR: return GetTranslator(parts, () => new DistanceTranslator(this));
                case ResultTranslatorInterfaces.AREA_TRANSLATOR: return GetTranslator(parts, () => new AreaTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.FIXED_AREA_TRANSLATOR: return GetTranslator(parts, () => new FixedAreaTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.XCOORD_TRANSLATOR: return GetTranslator(parts, () => new XCoordTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.YCOORD_TRANSLATOR: return GetTranslator(parts, () => new YCoordTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.PE_TRANSLATOR: return GetTranslator(parts, () => new PETranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.FLUENCE_TRANSLATOR: return GetTranslator(parts, () => new FluenceTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.POWER_TRANSLATOR: return GetTranslator(parts, () => new PTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.PE_PERCENTAGE_TRANSLATOR: return GetTranslator(parts, () => new PEPercentageTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.PERCENTAGE_TRANSLATOR: return GetTranslator(parts, () => new PercentageTranslator());
                case ResultTranslatorInterfaces.BASE_TRANSLATOR: return GetTranslator(parts, () => new BaseTranslator());
                case ResultTranslatorInterfaces.ELLIPSE_STRING: return GetTranslator(parts, () => new BaseTranslator());
                case ResultTranslatorInterfaces.DEGREE_TRANSLATOR: return GetTranslator(parts, () => new DegreeTranslator());
                case ResultTranslatorInterfaces.ANGLE_TRANSLATOR: return GetTranslator(parts, () => new AngleTranslator(this));
                case ResultTranslatorInterfaces.SCALE_TRANSLATOR: return GetTranslator(parts, () => new ScaleTranslator(this));
                case ResultTranslatorInterfaces.INT_TRANSLATOR: return GetTranslator(parts, () => new IntegerTranslator());
                case ResultTranslatorInterfaces.STERADIAN_TRANSLATOR: return GetTranslator(parts, () => new SteradianTranslator(_resultEngine, this));
                case ResultTranslatorInterfaces.BPP_TRANSLATOR: return GetTranslator(parts, () => new BppTranslator());
                case ResultTranslatorInterfaces.INTENSITY_TRANSLATOR: return GetTranslator(parts, () => new IntensityTranslator(_resultEngine));
                case ResultTranslatorInterfaces.EXPOSURE_TRANSLATOR: return GetTranslator(parts, () => new ExposureTranslator());
                case ResultTranslatorInterfaces.GAIN_TRANSLATOR: return GetTranslator(parts, () => new GainTranslator());
                case ResultTranslatorInterfaces.BLACKLEVEL_TRANSLATOR: return GetTranslator(parts, () => new BlacklevelTranslator());
                case ResultTranslatorInterfaces.WAVELENGTH_TRANSLATOR: return GetTranslator(parts, () => new FixedTranslator("nm", "0.0"));
                case ResultTranslatorInterfaces.TEMPERATURE_TRANSLATOR: return GetTranslator(parts, () => new TemperatureTranslator());
                case ResultTranslatorInterfaces.OBJECT_TRANSLATOR: return GetTranslator(parts, () => new FixedTranslator());
                default: break;
            }
            // Reached through the default break by values that parse as the enum but have no case
            // above.
            throw new InvalidOperationException("ResultTranslatorCLT objects must come from the names in ResultTranslatorInterfaces");
        }

        /// <summary>
        /// A one-segment name such as "LENGTH_TRANSLATOR" gets a new, uncached translator on every
        /// call. Otherwise the cache key joins the first two segments with no separator, e.g.
        /// "LENGTH_TRANSLATOR.Area.X" becomes "LENGTH_TRANSLATORArea", so any later segments do not
        /// separate cache entries.
        /// </summary>
        protected virtual ITranslateResults GetTranslator(string[] parts, Func<ITranslateResults> translatorBuilder) {
            if (parts.Length <= 1) {
                return translatorBuilder();
            }
            var name = parts[0] + parts[1];
            return ImmutableInterlocked.GetOrAdd(ref _translators, name, t => translatorBuilder());
        }

        private void SetResultState(IPersistent result, EvsaLix.Configuration.IPersistentStateDictionary nodes) {
            // The flag brackets SetState so that changes made while restoring are not treated as
            // user edits and spread to sibling results.
            _settingResultState = true;
            result.SetState(nodes);
            _settingResultState = false;
        }

        /// <summary>
        /// The comparison takes everything from the last dot onward, so "A.B.Displayed" matches. A
        /// name with no dot is not displayed.
        /// </summary>
        private bool IsDisplayed(string interfaceX) {
            // The match is exact and case-sensitive, so names ending in ".displayed" or
            // ".DisplayedX" are not displayed.
            var dot = interfaceX.LastIndexOf('.');
            return dot >= 0 && interfaceX.Substring(dot) == ".Displayed";
        }

        protected virtual IEnumerateResultNames CreateEnumerator(ISupportGetInterfaceX resultEngine) {
            return new Enumerator(resultEngine);
        }

        public bool AddCallback(IServerChange callback) {
            // The as-cast turns a callback of any other type into null before it reaches the
            // collection.
            return _callbacks.AddCallback(callback as ITranslatedResultsListChange);
        }

        public bool RemoveCallback(IServerChange callback) {
            return _callbacks.RemoveCallback(callback as ITranslatedResultsListChange);
        }

        /// <summary>
        /// The argument is ignored. Every registered callback is notified.
        /// </summary>
        public void EventRefresh(IServerChange callback) {
            _callbacks.CallAll((cb) => cb.TranslatedResultsListChanged(this));
        }

        public IList<ITranslatedResult> DisplayedResultList {
            get {
                // A new list is built on each read from the current snapshot of _results. It
                // filters on each result's ResultName rather than its dictionary key, and the
                // order follows the immutable dictionary.
                IList<ITranslatedResult> l = new List<ITranslatedResult>();

                foreach (var r in _results.Values) {
                    if (IsDisplayed(r.ResultName)) {
                        l.Add(r);
                    }
                }

                return l;
            }
        }

        public IList<ITranslatedResult> DisplayedStatsList {
            get {
                IList<ITranslatedResult> l = new List<ITranslatedResult>();

                foreach (var r in _stats.Values) {
                    if (IsDisplayed(r.ResultName)) {
                        l.Add(r);
                    }
                }

                return l;
            }
        }

        public void RemoveTranslatedResult(string name) {
            ITranslatedResult result;
            // Only removal of a displayed result notifies listeners. The same name is also removed
            // from the statistics without notice. Saved state in _resultStates is kept, so a
            // result created again under that ResultOnlyName gets its state back.
            if (ImmutableInterlocked.TryRemove(ref _results, name, out result) && IsDisplayed(name)) {
                _callbacks.CallAll(cb => cb.TranslatedResultsListChanged(this));
            }

            ImmutableInterlocked.TryRemove(ref _stats, name, out result);
        }

        /// <summary>
        /// Each section is restored separately, and exceptions are swallowed, so a bad section does
        /// not stop the sections after it. Origin and translator state are static, so restoring
        /// them affects every instance.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes) {

            // Origin
            if (nodes.ContainsKey("ORIGIN") && _origin != null) {
                try {
                    _origin.SetState(nodes["ORIGIN"] as IPersistentStateDictionary);
                } catch { }
            }

            // ResultTranslator State
            if (nodes.ContainsKey("RESULT_TRANSLATOR_STATE") && _translatorState != null) {
                try {
                    _translatorState.SetState(nodes["RESULT_TRANSLATOR_STATE"] as IPersistentStateDictionary);
                } catch { }
            }

            // Optical Scale
            if (nodes.ContainsKey("OPTICAL_SCALE") && _opticalScale != null) {
                try {
                    (_opticalScale as IPersistent).SetState(nodes["OPTICAL_SCALE"] as IPersistentStateDictionary);
                } catch { }
            }

            //Default Format
            _defaultFormat = nodes.ContainsKey("DEFAULT_FORMAT") ? nodes["DEFAULT_FORMAT"] as string : null;

            // Results & Stats
            if (nodes.ContainsKey("TRANSLATED_RESULTS")) {
                try {
                    // Replaces the whole saved-state map. Only existing entries in _results are
                    // updated here. Statistics pick up these states only when they are created
                    // later in GetInterfaceX.
                    _resultStates = nodes["TRANSLATED_RESULTS"] as IPersistentStateDictionary;
                    // The flag is set before the loop so that each result's SetState or Format
                    // change is not sent back through TranslatedResultStateChanged.
                    _settingResultState = true;
                    foreach (var kvp in _results) {
                        if (_resultStates.ContainsKey(kvp.Value.ResultOnlyName)) {
                            (kvp.Value as IPersistent).SetState(_resultStates[kvp.Value.ResultOnlyName] as IPersistentStateDictionary);
                        }
                        else if (_defaultFormat != null) {
                            kvp.Value.Format = _defaultFormat;
                        }
                    }
                    _settingResultState = false;
                } catch { }
            }
        }

        public IPersistentStateDictionary GetState() {
            // Builds a new dictionary on each call, with the same keys that SetState reads.
            var nodes = new PersistentStateDictionary();

            // Origin
            if (_origin != null) {
                nodes.Add("ORIGIN", _origin.GetState());
            }

            // ResultTranslator State
            if (_translatorState != null) {
                nodes.Add("RESULT_TRANSLATOR_STATE", _translatorState.GetState());
            }

            // Optical Scale
            if (_opticalScale != null) {
                nodes.Add("OPTICAL_SCALE", (_opticalScale as IPersistent).GetState());
            }

            //Default Format
            if (_defaultFormat != null) {
                nodes.Add("DEFAULT_FORMAT", _defaultFormat);
            }

            // Result & Stats
            foreach (var kvp in _results) {
                _resultStates[kvp.Value.ResultOnlyName] = (kvp.Value as IPersistent).GetState();
            }
            // Copies the top level into a new dictionary, so the returned dictionary is not the
            // live _resultStates map. The inner state dictionaries are the same objects.
            PersistentStateDictionary l_stateCopy = new PersistentStateDictionary();
            foreach (var key in _resultStates.Keys) {
                l_stateCopy[key] = _resultStates[key];
            }
            nodes["TRANSLATED_RESULTS"] = l_stateCopy;
            return nodes;
        }

        public string buildResultInterfaceName(string result, string partition = "") {
            // Only the empty string is replaced by FULL_FRAME. A null partition is formatted by
            // String.Format as an empty segment.
            if (partition == "") {
                partition = partition = "FULL_FRAME";
            }

            // For example, ("Area") gives the text of ResultEngineInterfaces.RESULT, then
            // ".Area.FULL_FRAME".
            return String.Format("{0}.{1}.{2}", ResultEngineInterfaces.RESULT, result, partition);
        }

        public string buildStatisticInterfaceName(string result, string statistic, string partition = "", string masterStatistic = "") {
            // Both defaults apply independently. For example, ("Area", "Mean") ends in
            // ".Area.Mean.FULL_FRAME.FULL_FRAME", which gives GetInterfaceX the three or more
            // segments that a statistic requires.
            if (partition == "") {
                partition = partition = "FULL_FRAME";
            }

            if (masterStatistic == "") {
                masterStatistic = masterStatistic = "FULL_FRAME";
            }

            return String.Format("{0}.{1}.{2}.{3}.{4}", ResultEngineInterfaces.STATISTIC, result, statistic, partition, masterStatistic);
        }

        public void TranslatedResultStateChanged(ITranslatedResult result) {
            // Ignores changes that this class is pushing itself, which also stops the recursion
            // that would follow from the SetState calls below.
            if (_settingResultState) {
                return;
            }

            // Records the changed state under ResultOnlyName first, so UpdateOtherResultsState has
            // it to copy and GetState will persist it.
            _resultStates[result.ResultOnlyName] = (result as IPersistent).GetState();

            _settingResultState = true;
            UpdateOtherResultsState(result, _results);
            UpdateOtherResultsState(result, _stats);
            _settingResultState = false;
        }

        private void UpdateOtherResultsState(ITranslatedResult result, ImmutableDictionary<string, ITranslatedResult> otherResults) {
            // Skips the changed object by reference. A sibling is updated only if it shares the
            // ResultOnlyName and its translator has the same runtime type; two null translators
            // also count as a match.
            foreach (var p in otherResults.Values) {
                if (p != result) {
                    if (p.ResultOnlyName == result.ResultOnlyName) {
                        if (p.Translator?.GetType() == result.Translator?.GetType()) {
                            (p as IPersistent).SetState(_resultStates[result.ResultOnlyName] as EvsaLix.Configuration.IPersistentStateDictionary);
                        }
                    }
                }
            }
        }

        public string DefaultFormat {
            get => _defaultFormat;
            // A non-null value discards every saved per-result state and overwrites Format on
            // every existing result and statistic. A null value only clears the default and leaves
            // the results and saved states as they are.
            set {
                _defaultFormat = value;
                if (_defaultFormat != null) {
                    _resultStates = new PersistentStateDictionary();
                    foreach (var p in _results.Values) {
                        p.Format = value;
                    }
                    foreach (var p in _stats.Values) {
                        p.Format = value;
                    }
                }
            }
        }

    }
}
