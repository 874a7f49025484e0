using Fenreria.TreePattern.Interfaces;

// The screen that the logger manager (035) creates from this assembly on the logger's trunk: the logging tab.
[assembly: NamedObject("CONTROLS_RIBBON_LOGGING", "Fenreria.Logger.UI.LoggerRibbonDockUI")]
