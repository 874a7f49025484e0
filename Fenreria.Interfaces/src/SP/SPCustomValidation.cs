using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

using Fenreria.TreePattern;

namespace Fenreria.Interfaces.SP
{
    /// <summary>
    /// Results of checking a custom video mode; zero alone means the mode passed, every other value
    /// names the first rule it broke.
    /// </summary>
    public enum SPCustomValidation
    {
        // Class SPCustomVideoMode validation messages
        SP_CustomValidation_OK                                   = 0,
        /// <summary>
        /// The numeric values are explicit, so existing codes keep their meaning when new ones are
        /// added.
        /// </summary>
        SP_CustomValidation_INVALID_FRAME_RATE                   = 1,
        SP_CustomValidation_INVALID_NUMBER_OF_BITS               = 2,
        SP_CustomValidation_BOUNDARY_ERROR                       = 3,
        SP_CustomValidation_ROI_TOO_LARGE                        = 4,
        SP_CustomValidation_NOT_SUPPORTED_IN_CAMERA_SOFTWARE     = 5,

        // The name that the SP plug-in's frame setter (114) uses.
        SP_CAPTURE_CUSTOM_OK = SP_CustomValidation_OK,
        
    } // SPCustomValidation

} // namespace SP
