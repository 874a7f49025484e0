using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel 
{
    public interface IQuabevelRawDataSource : IRawDataSource, ISupportServerChange, IQuabevelVariantManager
    {
        /// <summary>
        /// To verify the frame is good.
        /// </summary>
        /// <param name="rawFrame"></param>
        void CheckVideoTrigger(ref IRawFrame rawFrame);
        /// <summary>
        /// Also by ref; the frame may be swapped or updated with power meter data.
        /// </summary>
        void CheckPowerMeter(ref IRawFrame frame);
        LucamModel LucamModel { get; }

        /// <summary>
        /// For now as a Camera IP.  Change in version 9+.
        /// </summary>
        /// <param name="bpp"></param>
        bool SetFormatBpp(int bpp);
        
        /// <summary>
        /// Read-only scale taken from the camera.
        /// </summary>
        double BasePixelScale { get; }
    }
}
