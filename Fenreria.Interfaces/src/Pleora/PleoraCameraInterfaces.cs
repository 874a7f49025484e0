namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// The order of the members sets their numeric values, so insert new ones only at the end.
    /// </summary>
    public enum PleoraInterfaces
    {
        SYSTEM,
        DEVICE,
        STREAM,
        BUFFER_FACTORY,
        SERIAL_PORT,
        DRIVER_CHECKER,
        DEVICE_ENUMERATOR,
        // The name that the Pyrocam IV plug-in's trunk (112) answers with no object.
        MESSAGE
    }

    public enum PleoraPrivileges
    {
        EGB,
        FORMAT,
        INFORMATION,
        TRIGGER,
        CAPTURE
    }
}
