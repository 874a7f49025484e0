using System.Collections.Generic;
using System.Windows;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Capture.UI
{
    /// <summary>
    /// The frame selection that the data source manager (086) loads from this assembly on its trunk:
    /// the controls that pick the frame buffer's frame shown, which the program disables while it
    /// captures.
    /// </summary>
    public class FrameSelectionGUI : AbstractGUI
    {
        private List<UIElement> _controls;

        public FrameSelectionGUI(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
        }

        public override object UICollection =>
            _controls ?? (_controls = new List<UIElement> { new FrameSelectionUI(CoreLogicTrunk) });
    }
}
