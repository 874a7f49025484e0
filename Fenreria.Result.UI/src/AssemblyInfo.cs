using Fenreria.TreePattern.Interfaces;

// The screen that the result manager (009) creates from this assembly on its trunk: the results' tab.
[assembly: NamedObject("COMPUTATION_UI", "Fenreria.Result.UI.ResultsRibbonDockUI")]
