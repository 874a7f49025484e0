/*
 * Finds calculation plug-ins by loading ResultsLib.*.dll assemblies, first from the factory's own
 * directory and then from the application's custom calculations directory, and answers lookups
 * about them. Every public method first calls EnsureResultsAreLoaded, which scans the libraries
 * once under a lock and fills four maps: result name to calculation name, calculation name to full
 * type name, full type name to assembly, and group to displayable result definitions.
 * GetInterfaceX turns a calculation name or full type name into a new instance from the recorded
 * assembly, and the other methods read the maps. A library that repeats an already registered name
 * is dropped whole.
 */
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Fenreria.Result.Factory
{
    public class ResultFactory : IResultFactory, ISupportGetInterfaceX
    {
        /// <summary>
        /// Supplies the application type used to filter and configure calculations, the prefix for
        /// optional libraries and the custom calculations directory.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;

        public ResultFactory(IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
        }

        /// <summary>
        /// Guards the one-time load; the flag below is read and set only inside this lock.
        /// </summary>
        private readonly object _enumerateLock = new object();
        private bool _resultDllsLoaded;
        /// <summary>
        /// These maps are null until the first load and are not changed afterwards, so they are
        /// read outside the lock once the flag is set.
        /// </summary>
        private Dictionary<string, IList<GroupedResultDefinition>> _groupToResultList;
        private Dictionary<string, Assembly> _fullCalcNameToAssembly;
        /// <summary>
        /// Keys are each calculation's Name after defaulting, e.g. A_B_Calc for type A.B.Calc, or
        /// whatever non-empty Name the calculation already had.
        /// </summary>
        private Dictionary<string, string> _givenCalcNameToFullCalcName;
        private Dictionary<string, string> _resultToGivenCalcName;

        public IList<GroupedResultDefinition> EnumerateGroup(string groupName)
        {
            EnsureResultsAreLoaded();

            // An unknown group yields a new empty list, while a known group returns the stored
            // list object itself rather than a copy.
            if (!_groupToResultList.ContainsKey(groupName))
            {
                return new List<GroupedResultDefinition>();
            }
            return _groupToResultList[groupName];
        }

        public IList<string> EnumerateGroups()
        {
            EnsureResultsAreLoaded();

            var list = new List<string>();
            // Groups exist only for displayable results, so a library whose results are all hidden
            // adds no group.
            foreach (var key in _groupToResultList.Keys)
            {
                list.Add(key);
            }

            return list;
        }

        public object GetInterfaceX(string interfaceX)
        {
            EnsureResultsAreLoaded();

            // Accepts either a registered calculation name or a full type name; a name not found
            // among the calculation names is tried directly as a full type name.
            string fullCalcName = interfaceX;
            if (_givenCalcNameToFullCalcName.ContainsKey(interfaceX))
            {
                fullCalcName = _givenCalcNameToFullCalcName[interfaceX];
            }
            if (_fullCalcNameToAssembly.ContainsKey(fullCalcName))
            {
                // Creates a new instance on every call; unlike the scan, no Configure call is made
                // on it.
                var calc = (ICalculation)_fullCalcNameToAssembly[fullCalcName].CreateInstance(fullCalcName);
                // Repeats the naming default used during the scan so the instance reports the
                // registered name, e.g. type A.B.Calc becomes A_B_Calc.
                if (calc != null && calc.Name == string.Empty)
                {
                    calc.Name = fullCalcName.Replace('.', '_');
                }
                return calc;
            }
            return null;
        }

        public string GetCalculationName(string resultName)
        {
            EnsureResultsAreLoaded();
            // Returns null for an unknown result name, whereas GetLibraryName returns an empty
            // string for the same case.
            if (!_resultToGivenCalcName.ContainsKey(resultName))
            {
                return null;
            }
            return _resultToGivenCalcName[resultName];
        }

        public string GetLibraryName(string resultName)
        {
            EnsureResultsAreLoaded();
            if (!_resultToGivenCalcName.ContainsKey(resultName))
            {
                return String.Empty;
            }

            // Follows the chain result name, calculation name, full type name, assembly; any
            // missing link gives an empty string.
            string calcName = _resultToGivenCalcName[resultName];
            if (!_givenCalcNameToFullCalcName.ContainsKey(calcName))
            {
                return String.Empty;
            }

            var fullCalcName = _givenCalcNameToFullCalcName[calcName];
            if (!_fullCalcNameToAssembly.ContainsKey(fullCalcName))
            {
                return String.Empty;
            }

            Assembly assembly = _fullCalcNameToAssembly[fullCalcName];
            AssemblyName assemblyName = assembly.GetName();
            // Strips the file-name prefix, so assembly ResultsLib.Spatial gives Spatial; every
            // occurrence of that text is removed, not only a leading one.
            return assemblyName.Name.Replace("ResultsLib.", string.Empty);
        }

        private void AddResultToGroup(GroupedResultDefinition resultInfo)
        {
            // Creates the group's list on first use, so results stay in the order their libraries
            // and types were scanned.
            if (!_groupToResultList.ContainsKey(resultInfo.Group))
            {
                _groupToResultList.Add(resultInfo.Group, new List<GroupedResultDefinition>());
            }

            _groupToResultList[resultInfo.Group].Add(resultInfo);
        }

        private void EnsureResultsAreLoaded()
        {
            // Only allow one caller to load results.
            lock (_enumerateLock)
            {
                if (!_resultDllsLoaded)
                {
                    LoadResultDlls();
                }
                // The flag is set only after LoadResultDlls returns; if loading throws, it stays
                // false and the next call rebuilds every map from scratch.
                _resultDllsLoaded = true;
            }
        }

        private void LoadResultDlls()
        {
            // The maps are recreated here so that a load retried after an exception starts empty.
            _fullCalcNameToAssembly = new Dictionary<string, Assembly>();
            _givenCalcNameToFullCalcName = new Dictionary<string, string>();
            _resultToGivenCalcName = new Dictionary<string, string>();
            _groupToResultList = new Dictionary<string, IList<GroupedResultDefinition>>();

            // The factory directory is scanned before the custom directory, and the first library
            // to register a name wins, so a custom library reusing a built-in name is dropped.
            string path = "./";
            try
            {
                // If the executing assembly's location cannot be read, the scan falls back to the
                // current directory.
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch
            {
            }

            // load results from factory location
            LoadResultDlls(path);

            // load individual user-defined results.
            LoadResultDlls(_applicationInfo.GetCustomCalculationsDirectory());
        }

        private void LoadResultDlls(string path)
        {
            // A null, empty or non-existent directory contributes nothing.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var pathInfo = new DirectoryInfo(path);
            if (!pathInfo.Exists)
            {
                return;
            }

            // Only top-level files named ResultsLib.*.dll are considered, and OrganizeList decides
            // which are kept and in what order.
            var finfo = OrganizeList(pathInfo.GetFiles("ResultsLib.*.dll", System.IO.SearchOption.TopDirectoryOnly));

            foreach (var fi in finfo)
            {
                Assembly myAssembly = null;
                try
                {
                    // An assembly that cannot be loaded is logged and skipped without affecting
                    // the other files.
                    myAssembly = Assembly.LoadFrom(fi.FullName);
                }
                catch (Exception e)
                {
                    Log.WriteLine("Failed to load Results from " + fi.FullName + " Exception: " + e.Message);
                    continue;
                }

                try
                {
                    if (myAssembly != null)
                    {
                        Type[] types = myAssembly.GetTypes();

                        // This library's entries are staged in these local collections and copied
                        // to the shared maps only after every type has been scanned, so an
                        // exception midway leaves no partial registration from this library.
                        var resultToGivenCalcName = new Dictionary<string, string>();
                        var resultInfos = new List<GroupedResultDefinition>();
                        var fullCalcNames = new List<string>();
                        var givenToFullCalcName = new Dictionary<string, string>();

                        foreach (Type type in types)
                        {
                            if (TypeImplementsInterface(type, typeof(ICalculation)))
                            {
                                // A calculation without ApplicationSupportAttribute is accepted
                                // for every application type.
                                var apptypes = type.GetCustomAttributes().OfType<ApplicationSupportAttribute>().FirstOrDefault();

                                //if we're not supported, skip
                                if (apptypes != null && !apptypes.IsAllowed(_applicationInfo.ApplicationType))
                                {
                                    continue;
                                }

                                // These duplicate checks compare only against the shared maps,
                                // which hold libraries already committed.
                                if (_fullCalcNameToAssembly.ContainsKey(type.FullName))
                                {
                                    throw new DuplicateException("Duplicate calculation name found: \"" + type.FullName + "\" All results found in the lib \"" + myAssembly.FullName + "\" will be omitted");
                                }

                                // This instance only supplies names and result metadata and is not
                                // kept after the scan.
                                var calc = (ICalculation)myAssembly.CreateInstance(type.FullName);

                                IApplicationConfigurable configurableCalc = calc as IApplicationConfigurable;
                                if (configurableCalc != null)
                                {
                                    // Configured with the current application type before its name
                                    // and results are read.
                                    configurableCalc.Configure(_applicationInfo.ApplicationType);
                                }

                                fullCalcNames.Add(type.FullName);

                                // An empty Name defaults to the full type name with dots replaced,
                                // e.g. A.B.Calc becomes A_B_Calc.
                                if (calc.Name == string.Empty)
                                {
                                    calc.Name = type.FullName.Replace('.', '_');
                                }

                                if (_givenCalcNameToFullCalcName.ContainsKey(calc.Name))
                                {
                                    throw new DuplicateException("Duplicate calculation name found: \"" + calc.Name + "\" All results found in the lib \"" + myAssembly.FullName + "\" will be omitted");
                                }

                                givenToFullCalcName[calc.Name] = type.FullName;

                                foreach (IResult calculationResult in calc.Results.Values)
                                {
                                    if (_resultToGivenCalcName.ContainsKey(calculationResult.Name))
                                    {
                                        throw new DuplicateException("Duplicate result name found: \"" + calculationResult.Name + "\" All results found in the lib \"" + myAssembly.FullName + "\" will be omitted");
                                    }

                                    // Add throws ArgumentException if two calculations in this
                                    // library share a result name; the general handler logs it and
                                    // the library is dropped.
                                    resultToGivenCalcName.Add(calculationResult.Name, calc.Name);

                                    // Non-displayable results are still mapped to their
                                    // calculation above but get no group entry.
                                    if (calculationResult.Displayable)
                                    {
                                        // A result with no group of its own falls back to its
                                        // calculation's DefaultGroup.
                                        string group = string.IsNullOrEmpty(calculationResult.Group)
                                            ? calc.DefaultGroup
                                            : calculationResult.Group;

                                        var resultId = new ResultIdentifier(calculationResult.Name);
                                        var calcDef = new CalculationDefinition(
                                          calc.Name,
                                          CalculationMode.Dynamic,
                                          new ResultLibrary((EvsaLix.FilePath)fi.FullName));

                                        // Only results flagged ISO carry an ISO reference; the
                                        // others pass null.
                                        var isoRef = calculationResult.ISO
                                            ? new IsoReference(calculationResult.ISOReference)
                                            : null;

                                        var resultInfo = new GroupedResultDefinition(resultId,
                                          calculationResult.ResultType,
                                          calcDef,
                                          group,
                                          calculationResult.StatisticsSupported,
                                          !calculationResult.Displayable,
                                          isoRef);

                                        resultInfos.Add(resultInfo);
                                    }
                                }
                            }
                        }

                        // A library whose calculations expose no results registers nothing, so its
                        // calculations are also unreachable through GetInterfaceX.
                        if (resultToGivenCalcName.Count > 0)
                        {
                            foreach (var result in resultToGivenCalcName.Keys)
                            {
                                _resultToGivenCalcName[result] = resultToGivenCalcName[result];
                            }

                            foreach (var result in resultInfos)
                            {
                                AddResultToGroup(result);
                            }

                            foreach (string name in fullCalcNames)
                            {
                                _fullCalcNameToAssembly[name] = myAssembly;
                            }

                            foreach (string name in givenToFullCalcName.Keys)
                            {
                                _givenCalcNameToFullCalcName[name] = givenToFullCalcName[name];
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A DuplicateException builds an Error with Information criticality, and any
                    // other failure, including type-loading errors from GetTypes, is logged by
                    // message; either way the loop moves on to the next file.
                    if (e is DuplicateException)
                    {
                        new Error(ErrorCriticality.Information, e, ErrorMessage.UnableToLoad);
                    }
                    else
                    {
                        Log.WriteLine(e.Message);
                    }
                }
            }
        }

        private List<FileInfo> OrganizeList(FileInfo[] fileInfo)
        {
            // List.Contains compares these names to file names case-sensitively.
            var ResultsToLoadFirst = new List<string>
      {
       "ResultsLib.PowerEnergy.dll",      
       "ResultsLib.Spatial.dll",
       "ResultsLib.Static.dll",      
      };

            //separated from the base results because these utilize the base results
            if (_applicationInfo.ApplicationType != ApplicationTypes.BeamCast)
            {
                // For application types other than BeamCast these libraries also join the first
                // group.
                ResultsToLoadFirst.Add("ResultsLib.Divergence.dll");
                ResultsToLoadFirst.Add("ResultsLib.1D.dll");
                ResultsToLoadFirst.Add("ResultsLib.PositionalStability.dll");
                ResultsToLoadFirst.Add("ResultsLib.Gaussian.dll");
                ResultsToLoadFirst.Add("ResultsLib.Histogram.dll");
                ResultsToLoadFirst.Add("ResultsLib.TopHat.dll");
                ResultsToLoadFirst.Add("ResultsLib.BeamWatch.dll");
                ResultsToLoadFirst.Add("ResultsLib.BeamPeek.dll");
                ResultsToLoadFirst.Add("ResultsLib.RingCore.dll");
            }

            var FirstRetVal = new List<FileInfo>();
            var SecondRetVal = new List<FileInfo>();

            //first step, skip the test libraries and put the base results ahead of the rest.
            foreach (FileInfo info in fileInfo)
            {
                // Test libraries whose names end in STests.dll, in any letter case, are never
                // loaded.
                if (info.Name.EndsWith("STests.dll", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                // Files in the first group keep the order returned by GetFiles, not the order of
                // this list.
                if (ResultsToLoadFirst.Contains(info.Name))
                {
                    FirstRetVal.Add(info);
                }
                else
                {
                    SecondRetVal.Add(info);
                }
            }

            //at this point, we have the first set, we will load those and then the rest        
            foreach (var info in SecondRetVal)
            {
                // Other libraries are kept only for BeamCaster or when their name starts, ignoring
                // case, with ResultsLib. plus the prefix without trailing underscores, e.g. prefix
                // Xy_ gives ResultsLib.Xy; all others are dropped.
                bool alwaysAdd = (_applicationInfo.ApplicationType == ApplicationTypes.BeamCaster) || (info.Name.StartsWith("ResultsLib." + _applicationInfo.Prefix.TrimEnd('_'), StringComparison.OrdinalIgnoreCase));
                if (alwaysAdd)
                {
                    FirstRetVal.Add(info);
                }
            }

            // Order matters because the first library to register a name wins and later duplicates
            // are dropped.
            return FirstRetVal;
        }

        private bool TypeImplementsInterface(Type aType, Type interfaceType)
        {
            // GetInterfaces includes interfaces inherited through base types and other interfaces,
            // so indirect implementers of ICalculation also match.
            var interfaces = aType.GetInterfaces();
            foreach (var intf in interfaces)
            {
                if (intf == interfaceType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
