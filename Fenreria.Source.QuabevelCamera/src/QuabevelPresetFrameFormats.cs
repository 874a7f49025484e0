using System.Collections.Generic;
using Fenreria.Interfaces.Quabevel;

namespace Fenreria.Source.QuabevelCamera
{
    /// <summary>
    /// The frame formats that a model offers by name, in the frame setter's form. Only the science
    /// camera's full frame is known here (the raw data source names it); other models offer none,
    /// and take their formats from a region of interest.
    /// </summary>
    public static class QuabevelPresetFrameFormats
    {
        public static IList<string> GetFrameFormats(LucamModel model)
        {
            return model == LucamModel.QUABEVEL_LCM_SCIENCE_FOX_SYSTEM
                ? new List<string> { "2064,1544,0,0,1,Binning" }
                : new List<string>();
        }
    }
}
