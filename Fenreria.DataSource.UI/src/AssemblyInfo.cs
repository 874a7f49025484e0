using Fenreria.TreePattern.Interfaces;

// The screens that the data source manager (086) creates from this assembly on its data source trunk:
// the source's ribbon tab and its quick access buttons.
[assembly: NamedObject("CONTROLS_RIBBON_SOURCE_RESIDENT", "Fenreria.DataSource.UI.DataSourceUI")]
[assembly: NamedObject("CONTROLS_QAT_SOURCE", "Fenreria.DataSource.UI.DataSourceQatUI")]
