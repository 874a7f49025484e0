/*
 * Merges frame setting, raw format, raw frame, persistence and a unique key into one SP setter,
 * adding maximum ROI size.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.SP
{
    public interface ISPFrameSetter : IFrameSetter, IRawFrameFormat, IRawFrame, IPersistent, IUniqueKey
    {
        Int32 MaxRoiWidth { get; set; }
        Int32 MaxRoiHeight { get; set; }

        Boolean CheckCustomFormat();
        Boolean SetCustomFormat();
    }
}
