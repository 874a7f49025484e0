using Fenreria.TreePattern.Interfaces;

// The trunk that the data server creates from this source plug-in, to enumerate it and to serve it.
[assembly: NamedObject("CoreLogicTrunk", "Fenreria.Source.FileConsole.FileConsoleCoreLogicTrunk")]
