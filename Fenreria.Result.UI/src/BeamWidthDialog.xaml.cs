/*
 * Loads the current beam width settings from the result engine's programmable settings manager
 * into the dialog's controls, and writes them back when the user confirms. The constructor
 * resolves the manager once, then reads one settings dictionary per calculation, turning stored
 * fractions into percentages for the spin boxes. On OK, every control value is read on the UI
 * thread, turned back into fractions and handed to a background thread. That thread replaces each
 * calculation's settings with a fresh dictionary, writing the chosen basis type last.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// Interaction logic for BeamWidthDialog.xaml
    /// </summary>
    public partial class BeamWidthDialog
    {
        /// <summary>
        /// Settings manager taken from the result engine; the constructor sets it and OnOK's
        /// background thread uses it.
        /// </summary>
        private readonly IManageProgrammableSettings _manager;


        public BeamWidthDialog(ISupportGetInterfaceX resultEngine)
        {
            // The `as` cast gives null when the returned interface isn't a settings manager, which
            // the check below turns into an exception before any UI is built.
            _manager =
                resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as
                    IManageProgrammableSettings;
            if (_manager == null)
            {
                throw new InvalidOperationException("BeamWidthUI is unable to get the result settings manager");
            }

            // Runs before any control is touched, since the XAML-named fields are assigned here.
            InitializeComponent();

            //Set defaults based on current values
            IPersistentStateDictionary beamWidthBasisCalcSettings = _manager.GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString());
            // Unboxes the stored basis type. A value not matched by the switch leaves every radio
            // button unchecked, and OnOK then falls back to D4Sigma.
            BeamWidthBasisType type = (BeamWidthBasisType)beamWidthBasisCalcSettings[BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()];
            switch (type)
            {
                case BeamWidthBasisType.D4Sigma:
                    _d4sRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.EPSS954:
                    _ePSSRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.KnifeEdge1090:
                    _ke1090RadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.KnifeEdge1684:
                    _keIsoRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.KnifeEdgeProg:
                    _keProgRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.MovingSlit:
                    _msRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.PercentEnergy:
                    _peRadioButton.IsChecked = true;
                    break;
                case BeamWidthBasisType.PercentPeak:
                    _peakRadioButton.IsChecked = true;
                    break;
            }
            
            IPersistentStateDictionary knifeEdgeCalcSettings = _manager.GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString());
            // Clip level is stored as a fraction and shown as a percentage: a stored 0.1 shows as
            // 10.
            _keClipLow.Value = (decimal)((double)knifeEdgeCalcSettings[KnifeEdgeSettings.CLIP_LEVEL.ToString()] * 100);
            // The high clip mirrors the low one, so a low of 10 gives a high of 90.
            _keClipHigh.Value = 100 - _keClipLow.Value;
            _multiplier.Value = (decimal)((double)knifeEdgeCalcSettings[KnifeEdgeSettings.MULTIPLIER.ToString()]);

            IPersistentStateDictionary peakCalcSettings = _manager.GetSettings(ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString());
            _peakPercent.Value = (decimal)((double)peakCalcSettings[PercentPeakSettings.PERCENT_PEAK.ToString()] * 100);

            IPersistentStateDictionary msCalcSettings = _manager.GetSettings(ProgrammableCalculationNames.MOVING_SLIT.ToString());
            // When the key is absent, the spin box keeps its XAML default.
            if (msCalcSettings.ContainsKey(MovingSlitSettings.CLIP_LEVEL.ToString()))
            {
                _msPeakPercent.Value = (decimal)((double)msCalcSettings[MovingSlitSettings.CLIP_LEVEL.ToString()] * 100);
            }

            IPersistentStateDictionary energyCalcSettings =
                _manager.GetSettings(ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString());
            // A null dictionary or missing key leaves the energy percentage at its XAML default.
            if (energyCalcSettings != null)
            {
                if (energyCalcSettings.ContainsKey(PercentTotalClipSettings.PERCENT_TOTAL.ToString()))
                {
                    _energyPercent.Value =
                        (decimal)((double)energyCalcSettings[PercentTotalClipSettings.PERCENT_TOTAL.ToString()] * 100);
                }
            }

            IPersistentStateDictionary epssCalcSettings =
                _manager.GetSettings(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString());
            if (epssCalcSettings != null)
            {
                if (epssCalcSettings.ContainsKey(SmallestApertureSettings.CLIP_LEVEL.ToString()))
                {
                    // The value is cast to decimal before multiplying, so the product is decimal:
                    // 0.5 becomes 50.
                    _aperturePercent.Value =
                        (decimal) (double) epssCalcSettings[SmallestApertureSettings.CLIP_LEVEL.ToString()]*
                        100;
                }
            }

            //Setting UI exposure based on the application type
            var appInfo = resultEngine.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
            // For this application type the whole EPSA group is hidden, though its controls are
            // still loaded and saved.
            if (appInfo.ApplicationType == ApplicationTypes.EPSA)
            {
                EPSAGroup.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Exposes the panel named _subStackPanel in the XAML to callers.
        /// </summary>
        public StackPanel StackPanel => _subStackPanel;

        private void OnOK(object sender, EventArgs e)
        {
            // All control values are captured here on the UI thread, because WPF controls can't be
            // read from the background thread below. Percentages become fractions again: 10
            // becomes 0.1.
            var keClipLow = (double)_keClipLow.Value / 100;
            var keClipHigh =(double) _keClipHigh.Value / 100;
            var keMultiplier = (double)_multiplier.Value;
            var percentOfEnergy = (double)_energyPercent.Value / 100;
            var percentOfPeak = (double)_peakPercent.Value / 100;
            var msPeakPercent = (double)_msPeakPercent.Value / 100;
            var apPercent = (double)_aperturePercent.Value / 100;
            
            var isD4S = _d4sRadioButton.IsChecked == true;
            var isKEISO = _keIsoRadioButton.IsChecked == true;
            var isEPSS = _ePSSRadioButton.IsChecked == true;
            var isMS = _msRadioButton.IsChecked == true;
            var isKE9010 = _ke1090RadioButton.IsChecked == true;
            var isKEProg = _keProgRadioButton.IsChecked == true;
            var isPE = _peRadioButton.IsChecked == true;
            var isPP = _peakRadioButton.IsChecked == true;

            // Each AddSettings call gets a new dictionary holding only the keys written here. Only
            // captured locals and _manager are used, so the thread keeps working after the dialog
            // closes.
            var setThread = new Thread(() =>
            {
                IPersistentStateDictionary knifeEdgeCalcSettings = new PersistentStateDictionary();
                knifeEdgeCalcSettings[KnifeEdgeSettings.CLIP_LEVEL.ToString()] = keClipLow;
                knifeEdgeCalcSettings[KnifeEdgeSettings.MULTIPLIER.ToString()] = keMultiplier;
                _manager.AddSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString(), knifeEdgeCalcSettings);

                IPersistentStateDictionary percentOfEnergyCalcSettings = new PersistentStateDictionary();
                percentOfEnergyCalcSettings[PercentTotalClipSettings.PERCENT_TOTAL.ToString()] =
                    percentOfEnergy;
                _manager.AddSettings(ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString(),
                    percentOfEnergyCalcSettings);

                IPersistentStateDictionary percentOfPeakCalcSettings = new PersistentStateDictionary();
                percentOfPeakCalcSettings[PercentPeakSettings.PERCENT_PEAK.ToString()] = percentOfPeak;
                _manager.AddSettings(ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString(), percentOfPeakCalcSettings);

                IPersistentStateDictionary movingSlitCalcSettings = new PersistentStateDictionary();
                movingSlitCalcSettings[MovingSlitSettings.CLIP_LEVEL.ToString()] = msPeakPercent;
                _manager.AddSettings(ProgrammableCalculationNames.MOVING_SLIT.ToString(), movingSlitCalcSettings);

                IPersistentStateDictionary smallestApertureCalcSettings = new PersistentStateDictionary();
                smallestApertureCalcSettings[SmallestApertureSettings.CLIP_LEVEL.ToString()] = apPercent;
                _manager.AddSettings(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString(),
                    smallestApertureCalcSettings);

                // D4Sigma is the result when no radio button is checked. The checks run in this
                // fixed order, so the first checked button wins.
                var type = BeamWidthBasisType.D4Sigma;
                if (isD4S)
                    type = BeamWidthBasisType.D4Sigma;
                else if(isKEISO)
                    type = BeamWidthBasisType.KnifeEdge1684;
                else if(isEPSS)
                    type = BeamWidthBasisType.EPSS954;
                else if(isMS)
                    type = BeamWidthBasisType.MovingSlit;
                else if (isKE9010)
                    type = BeamWidthBasisType.KnifeEdge1090;
                else if(isKEProg)
                    type = BeamWidthBasisType.KnifeEdgeProg;
                else if(isPE)
                    type = BeamWidthBasisType.PercentEnergy;
                else if (isPP)
                    type = BeamWidthBasisType.PercentPeak;     

                // The basis type is written after the parameter sets it refers to.
                IPersistentStateDictionary beamWidthBasisCalcSettings = new PersistentStateDictionary();
                beamWidthBasisCalcSettings[BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()] = type;
                _manager.AddSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString(), beamWidthBasisCalcSettings);
            });
            setThread.Start();
            // Close doesn't wait for the thread, so the settings may still be being written after
            // the dialog is gone.
            Close();



        }

        private void OnCancel(object sender, EventArgs e)
        {
            Close();
        }
    }
    
    
}
