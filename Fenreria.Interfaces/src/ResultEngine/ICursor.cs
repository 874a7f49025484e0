/*
 * A crosshair with added rotation, an on-axis flag, a zoom-to-cursor toggle and profile display
 * toggles. As an ILimit it also carries a limiting format.
 */
using System.Runtime.InteropServices;
using Fenreria.TreePattern.Interfaces;
using System.Windows;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICursor : ICrosshair, ISupportServerChange, ILimit
    {
        double Rotation { get; set; }
        bool OnAxis { get; }
        bool ZoomToCursor { get; set; }
        bool ShowProfiles { get; set; }
        bool ShowReferenceProfiles { get; set; }
        /// <summary>
        /// Because the parameter has [Optional] but no default value, callers may leave out the
        /// flag, and false, the bool default, is passed.
        /// </summary>
        ILineCollection GetMmLineCollection([Optional] bool isReferenceFrame);
    }
}
