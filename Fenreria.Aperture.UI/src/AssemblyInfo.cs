using Fenreria.TreePattern.Interfaces;

// The screens that the result manager (009) creates from this assembly on its trunk: the aperture tab and
// the computations' quick access buttons.
[assembly: NamedObject("APERTURE_UI", "Fenreria.Aperture.UI.ApertureRibbonDockUI")]
[assembly: NamedObject("COMPUTATIONS_QAT", "Fenreria.Aperture.UI.ComputationsQatUI")]
