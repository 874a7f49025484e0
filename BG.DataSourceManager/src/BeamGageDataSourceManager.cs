/*
 * Builds the data source ribbon panels for a connected source and reports which ribbon bars are
 * visible. HandleLoadSourceControls moves the work onto the WPF dispatcher thread when an
 * application exists. ActualHandleLoadSourceControls then loads the source's own controls, clears
 * the old panel entries from the shared _supportInterfaceDict under a lock, and asks SourcePanels
 * which panels the source's trunk calls for. CreatePanel turns each chosen panel into its UI
 * object. Any load failure is kept in _sourceControlsLoadException, and no panels are added when
 * it is set.
 */
using Fenreria.DataSource;
using Fenreria.Interfaces.Applications;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.DataSource.UI;
using DevComponents.WpfRibbon;
using EvsaLix.Application;
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;

namespace BG.DataSourceManager
{
    public class BeamGageDataSourceManager : Fenreria.DataSource.DataSourceManager
    {
        /// <summary>
        /// Kept so later calls can read ShowGui, FactoryOpen and the application info interface,
        /// which the base constructor is not shown to expose.
        /// </summary>
        private readonly IBeamGage _beamGage;
        public BeamGageDataSourceManager(IBeamGage beamGage, IAppLogger logger = null) : base(beamGage, logger)
        {
            _beamGage = beamGage;
        }

        public override IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg)
        {
            IPersistentStateDictionary visibilityState = new PersistentStateDictionary();
            // Invoke is synchronous, so the dictionary is fully filled before it is returned; Send
            // priority puts the read ahead of other pending dispatcher work.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
            {
                var myUI = bg.SourceRibbonDockUI;
                // With no ribbon dock UI or no bars, the dictionary is returned empty rather than
                // null.
                if (myUI?.RibbonBars == null) return;
                foreach (RibbonBar bar in myUI.RibbonBars)
                {
                    // Only the first space-separated word of the bar's ToString() is used as the
                    // key, so any text after the first space does not affect the key.
                    string[] str = bar.ToString().Split(' ');
                    visibilityState.Add(str[0], bar.Visibility);
                }
            }));
            return visibilityState;
        }

        private void ActualHandleLoadSourceControls(string sourceUIAssembly)
        {
            IAbstractGUI abstractUI = null;

            try
            {
                // A null result fails at the UICollection read below and is recorded through the
                // catch, the same way as an empty list.
                abstractUI = LoadAbstractGUI(sourceUIAssembly, "CONTROLS_RIBBON_SOURCE", DataSourceTrunk);
                var list = (System.Collections.ICollection)abstractUI.UICollection;
                // An empty controls list is treated as a load failure, which stops any panels from
                // being added further down.
                if (list.Count == 0)
                    _sourceControlsLoadException = new
                        ApplicationException("IAbstractGUI returned an empty controls list!");
            }
            catch (Exception e)
            {
                _sourceControlsLoadException = e;
            }
            // Every panel key a previous source may have added is removed first, so the Add calls
            // below start from no old entries when sources change.
            lock (_supportInterfaceDict)
            {
                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.AUTO_EXPOSURE_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.AUTO_EXPOSURE_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.FRAME_FORMAT_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.FRAME_FORMAT_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.POWER_METER_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.POWER_METER_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.LICENSE_RIBBON_PANEL.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.LICENSE_RIBBON_PANEL.ToString());

                // The consumer interface leads to the raw data source trunk; without it, or after
                // a load failure, the old panels stay removed and nothing new is published.
                IConsumer camera = DataSourceTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
                ICoreLogicTrunk rds = null;
                if (camera != null && _sourceControlsLoadException == null)
                {
                    rds = camera.RawDataSourceTrunk;
                    if (rds != null)
                    {
                        var bgAppInfo = _beamGage.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
                        // The message comes back only for an unlicensed source, and it is shown
                        // after the panels have been added.
                        var panels = SourcePanels(rds, bgAppInfo.ApplicationType, _beamGage.FactoryOpen, out string message);
                        foreach (var panel in panels)
                            _supportInterfaceDict.Add(panel.ToString(), CreatePanel(panel, abstractUI));
                        if (message != null)
                            MessageBox.Show(message);
                    }

                    // The controls are published on the trunk even when the camera has no raw data
                    // source trunk, as long as loading succeeded.
                    DataSourceTrunk.AddInterfaceX(DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL.ToString(), abstractUI);
                }
            }
        }

        /// <summary>
        /// The data source panels that a connected source's trunk calls for, in the ribbon's order, and
        /// the message that an unlicensed source shows (null for none): a licensed source, any in
        /// factory mode, gets the panels of the features it supports and its own controls; a multiplexer
        /// is not checked and gets its controls alone; an unlicensed source gets the licence panel.
        /// </summary>
        public static List<DataSourceRibbonPanels> SourcePanels(ICoreLogicTrunk rds, EvsaLix.Application.ApplicationTypes edition, bool factoryOpen, out string message)
        {
            var panels = new List<DataSourceRibbonPanels>();
            message = null;
            IRawDataSourceLicense licFeaturePanel =
                rds.GetInterfaceX(RawDataSourceInterfaces.LICENSING.ToString()) as IRawDataSourceLicense;
            // A source with no licensing interface counts as licensed and gets its full panel set.
            Boolean addCameraSettingsPanel = true;
            // The multiplexer is found by asking the trunk for its interface: a non-null answer
            // means a multiplexer, which skips the licence check.
            Boolean IsNotMultiplexer = rds.GetInterfaceX(RawDataSourceInterfaces.RawDataSourceMultiplexer.ToString())==null;
            if (licFeaturePanel != null && IsNotMultiplexer)
            {
                // Factory mode overrides the licence, so an unlicensed camera still gets its
                // settings panels when FactoryOpen is true.
                addCameraSettingsPanel = factoryOpen || licFeaturePanel.IsLicensed(edition);
            }

            IRawDataSource DataSource = rds.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
            if (addCameraSettingsPanel)
            {
                // For example, a licensed non-multiplexer source that supports only a power meter
                // and auto exposure yields POWER_METER, STARTSTOP, AUTO_EXPOSURE, then CONTROLS. A
                // multiplexer yields CONTROLS alone.
                if (IsNotMultiplexer)
                {
                    if (DataSource.SupportsPowerMeter)
                        panels.Add(DataSourceRibbonPanels.POWER_METER_RIBBON_PANEL);

                    panels.Add(DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL);
                    if (DataSource.SupportsUltracal)
                        panels.Add(DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL);
                    if (DataSource.SupportsAutoExposure)
                        panels.Add(DataSourceRibbonPanels.AUTO_EXPOSURE_RIBBON_PANEL);
                    if (DataSource.SupportsVideoTrigger)
                        panels.Add(DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL);

                    if (DataSource.SupportsCustomFrameFormat)
                        panels.Add(DataSourceRibbonPanels.FRAME_FORMAT_RIBBON_PANEL);
                }
                // CONTROLS_RIBBON_PANEL is always the last panel, whatever the source supports.
                panels.Add(DataSourceRibbonPanels.CONTROLS_RIBBON_PANEL);
            }
            else
            {
                // Only an unlicensed non-multiplexer source that has a licensing interface reaches
                // this branch, so licFeaturePanel is non-null here.
                panels.Add(DataSourceRibbonPanels.LICENSE_RIBBON_PANEL);
                Boolean doesSoftwareExist = false;
                string CameraTypeForLicense = ""; // this camera type supported
                string CurrentSoftware = "";
                string sURL;
                sURL = "http://www.contoso.example/laser--measurement/software-download";
                // Each block below checks whether the camera is licensed for an edition other than
                // the running one. A match fills in the text that tells the user which edition the
                // camera belongs to.
                if (edition == EvsaLix.Application.ApplicationTypes.BeamGageStandard
                    && licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes.BeamSquared))
                {
                    doesSoftwareExist = true;
                    CameraTypeForLicense = "BeamSquared";
                    CurrentSoftware = "BeamGage Standard";
                }

                if (edition == EvsaLix.Application.ApplicationTypes.BeamGageProfessional)
                {
                    // The else-if means the first licensed edition found wins for this edition.
                    if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                            .BeamGageStandard))
                    {
                        doesSoftwareExist = true;
                        CameraTypeForLicense = "BeamGage Standard";
                        CurrentSoftware = "BeamGage Professional";
                    }
                    else if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                                 .BeamSquared))
                    {
                        doesSoftwareExist = true;
                        CameraTypeForLicense = "BeamSquared";
                        CurrentSoftware = "BeamGage Professional";
                    }
                }

                if (edition == EvsaLix.Application.ApplicationTypes.BeamSquared)
                {
                    if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                            .BeamGageStandard))
                    {
                        doesSoftwareExist = true;
                        CameraTypeForLicense = "BeamGage Standard";
                        CurrentSoftware = "BeamSquared";
                    }
                    // These two checks are independent ifs, so when both editions are licensed the
                    // second one overwrites the first one's text.
                    if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                            .BeamGageProfessional))
                    {
                        doesSoftwareExist = true;
                        CameraTypeForLicense = "BeamGage Professional";
                        CurrentSoftware = "BeamSquared";
                    }
                }

                // The edition-mismatch text takes precedence, and the reactivation text below is
                // built only when no other edition matched.
                if (doesSoftwareExist)
                {
                    message = $"This is {CurrentSoftware}.\n\rYour camera is licensed for {CameraTypeForLicense}.\n\r" +
                        $"\n\rTo download {CameraTypeForLicense} go to {sURL}.\n\r" +
                        $"\n\rIf you would like to upgrade your camera to {CurrentSoftware}\n\rplease contact Contoso service at service@contoso.example or 555-0100.";
                }
                else if (DataSource?.DataSourceInfo.ModelNumber == "SP300" && !factoryOpen)
                {
                    message = "Due to licensing changes, cameras that were activated with an " +
                                    "older version of BeamGage need to be reactivated.\r\nPlease contact Contoso" +
                                    " service at service@contoso.example or 555-0100 with the serial number and part number of the camera.";
                }
            }
            // The licence branch returns LICENSE_RIBBON_PANEL alone, with no CONTROLS entry.
            return panels;
        }

        /// <summary>
        /// Every panel gets a new UI object bound to DataSourceTrunk, except CONTROLS_RIBBON_PANEL,
        /// which falls to the default and reuses the controls loaded from the source's UI assembly.
        /// </summary>
        private object CreatePanel(DataSourceRibbonPanels panel, IAbstractGUI sourceControls)
        {
            switch (panel)
            {
                case DataSourceRibbonPanels.POWER_METER_RIBBON_PANEL: return new PowerMeterUI(DataSourceTrunk);
                case DataSourceRibbonPanels.STARTSTOP_RIBBON_PANEL: return new SourceStartStopRibbonBar(DataSourceTrunk);
                case DataSourceRibbonPanels.ULTRACAL_RIBBON_PANEL: return new UltracalUI(DataSourceTrunk);
                case DataSourceRibbonPanels.AUTO_EXPOSURE_RIBBON_PANEL: return new AutoXSetupEGB(DataSourceTrunk);
                case DataSourceRibbonPanels.VIDEO_TRIGGER_RIBBON_PANEL: return new VideoTriggerUI(DataSourceTrunk);
                case DataSourceRibbonPanels.FRAME_FORMAT_RIBBON_PANEL: return new FrameFormatSelectUI(DataSourceTrunk);
                case DataSourceRibbonPanels.LICENSE_RIBBON_PANEL: return new DataSourceLicense(DataSourceTrunk);
                default: return sourceControls;
            }
        }


        protected override void HandleLoadSourceControls(string sourceUIAssembly)
        {
            // Without a GUI nothing is loaded: neither the load exception nor the panel dictionary
            // is touched.
            if (!_beamGage.ShowGui) return;
            if (Application.Current != null) 
            { 
                // The work runs synchronously on the UI thread, because it creates WPF controls
                // and may show a message box. Without a WPF application it runs on the calling
                // thread instead.
                Application.Current.Dispatcher.Invoke(
                    () => ActualHandleLoadSourceControls(sourceUIAssembly),
                    DispatcherPriority.Send); 
            } 
            else
            { 
                ActualHandleLoadSourceControls(sourceUIAssembly); 
            }
        }

    }
}
