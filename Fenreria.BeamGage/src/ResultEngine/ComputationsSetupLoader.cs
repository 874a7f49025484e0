/*
 * Converts an older, string-keyed saved computations setup into the state dictionaries that the
 * current result engine plugins and the result translator accept, and also builds a stored layout
 * for the results window. SetState drives everything: it writes the manual, auto and beam-width
 * apertures directly, then hands each remaining section to a private helper that reads the old
 * keys, converts the values and calls SetState on the matching plugin found through the engine's
 * GetInterfaceX lookup. Most values may arrive either as boxed numbers or as strings, so each read
 * tries a cast first, falls back to parsing, and drops the entry when both fail. The
 * spatial-settings helper must run before the calibration helper, because translating the
 * power/energy unit stores the prefix multiplier and monitor type in fields that the calibration
 * step then reads. GetState returns null, and ResultUIState holds a layout only after SetState has
 * processed UI_SETTINGS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using BG.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Computations;
using Fenreria.Interfaces.Deprecated;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System.Windows;

namespace Fenreria.ResultEngine
{
    public class ComputationsSetupLoader : IComputationsSetupLoader, IPersistent
    {
        /// <summary>
        /// Lookup for the aperture, energy monitor, pass/fail, statistic and result settings
        /// plugins by interface name. Each result is cast with as, so a name the engine cannot
        /// supply, or one with the wrong type, yields null.
        /// </summary>
        readonly ISupportGetInterfaceX _engine;
        /// <summary>
        /// Receives the spatial scale, origin and unit state in a single SetState call. It also
        /// supplies the result group names used when the results window layout is rebuilt.
        /// </summary>
        readonly ICoreLogicTrunk _translator;
        /// <summary>
        /// Scale applied to the saved calibration multiplier. TranslateEnergyUnitQuantifier sets it
        /// from the unit prefix, e.g. 1000 for k. It stays 1 when the unit has no recognised prefix
        /// or no unit was translated.
        /// </summary>
        private double _energyMonitorMultiplier = 1;
        /// <summary>
        /// Joules or Watts, taken from the saved power/energy unit text by
        /// TranslateEnergyUnitQuantifier and written into the energy monitor state as TYPE. It
        /// keeps its default enum value if no unit text was translated.
        /// </summary>
        private EnergyMonitorType _energyMonitorType;

        /// <summary>
        /// Both dependencies are stored as given. Nothing is looked up until SetState runs.
        /// </summary>
        public ComputationsSetupLoader(ISupportGetInterfaceX engine, ICoreLogicTrunk translator)
        {
            _engine = engine;
            _translator = translator;
        }

        /// <summary>
        /// Assigned only by CreateResultUIDictionary. It stays null when the saved setup has no
        /// UI_SETTINGS node.
        /// </summary>
        private IPersistentStateDictionary _resultUIState = null;
        public IPersistentStateDictionary ResultUIState
        {
            get
            {
                // While no layout has been built, each read returns a new empty dictionary that is
                // not stored. Callers never get null, but anything they add to that dictionary is
                // lost.
                IPersistentStateDictionary retval = _resultUIState;
                if (retval == null)
                {
                    retval = new PersistentStateDictionary();
                }
                return retval;
            }
        }

        /// <summary>
        /// Applies a whole saved setup. The MANUAL_APERTURE, AUTO_APERTURE and BEAM_WIDTH_APERTURE
        /// nodes and their plugins are used without null checks, so the setup and the engine must
        /// provide them. Every other section is optional and is skipped when its key is absent.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // The manual aperture is changed property by property on the live plugin object rather
            // than through a state dictionary, so each property is set as soon as its key is read.
            IManualAperture manualAperture = _engine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString()) as IManualAperture;
            var manualApNode = nodes["MANUAL_APERTURE"] as IPersistentStateDictionary;

            // SHAPE holds the name of an old EApertureShapes member. Enum.Parse turns it back into
            // that member, and the deprecated mapper converts it to the current shape type. An
            // unknown name throws out of SetState.
            if (manualApNode.ContainsKey("SHAPE"))
                manualAperture.Shape = ComputationDeprecated.EApertureShapesToApertureShape((EApertureShapes)Enum.Parse(typeof(EApertureShapes), manualApNode["SHAPE"] as string));

            // bool.Parse accepts True or False in any letter case. Any other text throws.
            if (manualApNode.ContainsKey("ENABLED"))
                manualAperture.IsEnabled = bool.Parse(manualApNode["ENABLED"] as string);

            if (manualApNode.ContainsKey("CENTER"))
            {
                // The old center is in pixels, but the aperture now takes a fraction of the frame,
                // so each coordinate is divided by the last saved frame size. Example: CENTER
                // "320,240" with LAST_FRAME_WIDTH 640 and LAST_FRAME_HEIGHT 480 gives 0.5 and 0.5.
                // Point.X is a double, so the division keeps the fraction.
                try
                {
                    Point oldCenter = Point.Parse(manualApNode["CENTER"] as string);
                    // The unboxing cast works only when the width was stored as an int. A string
                    // value throws and sends control to the parsing fallback below.
                    manualAperture.CenterXPercent = oldCenter.X / (int)manualApNode["LAST_FRAME_WIDTH"];
                    manualAperture.CenterYPercent = oldCenter.Y / (int)manualApNode["LAST_FRAME_HEIGHT"];
                }
                catch
                {
                    // Second attempt with the frame sizes stored as text. If this also fails, the
                    // center keeps its earlier value, apart from any X percent the first attempt
                    // wrote before it threw.
                    try
                    {
                        Point oldCenter = Point.Parse(manualApNode["CENTER"] as string);
                        manualAperture.CenterXPercent = oldCenter.X / int.Parse(manualApNode["LAST_FRAME_WIDTH"] as string);
                        manualAperture.CenterYPercent = oldCenter.Y / int.Parse(manualApNode["LAST_FRAME_HEIGHT"] as string);
                    }
                    catch
                    {
                        //swallow
                    }
                }
            }

            if (manualApNode.ContainsKey("SIZE"))
            {
                // Same pixel-to-fraction conversion for the size: SIZE "64,48" in a 640 by 480
                // frame becomes 0.1 wide and 0.1 high. The same int-then-string fallback applies.
                try
                {
                    Size oldSize = Size.Parse(manualApNode["SIZE"] as string);
                    manualAperture.WidthPercent = oldSize.Width / (int)manualApNode["LAST_FRAME_WIDTH"];
                    manualAperture.HeightPercent = oldSize.Height / (int)manualApNode["LAST_FRAME_HEIGHT"];
                }
                catch
                {
                    try
                    {
                        Size oldSize = Size.Parse(manualApNode["SIZE"] as string);
                        manualAperture.WidthPercent = oldSize.Width / int.Parse(manualApNode["LAST_FRAME_WIDTH"] as string);
                        manualAperture.HeightPercent = oldSize.Height / int.Parse(manualApNode["LAST_FRAME_HEIGHT"] as string);
                    }
                    catch
                    {
                        //swallow
                    }
                }
            }

            if (manualApNode.ContainsKey("ROTATION"))
            {
                // ToString lets ROTATION be stored either as a number or as text. A value that
                // does not parse as a double throws out of SetState.
                manualAperture.Rotation = (double.Parse(manualApNode["ROTATION"].ToString()));
            }

            // Only the manager's current auto aperture gets the saved enabled flag. No shape is
            // read for it.
            IAperture offAutoAper = (_engine.GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE_MANAGER.ToString()) as IManageAutoApertures).CurrentAutoAperture;
            var autoApNode = nodes["AUTO_APERTURE"] as IPersistentStateDictionary;
            if (autoApNode.ContainsKey("ENABLED"))
                offAutoAper.IsEnabled = bool.Parse(autoApNode["ENABLED"] as string);

            // The beam width marker node reuses the autoApNode variable. It carries shape and
            // enabled flags in the same format as the manual aperture.
            IAperture offBWAper = (_engine.GetInterfaceX(ResultEngineInterfaces.BEAM_WIDTH_MARKER_MANAGER.ToString()) as IManageBeamWidthMarkers).CurrentBeamWidthMarker;
            autoApNode = nodes["BEAM_WIDTH_APERTURE"] as IPersistentStateDictionary;
            if (autoApNode.ContainsKey("SHAPE"))
                offBWAper.Shape = ComputationDeprecated.EApertureShapesToApertureShape((EApertureShapes)Enum.Parse(typeof(EApertureShapes), autoApNode["SHAPE"] as string));
            if (autoApNode.ContainsKey("ENABLED"))
                offBWAper.IsEnabled = bool.Parse(autoApNode["ENABLED"] as string);


            // Must run before SetPowerEnergyRibbonSettings. Translating the saved power/energy
            // unit here sets _energyMonitorMultiplier and _energyMonitorType, and the calibration
            // step reads both.
            if (nodes.ContainsKey("SPATIAL_SETTINGS"))
                SetOriginOpticalScaleResultTranslatorState(nodes);

            if (nodes.ContainsKey("MASTER_PASS_FAIL"))
                SetMasterPassFailState(nodes["MASTER_PASS_FAIL"] as IPersistentStateDictionary);

            if (nodes.ContainsKey("MASTER_STATISTIC"))
                SetMasterStatisticState(nodes["MASTER_STATISTIC"] as IPersistentStateDictionary);

            // Runs on every load. Sections missing from the setup leave their calculation entries
            // empty or absent.
            SetComputationsPESetttings(nodes);
            SetPowerEnergyRibbonSettings(nodes);
            // ResultUIState is replaced only when UI_SETTINGS exists. Otherwise it keeps whatever
            // it held before this call.
            if (nodes.ContainsKey("UI_SETTINGS"))
                CreateResultUIDictionary(nodes["UI_SETTINGS"] as IPersistentStateDictionary);
        }

        /// <summary>
        /// This copies the old calibration into the engine's energy monitor. The saved multiplier is
        /// rescaled by the unit prefix found earlier. The monitor gets a state only when a
        /// CALIBRATION key exists; if that entry is not a dictionary, the state it gets is empty.
        /// </summary>
        private void SetPowerEnergyRibbonSettings(IPersistentStateDictionary compSettings)
        {
            if (compSettings.ContainsKey("CALIBRATION"))
            {
                IPersistentStateDictionary peStates = new PersistentStateDictionary();
                // A CALIBRATION entry that is not a dictionary skips all reading, but the monitor
                // still receives the empty peStates below.
                IPersistentStateDictionary cal = compSettings["CALIBRATION"] as IPersistentStateDictionary;
                if (cal != null)
                {
                    try
                    {
                        double lastNumber = 0;
                        double oldMultiplier = 0;
                        // The first pass unboxes both values as doubles. If either is stored as
                        // text, the cast throws and the catch parses the strings instead.
                        try
                        {
                            if (cal.ContainsKey("LAST_NUMBER"))
                            {
                                lastNumber = (double)cal["LAST_NUMBER"];
                                peStates.Add(EnergyMonitorStateNames.CALIBRATION.ToString(), lastNumber);
                            }
                            if (cal.ContainsKey("MULTIPLIER"))
                            {
                                oldMultiplier = (double)cal["MULTIPLIER"];
                                // The saved multiplier is rescaled by the unit prefix. Example:
                                // MULTIPLIER 2.5 with a unit of mJ, factor 0.001, gives 0.0025.
                                // With no prefix the factor is 1 and 2.5 is kept.
                                peStates.Add(EnergyMonitorStateNames.MULTIPLIER.ToString(), (oldMultiplier * _energyMonitorMultiplier));
                            }
                        }
                        catch
                        {
                            if (cal.ContainsKey("LAST_NUMBER"))
                            {
                                // Text values are parsed with double.Parse. A failure here escapes
                                // to the outer catch, which stops before STATUS and TYPE are
                                // added.
                                lastNumber = double.Parse(cal["LAST_NUMBER"] as string);
                                peStates.Add(EnergyMonitorStateNames.CALIBRATION.ToString(), lastNumber);
                            }
                            if (cal.ContainsKey("MULTIPLIER"))
                            {
                                oldMultiplier = double.Parse(cal["MULTIPLIER"] as string);
                                peStates.Add(EnergyMonitorStateNames.MULTIPLIER.ToString(), (oldMultiplier * _energyMonitorMultiplier));
                            }
                        }

                        // The calibration counts as calibrated only when both values were read and
                        // both are nonzero. A missing key leaves its value at 0, which gives
                        // NONE.
                        EnergySource source = (lastNumber == 0 || oldMultiplier == 0) ? EnergySource.NONE : EnergySource.INTERPOLATED;
                        // STATUS and WAS_INTERPOLATED record the same choice, one as the enum and
                        // one as a flag.
                        peStates.Add(EnergyMonitorStateNames.STATUS.ToString(), source);
                        // The type comes from the unit text that was translated earlier in
                        // SetState.
                        peStates.Add(EnergyMonitorStateNames.TYPE.ToString(), _energyMonitorType);
                        peStates.Add(EnergyMonitorStateNames.WAS_INTERPOLATED.ToString(), (source == EnergySource.INTERPOLATED));
                    }
                    catch
                    {
                        //swallow
                    }
                }
                // This also runs when the calibration could not be read, so the monitor may receive
                // an empty or partial state.
                var peSource = _engine.GetInterfaceX(ResultEngineInterfaces.ENERGY_MONITOR.ToString()) as IPersistent;
                // If the engine has no energy monitor, the built state is discarded without error.
                if(peSource != null)
                    peSource.SetState(peStates);
            }
        }

        /// <summary>
        /// This method initializes the ResultUIState element by enrolling changes made to it in the
        /// uiSettings element.
        /// </summary>
        /// <param name="uiSettings"></param>
        private void CreateResultUIDictionary(IPersistentStateDictionary uiSettings)
        {
            // The layout has two parts: per-group expanded flags with per-result visibility and
            // statistics columns, then the column widths. The translator's group names provide the
            // group keys, and old result keys are mapped through
            // ComputationDeprecated.resultLookup.
            ICoreLogicTrunk cmo = _translator;
            IEnumerateResultNames re = (IEnumerateResultNames)cmo.GetInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString());
            // Translator group names, used only to match old privilege names to the current
            // groups.
            IList<string> groups = re.EnumerateGroups;
            IPersistentStateDictionary resultStates = new PersistentStateDictionary();
            
            IPersistentStateDictionary groupStates = new PersistentStateDictionary();

            // Every ResultGroupPrivileges member is tried as a key in the old settings. Members
            // with no saved entry, or with an entry that is not a dictionary, contribute nothing.
            for (int i = 0; i < Enum.GetValues(typeof(ResultGroupPrivileges)).Length; i++)
            {
                ResultGroupPrivileges rgp = (ResultGroupPrivileges)Enum.GetValues(typeof(ResultGroupPrivileges)).GetValue(i);

                // The UI settings calls the results group name something different than the result translator!  We need to force the connection.
                if (uiSettings.ContainsKey(rgp.ToString()))
                {
                    //The uiSettings var already contains the name as ResultGroupPrivileges.ToString()...so we use foreach to get the uiSettings child group to
                    //draw the row out from.
                    IPersistentStateDictionary uiResultGroup = uiSettings[rgp.ToString()] as IPersistentStateDictionary;
                    if (uiResultGroup != null)
                    {

                        
                        // Put a state in here for the expanded node.
                        string expanded = uiResultGroup["IS_EXPANDED"] as string;
                        foreach (string group in groups)
                        {
                            // A translator group matches when its upper-cased name appears inside
                            // the privilege name, e.g. a group Abc matches a privilege named
                            // ABC_RESULTS. Only the first matching group gets the expanded flag.
                            if (rgp.ToString().Contains(group.ToUpper())) // doesn't match the actual plugin, but does match the result manager plugin
                            {
                                IPersistentStateDictionary groupResult = new PersistentStateDictionary();

                                // Only the exact text True expands the group. Any other text, or a
                                // non-string value read as null, gives false.
                                groupResult["EXPANDED"] = (expanded == "True") ? true : false;
 
                                groupStates.Add(group, groupResult);

                                break;
                            }
                        }

                        // The statistics flags are stored once per group and are copied onto every
                        // result of that group below.
                        bool statsMax = false;
                        bool statsMean = false;
                        bool statsMin = false;
                        bool statsStdDev = false;
                        // Figure out stats
                        for (int j = 0; j < Enum.GetValues(typeof(StatsEnabled)).Length; j++)
                        {
                            StatsEnabled statsType = (StatsEnabled)Enum.GetValues(typeof(StatsEnabled)).GetValue(j);
                            if (uiResultGroup.ContainsKey(statsType.ToString()))
                            {
                                switch (statsType)
                                {
                                    case StatsEnabled.MAX_ENABLED:
                                        // The comparison is exact, so only the string True turns a
                                        // column on. Other text or a non-string value leaves it
                                        // off.
                                        statsMax = (uiResultGroup[statsType.ToString()] as string == "True") ? true : false;
                                        break;
                                    case StatsEnabled.MEAN_ENABLED:
                                        statsMean = (uiResultGroup[statsType.ToString()] as string == "True") ? true : false;
                                        break;
                                    case StatsEnabled.MIN_ENABLED:
                                        statsMin = (uiResultGroup[statsType.ToString()] as string == "True") ? true : false;
                                        break;
                                    case StatsEnabled.STDDEV_ENABLED:
                                        statsStdDev = (uiResultGroup[statsType.ToString()] as string == "True") ? true : false;
                                        break;
                                }
                            }
                        }

                        // Each ResultPrivileges member present in the group becomes one result
                        // entry.
                        for (int j = 0; j < Enum.GetValues(typeof(ResultPrivileges)).Length; j++)
                        {
                            ResultPrivileges resPriv = (ResultPrivileges)Enum.GetValues(typeof(ResultPrivileges)).GetValue(j);
                            if (uiResultGroup.ContainsKey(resPriv.ToString()))
                            {
                                IPersistentStateDictionary resDetails = uiResultGroup[resPriv.ToString()] as IPersistentStateDictionary;
                                // The old VISIBLE text becomes a bool. Null or exactly False hides
                                // the result, and any other text shows it, so a lower-case false
                                // counts as visible.
                                string isChecked = resDetails[ResultUIStateNames.VISIBLE.ToString()] as string;
                                IPersistentStateDictionary newResDetails = new PersistentStateDictionary();
                                newResDetails.Add(ResultUIStateNames.VISIBLE.ToString(), (isChecked != null && isChecked != "False"));

                                // Each result gets its own statistics dictionary, keyed and valued
                                // by the column name. Example: Max and Mean enabled gives Max to
                                // Max and Mean to Mean.
                                IPersistentStateDictionary statsActive = new PersistentStateDictionary();
                                if (statsMax)
                                    statsActive["Max"] = "Max";
                                if (statsMean)
                                    statsActive["Mean"] = "Mean";
                                if (statsMin)
                                    statsActive["Min"] = "Min";
                                if (statsStdDev)
                                    statsActive["StdDev"] = "StdDev";
                                newResDetails.Add(ResultUIStateNames.STATISTICS.ToString(), statsActive);

                                // Results with no entry in the deprecated lookup are dropped,
                                // because there is no new result key to store them under.
                                if (ComputationDeprecated.resultLookup.ContainsKey(resPriv))
                                {
                                    resultStates.Add(ComputationDeprecated.resultLookup[resPriv], newResDetails);
                                }
                            }
                        }
                    }
                }
            }

            // Groups and results sit under separate keys of the manager state. The manager state
            // is stored under RESULT_WINDOW_MANAGER in a fresh ResultUIState, which replaces any
            // earlier layout.
            IPersistentStateDictionary resultManagerState = new PersistentStateDictionary();
            resultManagerState.Add(ResultsWindowManagerStateNames.RESULTGROUPS.ToString(), groupStates);
            resultManagerState.Add(ResultsWindowManagerStateNames.RESULTS.ToString(), resultStates);
            _resultUIState = new PersistentStateDictionary();
            _resultUIState.Add(ResultsWindowStateNames.RESULT_WINDOW_MANAGER.ToString(), resultManagerState);

            IPersistentStateDictionary cellWidths = new PersistentStateDictionary();

            // Old width keys are renamed to the column names of the new window. A width missing
            // from the old settings is not written.
            ExtractValue(uiSettings, cellWidths, "MAX_WIDTH", "Max");
            ExtractValue(uiSettings, cellWidths, "HEADER_WIDTH", "Header");
            ExtractValue(uiSettings, cellWidths, "STDDEV_WIDTH", "StdDev");
            ExtractValue(uiSettings, cellWidths, "RESULT_WIDTH", "Value");
            ExtractValue(uiSettings, cellWidths, "MEAN_WIDTH", "Mean");
            ExtractValue(uiSettings, cellWidths, "MIN_WIDTH", "Min");
            ExtractValue(uiSettings, cellWidths, "UNITS_WIDTH", "Units");

            // The widths sit beside the manager state, so ResultUIState ends up with two entries.
            _resultUIState.Add(ResultsWindowStateNames.CELL_WIDTHS.ToString(), cellWidths);
        }

        /// <summary>
        /// Reads one column width and copies it under its new key. The value is first unboxed as a
        /// double, and if that fails it is cast to string and parsed, e.g. "120.5" gives 120.5.
        /// Nothing here catches the second attempt, so a value that is neither a boxed double nor
        /// parseable text throws to the caller.
        /// </summary>
        private static void ExtractValue(IPersistentStateDictionary uiSettings, IPersistentStateDictionary cellWidths, string oldKey, string newKey)
        {
            if (!uiSettings.ContainsKey(oldKey))
                return;

            object val = uiSettings[oldKey];
            double retval = 0;
            try
            {
                retval = (double)val;
            }
            catch
            {
                retval = double.Parse((string)val);
            }
            cellWidths.Add(newKey, retval);
        }



        /// <summary>
        /// Sets the passfail state.
        /// </summary>
        /// <param name="mpf">The mpf.</param>
        private void SetMasterPassFailState(IPersistentStateDictionary mpf)
        {
            // Each old flag is copied only when its key exists. A value that is not a string makes
            // the cast throw, and that one entry is left out, so the plugin sees only the flags
            // that converted.
            IPersistentStateDictionary mpfState = new PersistentStateDictionary();

            #region Action On Pass
            if (mpf.ContainsKey("ActionOnPass"))
            {
                try
                {
                    // True maps to the Pass trigger. Any other string, including False, maps to
                    // Fail.
                    mpfState[PassFailStateNames.ACTION_ON_PASS.ToString()] = ((string)mpf["ActionOnPass"] == "True") ? PassFailActionTrigger.Pass : PassFailActionTrigger.Fail;
                }
                catch
                {
                    // Discard it.
                }
            }
            #endregion

            #region Beep
            if (mpf.ContainsKey("Beep"))
            {
                try
                {
                    // The boolean flags compare against the exact text True. A null value gives
                    // false without throwing.
                    mpfState[PassFailStateNames.BEEP.ToString()] = ((string)mpf["Beep"] == "True");
                }
                catch
                {
                    // Discard it.
                }
            }
            #endregion

            #region Enabled
            if (mpf.ContainsKey("Enabled"))
            {
                try
                {
                    mpfState[PassFailStateNames.ENABLED.ToString()] = ((string)mpf["Enabled"] == "True");
                }
                catch
                {
                    // Discard it.
                }
            }
            #endregion

            #region Stop
            if (mpf.ContainsKey("Stop"))
            {
                try
                {
                    // STOP and TTL follow the same exact-text rule as BEEP and ENABLED.
                    mpfState[PassFailStateNames.STOP.ToString()] = ((string)mpf["Stop"] == "True");
                }
                catch
                {
                    // Discard it.
                }
            }
            #endregion

            #region TTL
            if (mpf.ContainsKey("TTL"))
            {
                try
                {
                    mpfState[PassFailStateNames.TTL.ToString()] = ((string)mpf["TTL"] == "True");
                }
                catch
                {
                    // Discard it.
                }
            }
            #endregion

            #region Push state into pass/fail plugin
            // If the pass/fail plugin is missing, the converted state is discarded without error.
            var mpfPlugin = _engine.GetInterfaceX(ResultEngineInterfaces.MASTER_PASSFAIL.ToString()) as IPersistent;

            if (mpfPlugin != null)
                mpfPlugin.SetState(mpfState);
            #endregion
        }

        /// <summary>
        /// Sets the master statistic state.
        /// </summary>
        /// <param name="state">The state.</param>
        private void SetMasterStatisticState(IPersistentStateDictionary state)
        {
            // The mode is read first because it decides which old key holds the frame count.
            IPersistentStateDictionary stateInfo = new PersistentStateDictionary();

            #region Get mode
            // Continuous is the mode used when MODE is absent or not recognised. MODE is only
            // written to the state when the key exists.
            StatisticMode mode = StatisticMode.Continuous;

            if (state.ContainsKey("MODE"))
            {
                mode = TranslateStatsMode(state["MODE"] as string);
                // Example: MODE CONTINUOUS becomes RunningWindow, so the frame count is then read
                // from WINDOW_SIZE.
                stateInfo[MasterStatisticStateNames.MODE.ToString()] = mode;
            }
            #endregion

            #region Get number of frames or window size
            int numFrames;
            // The old CONTINUOUS mode, a running window, keeps its frame count under WINDOW_SIZE,
            // while the other modes use NUM_FRAMES. Either value goes to the same FRAME_COUNT
            // entry. If the key is
            // missing or unparsable, the count is 0.
            if (mode == StatisticMode.RunningWindow)
            {
                numFrames = 0;
                if (state.ContainsKey("WINDOW_SIZE"))
                {
                    try
                    {
                        // TryParse does not throw, even on null, and sets numFrames to 0 on
                        // failure. Examples are "abc" or a non-string value read as null.
                        int.TryParse(state["WINDOW_SIZE"] as string, out numFrames);
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                numFrames = 0;
                if (state.ContainsKey("NUM_FRAMES"))
                {
                    try
                    {
                        int.TryParse(state["NUM_FRAMES"] as string, out numFrames);
                    }
                    catch
                    {

                    }
                }
            }
            // FRAME_COUNT is always written, as 0 when nothing usable was saved.
            stateInfo[MasterStatisticStateNames.FRAME_COUNT.ToString()] = numFrames;
            #endregion

            #region Get time per stats epoch
            if (state.ContainsKey("TIME"))
            {
                try
                {
                    // The saved time is TimeSpan text and is stored in milliseconds, e.g.
                    // "00:00:10" becomes 10000. Text that does not parse leaves TIME out.
                    stateInfo[MasterStatisticStateNames.TIME.ToString()] = TimeSpan.Parse(state["TIME"] as string).TotalMilliseconds;
                }
                catch
                {
                }
            }
            #endregion

            #region Get Reset On Start
            if (state.ContainsKey("RESET_ON_START"))
            {
                try
                {
                    // True only for the exact text True. A non-string value reads as null and
                    // gives false.
                    stateInfo[MasterStatisticStateNames.RESET_ON_START.ToString()] = (state["RESET_ON_START"] as string == "True");
                }
                catch
                {
                }
            }
            #endregion
            // If the statistic plugin is missing, the built state is discarded.
            var plugin = _engine.GetInterfaceX(ResultEngineInterfaces.MASTER_STATISTIC.ToString()) as IPersistent;

            if (plugin != null)
                plugin.SetState(stateInfo);
        }

        /// <summary>
        /// Translates the stats mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        private StatisticMode TranslateStatsMode(string mode)
        {
            // Any unknown or null mode string falls back to Continuous.
            switch (mode)
            {
                case "TIME":
                    return StatisticMode.Time;

                // Frames mode later reads its count from NUM_FRAMES, like every mode except
                // RunningWindow.
                case "NUMFRAMES":
                    return StatisticMode.Frames;

                case "CONTINUOUS":
                    return StatisticMode.RunningWindow;

                default:
                    return StatisticMode.Continuous;
            }
        }

        /// <summary>
        /// Sets the origin optical scale result translator state.
        /// </summary>
        /// <param name="computationsNode">The computations node.</param>
        private void SetOriginOpticalScaleResultTranslatorState(IPersistentStateDictionary computationsNode)
        {
            // Builds three sub-states (optical scale, origin and units) and sends them to the
            // translator together. SPATIAL_SETTINGS must hold a dictionary. UNIT_TYPE is read from
            // the parent node, not from SPATIAL_SETTINGS.
            IPersistentStateDictionary spatialStates = computationsNode["SPATIAL_SETTINGS"] as IPersistentStateDictionary;
            IPersistentStateDictionary spatialScaleState = new PersistentStateDictionary();

            #region Scale Enabled
            if (spatialStates.ContainsKey("SCALE_ENABLED"))
            {
                try
                {
                    // ENABLED is true only for the exact text True.
                    spatialScaleState.Add(OpticalScaleState.ENABLED.ToString(), ((spatialStates["SCALE_ENABLED"] as string) == "True"));
                }
                catch
                {
                    //Do nothing
                }
            }
            #endregion

            #region X Scale
            if (spatialStates.ContainsKey("X_SCALE"))
            {
                try
                {
                    double tempX;
                    // TryParse leaves tempX at 0 on bad or non-string input, so SCALE_VALUE is
                    // written whenever X_SCALE exists, possibly as 0. Only the X scale is carried
                    // over.
                    double.TryParse(spatialStates["X_SCALE"] as string, out tempX);
                    spatialScaleState.Add(OpticalScaleState.SCALE_VALUE.ToString(), tempX);
                }
                catch
                {
                    //Do nothing
                }
            }
            #endregion

            IPersistentStateDictionary originTransState = new PersistentStateDictionary();
            // The origin type stays BOTTOM_LEFT unless MODE exists and parses. This decides which
            // point is written below.
            OriginTypes orgType = OriginTypes.BOTTOM_LEFT;
            #region Origin Type
            if (spatialStates.ContainsKey("MODE")) //the OriginMode previously
            {
                try
                {
                    // Example: MODE CUSTOM becomes CURRENT_CROSSHAIR, and the origin point below
                    // is then parsed from the saved percent text.
                    orgType = TranslateOriginType(spatialStates["MODE"] as string);
                    originTransState.Add(OriginStateNames.ORIGIN_TYPE.ToString(), orgType);
                }
                catch
                {
                    //Do nothing
                }
            }
            #endregion

            #region Pixel Origin
            // An origin point is written only when CUSTOM_ORIGIN_PERCENT exists, even for CENTER
            // and BOTTOM_LEFT, which ignore its value. CENTER becomes (0.5, 0.5), and any other
            // non-custom type becomes (0, 1).
            if (spatialStates.ContainsKey("CUSTOM_ORIGIN_PERCENT"))
            {
                try
                {
                    Point pixelOrigin;
                    switch (orgType)
                    {
                        case OriginTypes.CENTER:
                            pixelOrigin = new Point(0.5, 0.5);
                            break;
                        case OriginTypes.CURRENT_CROSSHAIR:
                            // The saved text is parsed as a Point of fractions, e.g. "0.25,0.75".
                            // If it does not parse, the catch drops ORIGIN_POINT and ORIGIN_TYPE
                            // stays.
                            pixelOrigin = Point.Parse(spatialStates["CUSTOM_ORIGIN_PERCENT"] as string);
                            break;
                        default:
                            pixelOrigin = (new Point(0, 1.0));
                            break;
                    }

                    originTransState.Add(OriginStateNames.ORIGIN_POINT.ToString(), pixelOrigin);
                }
                catch
                {
                    //Do nothing
                }
            }
            #endregion

            IPersistentStateDictionary unitTypeState = new PersistentStateDictionary();
            #region Unit Type
            if (computationsNode.ContainsKey("UNIT_TYPE"))
            {
                try
                {
                    // SPATIAL is translated before POWER_ENERGY, so if the energy text fails, the
                    // beam width units already added stay. Translating POWER_ENERGY also sets the
                    // two energy monitor fields.
                    IPersistentStateDictionary unitTypeNode = computationsNode["UNIT_TYPE"] as IPersistentStateDictionary;
                    unitTypeState.Add(PersistedTranslationSettings.TranslatorStateNames.BEAM_WIDTH_UNITS.ToString(), TranslateBeamWidthUnits(unitTypeNode["SPATIAL"] as string));
                    unitTypeState.Add(PersistedTranslationSettings.TranslatorStateNames.PE_QUANTIFIER.ToString(), TranslateEnergyUnitQuantifier(unitTypeNode["POWER_ENERGY"] as string));
                }
                catch
                {

                }
            }

            #endregion

            IPersistentStateDictionary mainState = new PersistentStateDictionary();
            mainState.Add(ResultTranslatorStateNames.OPTICAL_SCALE.ToString(), spatialScaleState);
            mainState.Add(ResultTranslatorStateNames.ORIGIN.ToString(), originTransState);
            // All three sub-states are sent even when empty. The translator is cast to IPersistent
            // without a check, so it must implement that interface.
            mainState.Add(ResultTranslatorStateNames.RESULT_TRANSLATOR_STATE.ToString(), unitTypeState);
            (_translator as IPersistent).SetState(mainState);
        }

        /// <summary>
        /// Translates the type of the energy unit.
        /// </summary>
        /// <param name="peUnits">The pe units.</param>
        /// <returns></returns>
        private EnergyUnitQuantifier TranslateEnergyUnitQuantifier(string peUnits)
        {
            // Count units have no prefix and no monitor type, so both energy monitor fields stay
            // as they were. Null text throws here, and the caller's catch leaves PE_QUANTIFIER
            // out.
            if (peUnits.Contains("cnts"))
            {
                return EnergyUnitQuantifier.None;
            }

            // The first character is the prefix and the second the base unit. Example: "mJ" gives
            // Milli, Joules and a multiplier of 0.001, and "kW" gives Kilo, Watts and 1000.
            char[] units = peUnits.ToCharArray();

            // A single character is only a base unit, e.g. "J" gives Joules with no prefix and
            // leaves the multiplier untouched.
            if (units.Length == 1)
            {
                _energyMonitorType = (units[0] == 'J') ? EnergyMonitorType.Joules : EnergyMonitorType.Watts;
                return EnergyUnitQuantifier.None;
            }

            // Any second character other than J selects Watts.
            if (units.Length > 1)
            {
                _energyMonitorType = (units[1] == 'J') ? EnergyMonitorType.Joules : EnergyMonitorType.Watts;
            }

            // Empty text reaches this line with no characters and throws. The caller's catch then
            // leaves PE_QUANTIFIER out.
            switch (units[0])
            {
                case 'M':
                    _energyMonitorMultiplier = 1000000; return EnergyUnitQuantifier.Mega;
                case 'k':
                    _energyMonitorMultiplier = 1000; return EnergyUnitQuantifier.Kilo;
                case 'm':
                    _energyMonitorMultiplier = 0.001; return EnergyUnitQuantifier.Milli;
                case 'u':
                    _energyMonitorMultiplier = 0.000001; return EnergyUnitQuantifier.Micro;
                case 'n':
                    _energyMonitorMultiplier = 0.000000001; return EnergyUnitQuantifier.Nano;
                case 'p':
                    _energyMonitorMultiplier = 0.000000000001; return EnergyUnitQuantifier.Pico;
                // An unknown prefix returns None and leaves _energyMonitorMultiplier as it
                // was.
                default: return EnergyUnitQuantifier.None;
            }
        }

        /// <summary>
        /// Translates the type of the beam unit.
        /// </summary>
        /// <param name="spatialUnits">The spatial units.</param>
        /// <returns></returns>
        private LengthUnits TranslateBeamWidthUnits(string spatialUnits)
        {
            // Matching is exact and case-sensitive. Anything unlisted, including null, becomes
            // Microns, e.g. "MM" gives Microns.
            switch (spatialUnits)
            {
                case "cm":
                    return LengthUnits.Centimeters;
                case "inch":
                    return LengthUnits.Inches;
                case "m":
                    return LengthUnits.Meters;
                case "mils":
                    return LengthUnits.Mils;
                case "mm":
                    return LengthUnits.Millimeters;
                case "Pixels":
                    return LengthUnits.Pixels;
                default:
                    return LengthUnits.Microns;
            }
        }

        /// <summary>
        /// Translates the type of the origin.
        /// </summary>
        /// <param name="originType">Type of the origin.</param>
        /// <returns></returns>
        private OriginTypes TranslateOriginType(string originType)
        {
            // Only CENTER and CUSTOM are recognised. Any other text, including null, gives
            // BOTTOM_LEFT.
            switch (originType)
            {
                case "CENTER":
                    return OriginTypes.CENTER;

                case "CUSTOM":
                    return OriginTypes.CURRENT_CROSSHAIR;

                default:
                    return OriginTypes.BOTTOM_LEFT;

            }
        }

        /// <summary>
        /// Sets the computations PE setttings.
        /// </summary>
        /// <param name="computationsState">State of the computations.</param>
        private void SetComputationsPESetttings(IPersistentStateDictionary computationsState)
        {
            // Collects the settings of several programmable calculations, each in its own
            // sub-dictionary keyed by calculation name, and sends them to the result settings
            // plugin in one SetState call. Values come as boxed doubles or as strings, so most
            // reads try an unboxing cast and fall back to parsing.
            IPersistentStateDictionary stateInfo = new PersistentStateDictionary();

            // stateHolder gets a new dictionary before each section, so no two sections share
            // entries.
            IPersistentStateDictionary stateHolder = new PersistentStateDictionary();
            #region Divergence
            if (computationsState.ContainsKey("DIVERGENCE_BASIS"))
            {
                IPersistentStateDictionary divergence = computationsState["DIVERGENCE_BASIS"] as IPersistentStateDictionary;
                // Empty or non-dictionary sections are skipped by this check before any key is
                // read.
                if (divergence != null && divergence.Keys.Count > 0)
                {
                    try
                    {
                        // Only the method name is read here. The numbers each method uses come
                        // from the sections that follow.
                        stateHolder.Add(DivergenceSettings.DIVERGENCE_METHOD.ToString(), TranslateDivergenceMethod(divergence["BASIS"] as string));
                    }
                    catch
                    {

                    }
                }
            }
            #endregion

            #region Focal Length
            if (computationsState.ContainsKey("FOCAL_LENGTH"))
            {
                IPersistentStateDictionary focalLength = computationsState["FOCAL_LENGTH"] as IPersistentStateDictionary;
                if (focalLength != null && focalLength.Keys.Count > 0)
                {
                    try
                    {
                        // Distances are multiplied by 1000 on the way in, e.g. a saved
                        // FOCAL_LENGTH of 0.25 is stored as 250.
                        stateHolder.Add(DivergenceSettings.FOCAL_LENGTH.ToString(), ((double)focalLength["FOCAL_LENGTH"])*1000);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(DivergenceSettings.FOCAL_LENGTH.ToString(), (double.Parse(focalLength["FOCAL_LENGTH"] as string)) * 1000);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            #endregion

            #region Wide Angle
            if (computationsState.ContainsKey("FARFIELD_WIDEANGLE"))
            {
                IPersistentStateDictionary farFieldWide = computationsState["FARFIELD_WIDEANGLE"] as IPersistentStateDictionary;
                if (farFieldWide != null && farFieldWide.Keys.Count > 0)
                {
                    try
                    {
                        // The detector distance gets the same factor of 1000.
                        stateHolder.Add(DivergenceSettings.DETECTOR_DISTANCE.ToString(), ((double)farFieldWide["DETECTOR_DISTANCE"])*1000);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(DivergenceSettings.DETECTOR_DISTANCE.ToString(), (double.Parse(farFieldWide["DETECTOR_DISTANCE"] as string))*1000);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            #endregion

            #region Two-Point
            if (computationsState.ContainsKey("FARFIELD_TWOPOINT"))
            {
                IPersistentStateDictionary twoPoint = computationsState["FARFIELD_TWOPOINT"] as IPersistentStateDictionary;
                if (twoPoint != null && twoPoint.Keys.Count > 0)
                {
                    try
                    {
                        // Only SEPARATION_DISTANCE is multiplied by 1000. The diameter, width and
                        // height of the first point pass through as saved. If the fallback fails
                        // partway, the entries added before the failure remain.
                        stateHolder.Add(DivergenceSettings.SEPARATION_DISTANCE.ToString(), ((double)twoPoint["SEPARATION_DISTANCE"])*1000);
                        stateHolder.Add(DivergenceSettings.FIRST_POINT_D.ToString(), (double)twoPoint["DIAMETER1"]);
                        stateHolder.Add(DivergenceSettings.FIRST_POINT_X.ToString(), (double)twoPoint["WIDTH1"]);
                        stateHolder.Add(DivergenceSettings.FIRST_POINT_Y.ToString(), (double)twoPoint["HEIGHT1"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(DivergenceSettings.SEPARATION_DISTANCE.ToString(), (double.Parse(twoPoint["SEPARATION_DISTANCE"] as string))*1000);
                            stateHolder.Add(DivergenceSettings.FIRST_POINT_D.ToString(), double.Parse(twoPoint["DIAMETER1"] as string));
                            stateHolder.Add(DivergenceSettings.FIRST_POINT_X.ToString(), double.Parse(twoPoint["WIDTH1"] as string));
                            stateHolder.Add(DivergenceSettings.FIRST_POINT_Y.ToString(), double.Parse(twoPoint["HEIGHT1"] as string));
                        }
                        catch
                        {

                        }
                    }
                }
            }
            #endregion
            // DIVERGENCE is always added, even when empty. Most sections below are added only when
            // their old key exists.
            stateInfo.Add(BGProgrammableCalculationNames.DIVERGENCE.ToString(), stateHolder);

            stateHolder = new PersistentStateDictionary();
            #region Pulse Power
            if (computationsState.ContainsKey("PULSE_POWER"))
            {
                IPersistentStateDictionary pulsePower = computationsState["PULSE_POWER"] as IPersistentStateDictionary;
                if (pulsePower != null && pulsePower.Keys.Count > 0)
                {
                    try
                    {
                        // The pulse width is copied as saved, with no unit conversion.
                        stateHolder.Add(PulseSettings.WIDTH.ToString(), (double)pulsePower["PULSE_WIDTH_MICROSECONDS"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(PulseSettings.WIDTH.ToString(), double.Parse(pulsePower["PULSE_WIDTH_MICROSECONDS"] as string));
                        }
                        catch
                        {

                        }
                    }
                }
                // Added whenever PULSE_POWER exists, even if the width could not be read.
                stateInfo.Add(ProgrammableCalculationNames.PulseWidth.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Average Pulse Power
            if (computationsState.ContainsKey("AVERAGE_PULSE_POWER"))
            {
                IPersistentStateDictionary pulseAvePower = computationsState["AVERAGE_PULSE_POWER"] as IPersistentStateDictionary;
                if (pulseAvePower != null && pulseAvePower.Keys.Count > 0)
                {
                    try
                    {
                        stateHolder.Add(PulseSettings.RATE.ToString(), (double)pulseAvePower["PULSE_RATE_HERTZ"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(PulseSettings.RATE.ToString(), double.Parse(pulseAvePower["PULSE_RATE_HERTZ"] as string));
                        }
                        catch
                        {

                        }
                    }
                }
                // PulseRate follows the same rule: present whenever AVERAGE_PULSE_POWER exists.
                stateInfo.Add(ProgrammableCalculationNames.PulseRate.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region TopHat Energy
            if (computationsState.ContainsKey("TOPHAT_ENERGY"))
            {
                IPersistentStateDictionary topHatEnergy = computationsState["TOPHAT_ENERGY"] as IPersistentStateDictionary;
                if (topHatEnergy != null && topHatEnergy.Keys.Count > 0)
                {
                    try
                    {
                        double tempClipE;
                        // CLIP_ENERGY is read only as text. A non-string value reads as null, and
                        // TryParse then stores 0.
                        double.TryParse(topHatEnergy["CLIP_ENERGY"] as string, out tempClipE);
                        stateHolder.Add(ThresholdPowerEnergySettings.ENERGY_CLIP.ToString(), tempClipE);

                        // The percent clip and the USE_PERCENT flag are tried together. If the
                        // fallback parse throws, the outer catch keeps ENERGY_CLIP and drops both.
                        try
                        {
                            stateHolder.Add(ThresholdPowerEnergySettings.PERCENT_CLIP.ToString(), (double)topHatEnergy["CLIP_PERCENT"]);
                            stateHolder.Add(ThresholdPowerEnergySettings.USE_PERCENT.ToString(), ((string)topHatEnergy["USE_PERCENT"] == "True") ? true : false);
                        }
                        catch
                        {
                            stateHolder.Add(ThresholdPowerEnergySettings.PERCENT_CLIP.ToString(), double.Parse(topHatEnergy["CLIP_PERCENT"] as string));
                            stateHolder.Add(ThresholdPowerEnergySettings.USE_PERCENT.ToString(), ((string)topHatEnergy["USE_PERCENT"] == "True") ? true : false);
                        }

                    }
                    catch
                    {

                    }
                }
                stateInfo.Add(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Efficiency


            // The expected output comes from the INPUT_ENERGY text and is 0 when that text does
            // not parse.
            if (computationsState.ContainsKey("EFFICIENCY"))
            {
                IPersistentStateDictionary effic = computationsState["EFFICIENCY"] as IPersistentStateDictionary;
                if (effic != null && effic.Keys.Count > 0)
                {

                    try
                    {
                        double tempInput;
                        double.TryParse(effic["INPUT_ENERGY"] as string, out tempInput);
                        stateHolder.Add(EfficiencySettings.EXPECTED_OUTPUT.ToString(), tempInput);
                    }
                    catch
                    {

                    }
                }
            }

            // Efficiency also reads UNIT_TYPE, the same node the spatial step used for its units.
            if (computationsState.ContainsKey("UNIT_TYPE"))
            {
                IPersistentStateDictionary unit = computationsState["UNIT_TYPE"] as IPersistentStateDictionary;
                if (unit != null && unit.Keys.Count > 0)
                {
                    try
                    {
                        // The POWER_ENERGY text is passed in, but the translation below always
                        // yields Joules.
                        stateHolder.Add(EfficiencySettings.POWER_ENERGY.ToString(), TranslateEnergyMonitorType(unit["POWER_ENERGY"] as string));
                    }
                    catch
                    {

                    }


                }
            }
            // EFFICIENCY is always added, even when both of its sources are absent.
            stateInfo.Add(ProgrammableCalculationNames.EFFICIENCY.ToString(), stateHolder);
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Beam Width Basis
            if (computationsState.ContainsKey("BEAM_WIDTH_BASIS"))
            {
                IPersistentStateDictionary beamBasis = computationsState["BEAM_WIDTH_BASIS"] as IPersistentStateDictionary;
                if (beamBasis != null && beamBasis.Keys.Count > 0)
                {
                    try
                    {
                        // Only the BASIS entry is read. The parameters for the chosen method come
                        // from their own sections below, such as KNIFE_EDGE_PROG.
                        stateHolder.Add(BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString(), TranslateBeamWidthBasis(beamBasis["BASIS"] as string));
                    }
                    catch
                    {


                    }


                }
                stateInfo.Add(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region KnifeEdgeProg
            if (computationsState.ContainsKey("KNIFE_EDGE_PROG"))
            {
                IPersistentStateDictionary knifeEdgeProg = computationsState["KNIFE_EDGE_PROG"] as IPersistentStateDictionary;
                if (knifeEdgeProg != null && knifeEdgeProg.Keys.Count > 0)
                {
                    try
                    {
                        // Clip level and multiplier are read as a pair, each first as a boxed
                        // double and then as text. If only the multiplier fails on the first try,
                        // the clip level already added stays in the holder.
                        stateHolder.Add(KnifeEdgeSettings.CLIP_LEVEL.ToString(), (double)knifeEdgeProg["CLIP_LOW"]);
                        stateHolder.Add(KnifeEdgeSettings.MULTIPLIER.ToString(), (double)knifeEdgeProg["MULTIPLIER"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(KnifeEdgeSettings.CLIP_LEVEL.ToString(), double.Parse(knifeEdgeProg["CLIP_LOW"] as string));
                            stateHolder.Add(KnifeEdgeSettings.MULTIPLIER.ToString(), double.Parse(knifeEdgeProg["MULTIPLIER"] as string));
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                stateInfo.Add(ProgrammableCalculationNames.KNIFE_EDGE.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Percent Energy Beam Width
            if (computationsState.ContainsKey("PERCENT_ENERGY_BEAM_WIDTH"))
            {
                IPersistentStateDictionary percentEng = computationsState["PERCENT_ENERGY_BEAM_WIDTH"] as IPersistentStateDictionary;
                if (percentEng != null && percentEng.Keys.Count > 0)
                {
                    try
                    {
                        // The percentage is copied as saved, without scaling.
                        stateHolder.Add(PercentTotalClipSettings.PERCENT_TOTAL.ToString(), (double)percentEng["PERCENT_ENERGY"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(PercentTotalClipSettings.PERCENT_TOTAL.ToString(), double.Parse(percentEng["PERCENT_ENERGY"] as string));
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                stateInfo.Add(ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Percent Peak Beam Width
            if (computationsState.ContainsKey("PERCENT_PEAK_BEAM_WIDTH"))
            {
                IPersistentStateDictionary percentPeak = computationsState["PERCENT_PEAK_BEAM_WIDTH"] as IPersistentStateDictionary;
                if (percentPeak != null && percentPeak.Keys.Count > 0)
                {
                    try
                    {
                        stateHolder.Add(PercentPeakSettings.PERCENT_PEAK.ToString(), (double)percentPeak["PERCENT_PEAK"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(PercentPeakSettings.PERCENT_PEAK.ToString(), double.Parse(percentPeak["PERCENT_PEAK"] as string));
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                stateInfo.Add(ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Moving Slit Beam Width
            if (computationsState.ContainsKey("MOVING_SLIT_BEAM_WIDTH"))
            {
                IPersistentStateDictionary moveSlit = computationsState["MOVING_SLIT_BEAM_WIDTH"] as IPersistentStateDictionary;
                if (moveSlit != null && moveSlit.Keys.Count > 0)
                {
                    try
                    {
                        // The old PERCENT_OF_PEAK value becomes the moving slit clip level.
                        stateHolder.Add(MovingSlitSettings.CLIP_LEVEL.ToString(), (double)moveSlit["PERCENT_OF_PEAK"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(MovingSlitSettings.CLIP_LEVEL.ToString(), double.Parse(moveSlit["PERCENT_OF_PEAK"] as string));
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                stateInfo.Add(ProgrammableCalculationNames.MOVING_SLIT.ToString(), stateHolder);
            }
            #endregion

            stateHolder = new PersistentStateDictionary();
            #region Smallest Aperture
            if (computationsState.ContainsKey("SMALLEST_APERTURE_PROG"))
            {
                IPersistentStateDictionary smallestAperature = computationsState["SMALLEST_APERTURE_PROG"] as IPersistentStateDictionary;
                if (smallestAperature != null && smallestAperature.Keys.Count > 0)
                {
                    try
                    {
                        // The old PERCENT value becomes the smallest aperture clip level.
                        stateHolder.Add(SmallestApertureSettings.CLIP_LEVEL.ToString(), (double)smallestAperature["PERCENT"]);
                    }
                    catch
                    {
                        try
                        {
                            stateHolder.Add(SmallestApertureSettings.CLIP_LEVEL.ToString(), double.Parse(smallestAperature["PERCENT"] as string));
                        }
                        catch
                        {
                            //swallow
                        }
                    }
                }
                stateInfo.Add(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString(), stateHolder);
            }
            #endregion

            // This lookup result is used without a null check, so the engine must provide
            // RESULT_SETTINGS as IPersistent.
            var plugin = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as IPersistent;
            plugin.SetState(stateInfo);

        }


        /// <summary>
        /// Translates the divergence method.
        /// </summary>
        /// <param name="dMethod">The d method.</param>
        /// <returns></returns>
        private DivergenceMethod TranslateDivergenceMethod(string dMethod)
        {
            // Only the two far-field names are recognised. Everything else, including null, maps
            // to FocalLength.
            switch (dMethod)
            {
                case "FARFIELD_WIDEANGLE":
                    return DivergenceMethod.FarFieldWideAngle;
                case "FARFIELD_TWOPOINT":
                    return DivergenceMethod.FarField2Point;
                default:
                    return DivergenceMethod.FocalLength;
            }
        }

        /// <summary>
        /// The argument is not used, and the result is always Joules.
        /// </summary>
        private EnergyMonitorType TranslateEnergyMonitorType(string energyUnits)
        {
            return EnergyMonitorType.Joules;
        }

        /// <summary>
        /// Translates the beam width basis.
        /// </summary>
        /// <param name="basis">The basis.</param>
        /// <returns></returns>
        private BeamWidthBasisType TranslateBeamWidthBasis(string basis)
        {
            // Each old basis name maps to one method. Matching is exact, and unknown or null text
            // gives D4Sigma.
            switch (basis)
            {
                case "SMALLEST_SLIT":
                    return BeamWidthBasisType.EPSS954;
                case "KNIFE_EDGE_ISO":
                    return BeamWidthBasisType.KnifeEdge1684;
                case "KNIFE_EDGE_1090":
                    return BeamWidthBasisType.KnifeEdge1090;
                case "KNIFE_EDGE_PROG":
                    return BeamWidthBasisType.KnifeEdgeProg;
                case "PERCENT_ENERGY_BEAM_WIDTH":
                    return BeamWidthBasisType.PercentEnergy;
                case "PERCENT_PEAK_BEAM_WIDTH":
                    return BeamWidthBasisType.PercentPeak;
                case "MOVING_SLIT_BEAM_WIDTH":
                    return BeamWidthBasisType.MovingSlit;
                default:
                    return BeamWidthBasisType.D4Sigma;
            }
        }

        #region IComputationsSetupLoader Members

      

        /// <summary>
        /// Always returns null. The loaded settings live in the plugins and the translator that
        /// SetState fed.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return null;
        }

        #endregion
    }
}
