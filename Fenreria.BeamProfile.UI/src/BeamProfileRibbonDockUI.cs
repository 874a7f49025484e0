using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamProfile.UI
{
    /// <summary>
    /// The beam profile's tab, which the beam profile manager (051) creates from this assembly as
    /// BEAM_PROFILE_UI on its trunk and this commit lacks: the graphs of the horizontal and the
    /// vertical profile, each a window of its own. This commit holds no ribbon bar of the profile.
    /// </summary>
    public class BeamProfileRibbonDockUI : RibbonDockUI
    {
        private List<UIElement> _dockWindows;

        public BeamProfileRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
        {
        }

        public override string RibbonTabName => Properties.Resources.beamProfileTabHeader;

        public override string VisibilityPersistenceString => RibbonDockUIPrivilege.BEAMPROFILE_PRIVILEGE.ToString();

        public override Visibility Visibility { get; set; }

        public override List<UIElement> RibbonBars => new List<UIElement>();

        public override List<UIElement> DockWindows =>
            _dockWindows ?? (_dockWindows = new List<UIElement>
            {
                new ProfileGraphDockWindow(CoreLogicTrunk, BeamProfileInterfaces.BEAM_PROFILE_X.ToString()),
                new ProfileGraphDockWindow(CoreLogicTrunk, BeamProfileInterfaces.BEAM_PROFILE_Y.ToString()),
            });

        public override object UICollection => DockWindows;
    }
}
