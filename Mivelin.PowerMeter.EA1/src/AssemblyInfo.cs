using Fenreria.TreePattern.Interfaces;

// The driver's trunk, which the power meter trunk (036) creates from this library.
[assembly: NamedObject("POWERMETER_TRUNK", "Mivelin.PowerMeter.EA1.EA1CoreLogicTrunk")]
