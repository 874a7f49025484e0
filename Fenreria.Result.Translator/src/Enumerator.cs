/*
 * Builds a fixed ordering of result groups and results from the result engine's result factory at
 * construction, and then turns result names into display names, descriptions and tool tips. A
 * result name can hold the placeholder tokens _XM_, _Ym_ and _PE_. GetResourceName replaces them
 * according to the current axis state and energy monitor type, and GetResource looks the rewritten
 * key up in a library assembly, then in this assembly's resources, then in every loaded ResultsLib
 * assembly. The constructor registers routers with the energy monitor and the axis indicator, and
 * either kind of change is passed on to this enumerator's own subscribers as a display-name
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class Enumerator :
         IEnumerateResultNames,
         ISupportServerChange
    {
        #region Fields
        readonly IIndicateOnAxis _axisIndicator;
        readonly IEnergyMonitor _energyMonitor;
        /// <summary>
        /// Group names in display order, built once by GetSortedGroups and returned as-is by
        /// EnumerateGroups.
        /// </summary>
        readonly IList<string> _groups;
        readonly IResultFactory _resultFactory;
        readonly AxisChangeRouter _axisChangeRouter;
        readonly EnergyMonitorChangeRouter _energyRouter;
        /// <summary>
        /// Holds the loaded ResultsLib assemblies keyed by simple name; it is created on first use,
        /// so assemblies loaded after the first lookup are not included.
        /// </summary>
        readonly Lazy<Dictionary<string, Assembly>> _resultAssemblies;
        /// <summary>
        /// Subscribers told through OnDisplayNamesChanged whenever the axis state or the energy
        /// monitor changes.
        /// </summary>
        readonly ServerChangeCollection<IOnEnumeratorChange> _callbacks = new ServerChangeCollection<IOnEnumeratorChange>();
        
        /// <summary>
        /// Ordered result definitions for each name in _groups; the lists are fixed at construction
        /// and are not rebuilt when change events arrive.
        /// </summary>
        readonly IDictionary<string, IList<GroupedResultDefinition>> _results = new Dictionary<string, IList<GroupedResultDefinition>>();
        /// <summary>
        /// Caches one ResourceManager per assembly, keyed by Assembly.FullName, and is read and
        /// written only while _resourceManagerLock is held.
        /// </summary>
        readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>();
        readonly object _resourceManagerLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// The result factory must be fetched first because the groups and results are built from
        /// it; the energy monitor and axis indicator must be present before any display name is
        /// resolved, so every missing interface throws here.
        /// </summary>
        public Enumerator(ISupportGetInterfaceX resultEngine)
        {
            if (resultEngine == null)
            {
                throw new ArgumentException("Enumerator received a null resultEngine argument");
            }

            // Interfaces are requested by the enum member's name, and the `as` cast makes a wrong
            // type look the same as a missing one.
            _resultFactory = resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT_FACTORY.ToString()) as IResultFactory;
            if (_resultFactory == null)
            {
                throw new ArgumentException("Enumerator was unable to get resultFactory from resultEngine in");
            }
            _groups = GetSortedGroups(_resultFactory.EnumerateGroups());
            foreach (var group in _groups)
            {
                // Dictionary.Add throws on a repeated key, so group names coming from the factory
                // must be unique.
                _results.Add(group, GetSortedResults(group, _resultFactory.EnumerateGroup(group)));
            }

            _energyMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IEnergyMonitor;
            if (_energyMonitor == null)
            {
                throw new InvalidOperationException("The Enumerator was unable to get the EnergyMonitor from the ResultEngine trunk");
            }
            _energyRouter = new EnergyMonitorChangeRouter();
            // A registration that returns false aborts construction, so an Enumerator never exists
            // without energy monitor notifications.
            if (!_energyMonitor.AddCallback(_energyRouter))
            {
                throw new InvalidOperationException("The Enumerator was unable to register for EnergyMonitor change events");
            }
            _energyRouter.PowerEnergyChange += _energyRouter_PowerEnergyChange;
            
            _axisIndicator = resultEngine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString()) as IIndicateOnAxis;
            if (_axisIndicator == null)
            {
                throw new InvalidOperationException("The Enumerator was unable to get the axisIndicator from the ResultEngine trunk");
            }
            _axisChangeRouter = new AxisChangeRouter();
            // The handler is attached before registration, so any event raised during AddCallback
            // or EventRefresh already reaches it.
            _axisChangeRouter.AxisChange += _axisChangeRouter_AxisChange;
            if (!_axisIndicator.AddCallback(_axisChangeRouter))
            {
                throw new InvalidOperationException("Enumerator failed to register for onAxis change events");
            }
            // Pushes the current axis state through the router right away; the handler forwards it
            // to _callbacks, which is still empty at this point.
            _axisIndicator.EventRefresh(_axisChangeRouter);

            // Any assembly whose simple name contains "ResultsLib" is kept, keyed by that name;
            // for example, library name "Foo" is later found under the key "ResultsLib.Foo".
            _resultAssemblies = new Lazy<Dictionary<string, Assembly>>(
                () => AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name.Contains("ResultsLib"))
                .ToDictionary(a => a.GetName().Name, assembly => assembly));
        }
        #endregion

        #region Public Methods

        #region ISupportServerChange
        /// <summary>
        /// The callback is passed on with an `as` cast to IOnEnumeratorChange, which is the only
        /// type that receives display-name notifications.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IOnEnumeratorChange);
        }
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IOnEnumeratorChange);
        }

        #endregion

        #region IResultDisplayNameProvider
        public IList<string> EnumerateGroups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Returns the stored list built at construction rather than a copy; a null group name or a
        /// name not in _groups throws ArgumentException.
        /// </summary>
        public IList<GroupedResultDefinition> EnumerateResultsInGroup(string groupName)
        {
            if (groupName == null)
            {
                throw new ArgumentException("EnumerateResultsInGroup received a null argument");
            }

            if (!_results.Keys.Contains(groupName))
            {
                throw new ArgumentException("EnumerateResultsInGroup received a non-existent group name");
            }
            return _results[groupName];
        }

        /// <summary>
        /// Looks up the resource key plus "Description"; only a null result falls back to the tool
        /// tip, so an empty description string is returned as it is.
        /// </summary>
        public virtual string GetDescription(string resultName)
        {
            // Use ToolTip as a last chance default
            return GetResource(resultName, GetResourceName(resultName) + "Description") ?? GetToolTip(resultName);
        }

        /// <summary>
        /// Sends the current state at once to a single IOnEnumeratorChange; a callback of any other
        /// type is ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IOnEnumeratorChange cb) cb.OnDisplayNamesChanged(this);
        }

        /// <summary>
        /// Uses the axis indicator's live state, so the same result can give "d4SigmaX" on axis and
        /// "d4SigmaMajor" off axis.
        /// </summary>
        public virtual string GetDisplayName(string resultName)
        {
            return GetDisplayName(resultName, _axisIndicator.OnAxis);
        }
        /// <summary>
        /// Lets callers ask for either axis form regardless of the current state; a null or
        /// whitespace resource falls back to the raw result name, for example "d4Sigma_XM_".
        /// </summary>
        public string GetDisplayName(string resultName, bool isOnAxis)
        {
            var text = GetResource(resultName, GetResourceName(resultName, isOnAxis));
            if (string.IsNullOrWhiteSpace(text))
            {
                text = resultName;
            }
            return text;
        }
        public string GetLibrary(string resultName)
        {
            return _resultFactory.GetLibraryName(resultName);
        }

        /// <summary>
        /// Unlike GetDisplayName, a missing tool tip returns the raw lookup result, which may be
        /// null.
        /// </summary>
        public string GetToolTip(string resultName)
        {
            return GetResource(resultName, GetResourceName(resultName) + "ToolTip");
        }

        public string GetToolTipHeader(string resultName)
        {
            return GetResource(resultName, GetResourceName(resultName) + "ToolTipHeader");
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Moves the first definition whose Identifier.Name equals text; the loop breaks right
        /// after Remove, so the list is not enumerated again after it changes, and a missing name
        /// does nothing.
        /// </summary>
        void AddNext(IList<GroupedResultDefinition> fromList, IList<GroupedResultDefinition> toList, string text)
        {
            foreach (var r in fromList)
            {
                if (r.Identifier.Name.Equals(text))
                {
                    toList.Add(r);
                    fromList.Remove(r);
                    break;
                }
            }
        }

        /// <summary>
        /// List.Remove drops only the first match, so a repeated name leaves its other copies in
        /// fromList, and they are appended later in server order.
        /// </summary>
        void AddNext(IList<string> fromList, IList<string> toList, string text)
        {
            if (fromList.Contains(text))
            {
                toList.Add(text);
                fromList.Remove(text);
            }
        }

        /// <summary>
        /// Get a Dictionary of assemblies loaded into the App Domain so its only done once per instance
        /// </summary>
        private Dictionary<string, Assembly> ResultAssemblies
        {
            get { return _resultAssemblies.Value; }
        }
        /// <summary>
        /// Returns the requested resource from the appropriate source
        /// Gets from the ResultsLib.[LibraryName] assembly if result name returns that, else searches the Translator assembly
        /// Finally it searches all ResultsLib assemblies in the AppDomain
        /// </summary>
        private string GetResource(string resultName, string resourceName)
        {
            // The library name picks a preferred assembly; a null or whitespace name skips that
            // step and goes to the other sources.
            string text = _resultFactory.GetLibraryName(resultName);
            string resource;
            var onlineResourceName = "ResultsLib." + text;
            if (!string.IsNullOrWhiteSpace(text) && ResultAssemblies.ContainsKey(onlineResourceName))
            {
                resource = TryFindResourceString(ResultAssemblies[onlineResourceName], resourceName);
                // In this step any non-null string, even an empty one, is returned, while the next
                // two steps skip whitespace values.
                if (resource != null)
                {
                    return resource;
                }
            }
            // Falls back to this assembly's own resources when the library assembly lacks the key
            // or is not loaded.
            resource = Properties.Resources.ResourceManager.GetString(resourceName);
            if (!string.IsNullOrWhiteSpace(resource))
            {
                return resource;
            }
            // Any exception thrown while scanning the other assemblies is swallowed, and whatever
            // resource holds at that point is returned.
            try
            {
                foreach (var value in ResultAssemblies.Values)
                {
                    resource = TryFindResourceString(value, resourceName);
                    if (!string.IsNullOrWhiteSpace(resource))
                    {
                        return resource;
                    }
                }
            }
            catch
            {
            }
            // Can be null, or the whitespace value from the last lookup, when no source has a
            // non-blank string.
            return resource;
        }

        /// <summary>
        /// Creates at most one ResourceManager per assembly, based on the first manifest resource
        /// whose name contains "ResultResources"; an assembly without one is not cached and is
        /// scanned again on every call.
        /// </summary>
        private string TryFindResourceString(Assembly assembly, string resourceName)
        {
            ResourceManager resourceManager = null;

            lock (_resourceManagerLock)
            {
                if (!_resourceManagers.ContainsKey(assembly.FullName))
                {
                    var names = assembly.GetManifestResourceNames();
                    var resxName = names.FirstOrDefault(r => r.Contains("ResultResources"));
                    if (resxName != null)
                    {
                        // ResourceManager expects the base name without the extension, so
                        // "X.ResultResources.resources" becomes "X.ResultResources".
                        resxName = resxName.Replace(".resources", String.Empty);
                        resourceManager = new ResourceManager(resxName, assembly);
                        _resourceManagers.Add(assembly.FullName, resourceManager);
                    }
                }
                else
                {
                    resourceManager = _resourceManagers[assembly.FullName];
                }
            }
            // The lookup itself runs outside the lock; with no manager for the assembly this
            // returns null.
            return resourceManager?.GetString(resourceName);
        }

        /// <summary>
        /// Get the server provided resource name for the result
        /// Will take into account on-axis and Energy Monitor state
        /// </summary>
        /// <param name="resultName">the name of the result</param>
        /// <returns>the server provided ResourceName for the result</returns>
        private string GetResourceName(string resultName)
        {
            return GetResourceName(resultName, null);
        }
        /// <summary>
        /// Get the server provided resource name for the result
        /// Will take into account on-axis and Energy Monitor state
        /// </summary>
        /// <param name="resultName">the name of the result</param>
        /// <param name="isOnAxis">whether the value is for onAxis or offAxis (needed for ToolTipHeader)</param>
        /// <returns>the server provided ResourceName for the result</returns>
        private string GetResourceName(string resultName, bool? isOnAxis)
        {
            string resourceName = resultName;
            // A null isOnAxis means the axis indicator's current state. On axis, _XM_/_Ym_ become
            // X/Y, otherwise Major/Minor, so "gaussianWidth_Ym_" gives "gaussianWidthY" or
            // "gaussianWidthMinor".
            if (isOnAxis == null ? _axisIndicator.OnAxis : (bool)isOnAxis)
            {
                resourceName = resourceName.Replace("_XM_", "X");
                resourceName = resourceName.Replace("_Ym_", "Y");
            }
            else
            {
                resourceName = resourceName.Replace("_XM_", "Major");
                resourceName = resourceName.Replace("_Ym_", "Minor");
            }

            // _PE_ becomes Energy or Power depending on the monitor type, and is removed for any
            // other type; "powerEnergyTotal_PE_" gives "powerEnergyTotalEnergy",
            // "powerEnergyTotalPower" or "powerEnergyTotal".
            switch (_energyMonitor.EMType)
            {
                case EnergyMonitorType.ENERGY:
                    resourceName = resourceName.Replace("_PE_", "Energy");
                    break;
                case EnergyMonitorType.POWER:
                    resourceName = resourceName.Replace("_PE_", "Power");
                    break;
                default:
                    resourceName = resourceName.Replace("_PE_", string.Empty);
                    break;
            }
            return resourceName;
        }
        /// <summary>
        /// Sort the group names into the order we want
        /// </summary>
        /// <param name="groups">list of group names from server</param>
        /// <returns>the sorted list</returns>
        private IList<string> GetSortedGroups(IList<string> groups)
        {
            // Works on a copy, so the caller's list is left unchanged. Known names come first in
            // the fixed order and the rest follow in server order; for example,
            // ["frameInfo","custom","spatial"] becomes ["spatial","frameInfo","custom"].
            IList<string> tmp = new List<string>(groups);
            IList<string> sorted = new List<string>();

            AddNext(tmp, sorted, "powerEnergy");
            AddNext(tmp, sorted, "spatial");
            AddNext(tmp, sorted, "divergence");
            AddNext(tmp, sorted, "gaussian");
            AddNext(tmp, sorted, "topHat");
            AddNext(tmp, sorted, "frameInfo");
            AddNext(tmp, sorted, "gaussian1D");
            AddNext(tmp, sorted, "topHat1D");

            foreach (var equip in tmp)
            {
                sorted.Add(equip);
            }
            return sorted;
        }
        /// <summary>
        /// Sort the results in group, mostly to make them consistent for device to device
        /// </summary>
        /// <param name="groupName">the name of the group</param>
        /// <param name="results">the list of results from the server</param>
        /// <returns>the sorted list</returns>
        private IList<GroupedResultDefinition> GetSortedResults(string groupName, IList<GroupedResultDefinition> results)
        {
            // Matches results by Identifier.Name against the raw token form, such as
            // "d4Sigma_XM_", before any placeholder is replaced; names that are not listed, and
            // every result of an unlisted group, keep their server order at the end.
            IList<GroupedResultDefinition> tmp = new List<GroupedResultDefinition>(results);
            IList<GroupedResultDefinition> sorted = new List<GroupedResultDefinition>();

            // A group name with no case gets no preferred order, so its results come back as a
            // plain copy of the server list.
            switch (groupName)
            {
                case "powerEnergy":
                    AddNext(tmp, sorted, "powerEnergyTotal_PE_");
                    AddNext(tmp, sorted, "avg_PE_Density");
                    AddNext(tmp, sorted, "powerEnergyPeak_PE_");
                    AddNext(tmp, sorted, "powerEnergyMin_PE_");
                    AddNext(tmp, sorted, "peakPulsePower");
                    AddNext(tmp, sorted, "avgPulsePower");
                    AddNext(tmp, sorted, "efficiency");
                    AddNext(tmp, sorted, "percentInAperture");
                    break;
                case "spatial":
                    AddNext(tmp, sorted, "centroidX");
                    AddNext(tmp, sorted, "centroidY");
                    AddNext(tmp, sorted, "peakLocX");
                    AddNext(tmp, sorted, "peakLocY");
                    AddNext(tmp, sorted, "d4Sigma_XM_");
                    AddNext(tmp, sorted, "d4Sigma_Ym_");
                    AddNext(tmp, sorted, "d4Sigma");
                    AddNext(tmp, sorted, "knifeEdge1090_XM_");
                    AddNext(tmp, sorted, "knifeEdge1090_Ym_");
                    AddNext(tmp, sorted, "knifeEdge1090");
                    AddNext(tmp, sorted, "knifeEdge1684_XM_");
                    AddNext(tmp, sorted, "knifeEdge1684_Ym_");
                    AddNext(tmp, sorted, "knifeEdge1684");
                    AddNext(tmp, sorted, "knifeEdgeProg_XM_");
                    AddNext(tmp, sorted, "knifeEdgeProg_Ym_");
                    AddNext(tmp, sorted, "knifeEdgeProg");
                    AddNext(tmp, sorted, "percentOfPeak_XM_");
                    AddNext(tmp, sorted, "percentOfPeak_Ym_");
                    AddNext(tmp, sorted, "percentOfPeak");
                    AddNext(tmp, sorted, "movingSlit_XM_");
                    AddNext(tmp, sorted, "movingSlit_Ym_");
                    AddNext(tmp, sorted, "movingSlit");
                    AddNext(tmp, sorted, "percentOfTotal_XM_");
                    AddNext(tmp, sorted, "percentOfTotal_Ym_");
                    AddNext(tmp, sorted, "percentOfTotal");
                    AddNext(tmp, sorted, "smallestSlit954_XM_");
                    AddNext(tmp, sorted, "smallestSlit954_Ym_");
                    AddNext(tmp, sorted, "smallestAperture865");
                    AddNext(tmp, sorted, "smallestAperatureProg");
                    AddNext(tmp, sorted, "Orientation_DoesNotForceOffAxis");
                    AddNext(tmp, sorted, "Ellipticity_DoesNotForceOffAxis");
                    AddNext(tmp, sorted, "Eccentricity_DoesNotForceOffAxis");
                    AddNext(tmp, sorted, "crossSectionArea");
                    AddNext(tmp, sorted, "cursorCrossHairDistance");
                    AddNext(tmp, sorted, "centroidCrossHairDistance");
                    break;
                case "divergence":
                    AddNext(tmp, sorted, "divergenceAngle_XM_");
                    AddNext(tmp, sorted, "divergenceAngle_Ym_");
                    AddNext(tmp, sorted, "divergenceDAngle");
                    AddNext(tmp, sorted, "angularFluence");
                    break;
                case "gaussian":
                    AddNext(tmp, sorted, "gaussianHeight");
                    AddNext(tmp, sorted, "gaussianWidth_XM_");
                    AddNext(tmp, sorted, "gaussianWidth_Ym_");
                    AddNext(tmp, sorted, "gaussianCentroidX");
                    AddNext(tmp, sorted, "gaussianCentroidY");
                    AddNext(tmp, sorted, "gaussianGoodnessOfFit");
                    AddNext(tmp, sorted, "gaussianRoughnessOfFit");
                    AddNext(tmp, sorted, "gaussianDeltaCentroidX");
                    AddNext(tmp, sorted, "gaussianDeltaCentroidY");
                    AddNext(tmp, sorted, "gaussianDeltaCentroid");
                    break;
                case "topHat":
                    AddNext(tmp, sorted, "topHatFlatness");
                    AddNext(tmp, sorted, "topHatEffectiveArea");
                    AddNext(tmp, sorted, "topHatEffective_PE_");
                    AddNext(tmp, sorted, "topHatFractional_PE_");
                    AddNext(tmp, sorted, "topHatEffAvgFluence");
                    AddNext(tmp, sorted, "topHatUniformity");
                    AddNext(tmp, sorted, "topHatPlateauUniformity");
                    AddNext(tmp, sorted, "topHatEdgeSteepness");
                    break;
                case "frameInfo":
                    AddNext(tmp, sorted, "frameInfoId");
                    AddNext(tmp, sorted, "frameInfoWidth");
                    AddNext(tmp, sorted, "frameInfoHeight");
                    AddNext(tmp, sorted, "frameInfoTimestamp");
                    AddNext(tmp, sorted, "frameInfoBitsPerPixel");
                    AddNext(tmp, sorted, "frameInfoPixelScale");
                    AddNext(tmp, sorted, "frameInfoOffsetX");
                    AddNext(tmp, sorted, "frameInfoOffsetY");
                    AddNext(tmp, sorted, "frameInfoBinning");
                    AddNext(tmp, sorted, "frameInfoGamma");
                    AddNext(tmp, sorted, "frameInfoComment");
                    break;
                case "topHat1D":
                    AddNext(tmp, sorted, "flatness1D_XM_");
                    AddNext(tmp, sorted, "flatness1D_Ym_");
                    AddNext(tmp, sorted, "effective1D_XM_");
                    AddNext(tmp, sorted, "effective1D_Ym_");
                    AddNext(tmp, sorted, "fractional1D_XM_");
                    AddNext(tmp, sorted, "fractional1D_Ym_");
                    AddNext(tmp, sorted, "uniformity1D_XM_");
                    AddNext(tmp, sorted, "uniformity1D_Ym_");
                    AddNext(tmp, sorted, "plateauUniformity1D_XM_");
                    AddNext(tmp, sorted, "plateauUniformity1D_Ym_");
                    AddNext(tmp, sorted, "edgeSteepness1D_XM_");
                    AddNext(tmp, sorted, "edgeSteepness1D_Ym_");
                    break;
                case "gaussian1D":
                    AddNext(tmp, sorted, "gaussHeight1D_XM_");
                    AddNext(tmp, sorted, "gaussHeight1D_Ym_");
                    AddNext(tmp, sorted, "gaussWidth1D_XM_");
                    AddNext(tmp, sorted, "gaussWidth1D_Ym_");
                    AddNext(tmp, sorted, "gaussCentroid1D_XM_");
                    AddNext(tmp, sorted, "gaussCentroid1D_Ym_");
                    AddNext(tmp, sorted, "goodnessOfFit1D_XM_");
                    AddNext(tmp, sorted, "goodnessOfFit1D_Ym_");
                    AddNext(tmp, sorted, "roughnessOfFit1D_XM_");
                    AddNext(tmp, sorted, "roughnessOfFit1D_Ym_");
                    AddNext(tmp, sorted, "gaussDeltaCentroid1D_XM_");
                    AddNext(tmp, sorted, "gaussDeltaCentroid1D_Ym_");
                    break;
            }

            // Anything not placed by the preferred order is appended here, so no result from the
            // server is dropped.
            foreach (var equip in tmp)
            {
                sorted.Add(equip);
            }
            return sorted;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The axis value is not used, because every name is resolved again from the live state
        /// whenever subscribers ask.
        /// </summary>
        void _axisChangeRouter_AxisChange(bool onAxis)
        {
            _callbacks.CallAll(cb => cb.OnDisplayNamesChanged(this));
        }

        /// <summary>
        /// A change of energy monitor type changes how _PE_ is replaced, so the same display-name
        /// notification is sent.
        /// </summary>
        private void _energyRouter_PowerEnergyChange(object sender)
        {
            _callbacks.CallAll(cb => cb.OnDisplayNamesChanged(this));
        }
        #endregion
    }
}
