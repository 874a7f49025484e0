/*
 * Software custom region of interest with an on switch, a settable format, a parameterless
 * SetFormat, and centering flags per axis.
 */
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISWCustomROI: IROIBase
    {
        bool SWCustomROIOn { get; set; }

        void SetFormat();
        IROIFormat Format { get; set; }

        bool CenterX { get; set; }
        bool CenterY { get; set; }
    }
}
