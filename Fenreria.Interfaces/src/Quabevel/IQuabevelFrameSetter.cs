/*
 * Sets the frame format by string, by name from the supported list, or by explicit size, offset
 * and binning. Reads back the current format, its name and the raw camera structure.
 */
using System.Collections.Generic;


namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelFrameSetter : IFrameSetter, IRawFrameFormat
    {
        int MaxRoiWidth { get; set; }

        int MaxRoiHeight { get; set; }

        /// <summary>
        /// In LucamFrameFormat, subSampleX and binningX share bytes, as do subSampleY and binningY,
        /// so writing one changes the other.
        /// </summary>
        LucamFrameFormat QuabevelFrameFormat { get; }

        bool StringToFrameFormat(string str);

        string FrameFormatToString(IRawFrameFormat fs);

        IList<string> GetSupportedFrameFormats();

        bool SetFrameFormatByName(string strFormatName);

        IRawFrameFormat CurrentFrameFormat { get; }
        
        string CurrentFrameFormatName { get; }

        bool SetFormat(int width, int height, int offsetX, int offsetY, int binningX, int binningY, BinType binType);
    }
}
