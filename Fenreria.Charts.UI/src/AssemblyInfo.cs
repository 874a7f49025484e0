using Fenreria.TreePattern.Interfaces;

// The screen that the charts manager (083) creates from this assembly on the chart engine: the charts' tab, which hands the
// engine the strip charts' window creator.
[assembly: NamedObject("RIBBON_DOCK_UI", "Fenreria.Charts.UI.ChartsRibbonDockUI")]
