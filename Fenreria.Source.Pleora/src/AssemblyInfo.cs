using Fenreria.TreePattern.Interfaces;

// The camera core's trunk, which the data server (014) creates from this plug-in to enumerate the GigE cameras.
[assembly: NamedObject("RAW_DATA_SOURCE_TRUNK", "Fenreria.Source.Pleora.PleoraCoreLogicTrunk")]
