using Fenreria.TreePattern.Interfaces;

// The screens that the beam display manager (016) creates from this assembly on the beam display trunk:
// the beam display's tab and the cursor and crosshair locations of the status bar.
[assembly: NamedObject("RIBBON_DOCK_UI", "Fenreria.BeamDisplay.UI.BeamDisplayRibbonDockUI")]
[assembly: NamedObject("BEAM_DISPLAY_STATUS_BAR_ITEMS", "Fenreria.BeamDisplay.UI.BeamDisplayStatusBarItems")]
