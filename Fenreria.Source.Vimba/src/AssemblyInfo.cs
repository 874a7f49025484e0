using Fenreria.TreePattern.Interfaces;

// The source's trunk, which the data server (014) creates from this plug-in to enumerate and serve its cameras.
[assembly: NamedObject("RAW_DATA_SOURCE_TRUNK", "Fenreria.Source.Vimba.VimbaCoreLogicTrunk")]
