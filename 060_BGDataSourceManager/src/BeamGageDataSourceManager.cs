using Fenreria.DataSource;
using Fenreria.Interfaces.Applications;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using Fenreria.Interfaces.UI;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using EvsaLix.Diagnostics;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.MultiChannel;
using Fenreria.DataSource.UI;
using DevComponents.WpfRibbon;
using EvsaLix.Application;
using EvsaLix.Interfaces.DataSource;
using EvsaLix.Interfaces.DataSource.UI;
using System;
using EvsaLix.Configuration;

namespace BG.DataSourceManager
{
    public class BeamGageDataSourceManager : Fenreria.DataSource.DataSourceManager
    {
        private readonly IBeamGage _beamGage;
        public BeamGageDataSourceManager(IBeamGage beamGage, IAppLogger logger = null) : base(beamGage, logger)
        {
            _beamGage = beamGage;
        }

        public override IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg)
        {
            IPersistentStateDictionary visibilityState = new PersistentStateDictionary();
            // Runs synchronously on the UI thread at Send priority because ribbon bars are
            // dispatcher-bound; if the source UI or its bar collection is missing, an empty
            // dictionary is returned.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
            {
                var myUI = bg.SourceRibbonDockUI;
                if (myUI?.RibbonBars == null) return;
                foreach (RibbonBar bar in myUI.RibbonBars)
                {
                    // The key is the first space-separated token of the bar's ToString text, so
                    // two bars with the same leading token make Add throw on the duplicate key.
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
                // Any failure here, or an empty controls list, is kept in
                // _sourceControlsLoadException, which stops the panel rebuild below.
                abstractUI = LoadAbstractGUI(sourceUIAssembly, "CONTROLS_RIBBON_SOURCE", DataSourceTrunk);
                var list = abstractUI.UICollection;
                if (list.Count == 0)
                    _sourceControlsLoadException = new
                        ApplicationException("IAbstractGUI returned an empty controls list!");
            }
            catch (Exception e)
            {
                _sourceControlsLoadException = e;
            }
            // Each load first removes every panel this method may add, so reloading for a
            // different camera never leaves a stale panel behind and the later Add calls cannot
            // hit a duplicate key.
            lock (_supportInterfaceDict)
            {
                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.CameraSettings.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.CameraSettings.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.UltraCal.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.UltraCal.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.StartStopRibbonBar.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.StartStopRibbonBar.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.UltraCalUI.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.UltraCalUI.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.AutoXSetupEGB.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.AutoXSetupEGB.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.FrameFormatSelectUI.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.FrameFormatSelectUI.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.PowerMeterUI.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.PowerMeterUI.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.VideoTrigger.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.VideoTrigger.ToString());

                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.CameraData.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.CameraData.ToString());

                IConsumer camera = DataSourceTrunk.GetInterfaceX(DataSourceInterfaces.Camera.ToString()) as IConsumer;
                ICoreLogicTrunk rds = null;
                // Panels are only rebuilt when a camera is present and the controls assembly
                // loaded without error; otherwise the dictionary stays emptied of these panels.
                if (camera != null && _sourceControlsLoadException == null)
                {
                    rds = camera.RawDataSourceTrunk;
                    if (rds != null)
                    {
                        var bgAppInfo = _beamGage.GetInterface<IApplicationInfo>(ApplicationInterfaces.ApplicationHardwareInfo.ToString());

                        IRawDataSourceLicense licFeaturePanel =
                            rds.GetInterfaceX(RawDataSourceInterfaces.RawDataSourceLicense.ToString()) as IRawDataSourceLicense;
                        Boolean addCameraSettingsPanel = true;
                        // A multiplexer source skips the licence check and the per-feature panels,
                        // and gets only the camera settings panel.
                        Boolean IsNotMultiplexer = rds.GetInterfaceX(RawDataSourceInterfaces.RawDataSourceMultiplexer.ToString())==null;
                        if (licFeaturePanel != null && IsNotMultiplexer)
                        {
                            // Factory mode always shows the settings panels; otherwise the camera
                            // must be licensed for the running edition. Without a licence
                            // interface the panels are always added.
                            addCameraSettingsPanel = _beamGage.FactoryOpen || licFeaturePanel.IsLicensed(bgAppInfo.ApplicationType);
                        }

                        IRawDataSource DataSource = rds.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource;
                        if (addCameraSettingsPanel)
                        {
                            if (IsNotMultiplexer)
                            {
                                // Each feature panel is added only when the raw source reports the
                                // capability, so the ribbon shows no controls the camera cannot
                                // drive.
                                if (DataSource.SupportsPowerMeter)
                                    _supportInterfaceDict.Add(DataSourceRibbonPanels.PowerMeterUI.ToString(), new PowerMeterUI(DataSourceTrunk));

                                _supportInterfaceDict.Add(DataSourceRibbonPanels.StartStopRibbonBar.ToString(),
                                    new SourceStartStopRibbonBar(DataSourceTrunk));
                                if (DataSource.SupportsUltracal)
                                    _supportInterfaceDict.Add(DataSourceRibbonPanels.UltraCalUI.ToString(),
                                        new UltracalUI(DataSourceTrunk));
                                if (DataSource.SupportsAutoExposure)
                                    _supportInterfaceDict.Add(DataSourceRibbonPanels.AutoXSetupEGB.ToString(),
                                        new AutoXSetupEGB(DataSourceTrunk));
                                if (DataSource.SupportsVideoTrigger)
                                    _supportInterfaceDict.Add(DataSourceRibbonPanels.VideoTrigger.ToString(),
                                        new VideoTriggerUI(DataSourceTrunk));

                                if (DataSource.SupportsCustomFrameFormat)
                                    _supportInterfaceDict.Add(DataSourceRibbonPanels.FrameFormatSelectUI.ToString(),
                                    new FrameFormatSelectUI(DataSourceTrunk));
                            }
                            _supportInterfaceDict.Add(DataSourceRibbonPanels.CameraSettings.ToString(), abstractUI);
                        }
                        else
                        {
                            // An unlicensed camera gets the licence panel in place of the settings
                            // panels.
                            _supportInterfaceDict.Add(DataSourceRibbonPanels.CameraData.ToString(), new DataSourceLicense(DataSourceTrunk));
                            Boolean doesSoftwareExist = false;
                            string CameraTypeForLicense = ""; // this camera type supported
                            string CurrentSoftware = "";
                            string sURL;
                            sURL = "http://www.contoso.example/laser--measurement/software-download";
                            // Finds an edition the camera is licensed for so the message can point
                            // the user to it; each branch only runs for the matching running
                            // edition.
                            if (bgAppInfo.ApplicationType == EvsaLix.Application.ApplicationTypes.BeamGageStandard
                                && licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes.BeamSquared))
                            {
                                doesSoftwareExist = true;
                                CameraTypeForLicense = "BeamSquared";
                                CurrentSoftware = "BeamGage Standard";
                            }

                            if (bgAppInfo.ApplicationType == EvsaLix.Application.ApplicationTypes.BeamGageProfessional)
                            {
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

                            if (bgAppInfo.ApplicationType == EvsaLix.Application.ApplicationTypes.BeamSquared)
                            {
                                if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                                        .BeamGageStandard))
                                {
                                    doesSoftwareExist = true;
                                    CameraTypeForLicense = "BeamGage Standard";
                                    CurrentSoftware = "BeamSquared";
                                }
                                // This check comes after the Standard one, so when both are
                                // licensed the Professional edition is the one named.
                                if (licFeaturePanel.IsLicensed(EvsaLix.Application.ApplicationTypes
                                        .BeamGageProfessional))
                                {
                                    doesSoftwareExist = true;
                                    CameraTypeForLicense = "BeamGage Professional";
                                    CurrentSoftware = "BeamSquared";
                                }
                            }

                            // When no other edition matches, the reactivation message shows only
                            // for that model number outside factory mode; any other camera gets
                            // the licence panel with no message.
                            if (doesSoftwareExist)
                            {
                                MessageBox.Show($"This is {CurrentSoftware}.\n\rYour camera is licensed for {CameraTypeForLicense}.\n\r" +
                                    $"\n\rTo download {CameraTypeForLicense} go to {sURL}.\n\r" +
                                    $"\n\rIf you would like to upgrade your camera to {CurrentSoftware}\n\rplease contact Contoso service at service@contoso.example or 555-0100.");
                            }
                            else if (DataSource?.DataSourceInfo.ModelNumber == "SP300" && !_beamGage.FactoryOpen)
                            {
                                MessageBox.Show("Due to licensing changes, cameras that were activated with an " +
                                                "older version of BeamGage need to be reactivated.\r\nPlease contact Contoso" +
                                                " service at service@contoso.example or 555-0100 with the serial number and part number of the camera.");
                            }
                        }
                    }

                    // The controls are registered on the trunk under the settings key even when
                    // unlicensed or when loading failed, in which case the value may be null.
                    DataSourceTrunk.AddInterfaceX(DataSourceRibbonPanels.CameraSettings.ToString(), abstractUI);
                }
            }
        }


        /// <summary>
        /// Nothing is loaded when the GUI is hidden. With a WPF application the work is marshalled
        /// synchronously onto its dispatcher; without one it runs on the calling thread.
        /// </summary>
        protected override void HandleLoadSourceControls(string sourceUIAssembly)
        {
            if (!_beamGage.ShowGui) return;
            if (Application.Current != null) 
            { 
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
