/*
 * Supplies the Capture ribbon tab: its localized name, its privilege key and its list of ribbon
 * bars. The constructor sets the resource culture first, so every resource string read afterwards
 * uses it, and it rejects trunks without the capture interface. Panels are created lazily on the
 * first read of UICollection or RibbonBars, and both then return the same list.
 */
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Privilege;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System.Windows;

namespace Fenreria.Capture.UI
{
    public class CaptureRibbonDockUI : RibbonDockUI
    {
        readonly List<UIElement> _panels;
        public CaptureRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            if (!(trunk.GetInterfaceX(DataSourceInterfaces.CAPTURE.ToString()) is ICapture capture))
            {
                throw new CoreLogicException("Expected CoreLogicTrunk that implements ICapture");
            }

           _panels = new List<UIElement>();
        }

        public override string VisibilityPersistenceString => RibbonDockUIPrivilege.CAPTURE_PRIVILEGE.ToString();

        public override object UICollection => InitializePanels();

        private List<UIElement> InitializePanels()
        {
            // An empty list means the panels are not built yet; later calls return the cached
            // panels without constructing new ones. Any panel constructor can throw here, e.g.
            // CameraOffsetUI when the processor is missing.
            if (_panels.Count == 0)
            {
                if (CoreLogicTrunk == null)
                {
                    throw new CoreLogicException("No Core Logic Object has been set");
                }
                // The bars are listed in the order they are added.
                _panels.Add(new FrameBufferSizeUI(CoreLogicTrunk));
                _panels.Add(new WriteProtectUI(CoreLogicTrunk, false));
                _panels.Add(new ProcessingUI(CoreLogicTrunk));
                _panels.Add(new FrameCommentUI(CoreLogicTrunk));
                _panels.Add(new ReferenceUI(CoreLogicTrunk));
                _panels.Add(new SubscriptionRateUI(CoreLogicTrunk));
                _panels.Add(new CameraOffsetUI(CoreLogicTrunk));
                _panels.Add(new SmearCorrectionUI(CoreLogicTrunk));
            }
            return _panels;
        }

        public override string RibbonTabName => Properties.Resources.captureTabHeader;

        public override List<UIElement> RibbonBars => InitializePanels();

        /// <summary>
        /// This tab provides no dock windows.
        /// </summary>
        public override List<UIElement> DockWindows => null;

        public override Visibility Visibility { get; set; }
    }
}
