namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    ///  Implement access to the device parameters.
    /// </summary>
    /// <methodology>
    ///  I want to formally abstract away the knowledge of the device
    ///  from the Pleora specific (SDK) code implementation as much
    ///  as possible.
    ///</methodology>
    public interface IPleoraParameterArray
    {
        /// <summary>
        /// Find a register parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraRegisterParameter GetRegisterParameter(string parmName);

        /// <summary>
        /// Find an integer parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraIntegerParameter GetIntegerParameter(string parmName);

        /// <summary>
        /// Find a float parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraFloatParameter GetFloatParameter(string parmName);

        /// <summary>
        /// Find a command parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraCommandParameter GetCommandParameter(string parmName);

        /// <summary>
        /// Find an enumeration parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraEnumParameter GetEnumParameter(string parmName);

        /// <summary>
        /// Find a string parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraStringParameter GetStringParameter(string parmName);

        /// <summary>
        /// Find a boolean parameter
        /// </summary>
        /// <param name="parmName">the parameter to seek</param>
        IPleoraBooleanParameter GetBooleanParameter(string parmName);
    }
}
