/*
 * Declares small service contracts for cancelling, error display, process listing and status
 * updates. It also has a camera frame format that extends IFrameSetter with video mode and ROI
 * units, the ribbon tab contract, and one shared wait constant.
 */
using System;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces
{
    public interface ICancelCallback
    {
        void Cancel();
    }

    public interface IErrorDisplay
    {
        /// <summary>
        /// The ErrorCriticality and ErrorMessage enums it takes are declared alongside the frame
        /// state enums.
        /// </summary>
        void ShowError(ErrorCriticality critcality, Exception e, ErrorMessage msg);
    }

    public interface IPGRFrameFormat : IFrameSetter
    {
        FlyCaptureVideoMode VideoMode { get; }
        UInt32 RawVideoFormat { get; }
        UInt32 RawVideoMode { get; }

        //  Auto-probed ROI unit (only for Format-7 cameras)
        Int32 ROIPixelUnitHorz { get; }
        Int32 ROIPixelUnitVert { get; }
        Int32 ROIOffsetUnitHorz { get; }
        Int32 ROIOffsetUnitVert { get; }
    }

    public interface IProcessAPI
    {
        System.Collections.Generic.List<String> EnumerateProcesses();
    }

    public interface IRibbonDockUI : IAbstractGUI, IVisibilityPersistence
	{
		String RibbonTabName { get; }

        System.Collections.Generic.List<System.Windows.UIElement> RibbonBars { get; }

        System.Collections.Generic.List<System.Windows.UIElement> DockWindows { get; }

        System.Windows.Visibility Visibility { get; set; }
    }

    public interface IStatusBar
    {
        void UpdateStatus(String StatusText);
        void UpdateStatus(Double PercentComplete);
        void UpdateStatus(String StatusText, Double PercentComplete);
    }

    public static class InitTime
    {
        /// <summary>
        /// A const, so 10000 is copied into every referencing assembly at compile time, and
        /// changing it requires rebuilding them.
        /// </summary>
        public const int msWait = 10000;
    }
}
