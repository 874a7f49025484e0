using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Talnezo frame settings
    /// </summary>
    public interface ITalnezoFrameSetter: IFrameSetter
    {
        /// <summary>
        /// Width of EGB capture
        /// </summary>
        int MaxRoiWidth { get; set; }

        /// <summary>
        /// Height of EGB capture
        /// </summary>
        int MaxRoiHeight { get; set; }

        /// <summary>
        /// Check is custom camera format
        /// </summary>
        /// <returns></returns>
        bool CheckCustomFormat();

        /// <summary>
        /// Setup a special frame format the platform supports
        /// </summary>
        /// <returns></returns>
        bool SetCustomFormat();
    }
}
