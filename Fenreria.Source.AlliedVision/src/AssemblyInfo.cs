using Fenreria.TreePattern.Interfaces;

// The cameras' trunk, which the data server (014) creates from this plug-in to enumerate and serve them.
[assembly: NamedObject("RAW_DATA_SOURCE_TRUNK", "Fenreria.Source.AlliedVision.AlliedVisionCoreLogicTrunk")]
