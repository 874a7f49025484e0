using Fenreria.TreePattern.Interfaces;

// The ribbon panels that the main program's data source manager (060) loads for this source.
[assembly: NamedObject("CONTROLS_RIBBON_SOURCE", "Fenreria.Source.TalnezoCamera.UI.TalnezoCameraUI")]
