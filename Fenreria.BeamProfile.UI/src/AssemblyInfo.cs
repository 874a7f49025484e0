using Fenreria.TreePattern.Interfaces;

// The screen that the beam profile manager (051) creates from this assembly on its trunk: the beam profile's tab.
[assembly: NamedObject("BEAM_PROFILE_UI", "Fenreria.BeamProfile.UI.BeamProfileRibbonDockUI")]
