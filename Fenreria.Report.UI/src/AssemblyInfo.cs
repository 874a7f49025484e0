using Fenreria.TreePattern.Interfaces;

// The screen that the report manager (013) creates from this assembly on the report's trunk: the reports tab.
[assembly: NamedObject("REPORT_UI", "Fenreria.Report.UI.ReportRibbonDockUI")]
