using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Aperture.UI
{
    /// <summary>
    /// The aperture tab that the result manager (009) loads from this assembly on its trunk: the manual
    /// aperture and partition bars, and the partition delta tables of the centroid's and the peak's
    /// places (each, and its X and Y), as the report (017) names those results.
    /// </summary>
    public class ApertureRibbonDockUI : RibbonDockUI
    {
        private static readonly (string Result, string Header)[] Deltas =
        {
            ("CentroidPositionPoint", "Center of Mass Δ"), ("centroidX", "Center of Mass Δ X"), ("centroidY", "Center of Mass Δ Y"),
            ("PeakPositionPoint", "Peak Δ"), ("peakLocX", "Peak Δ X"), ("peakLocY", "Peak Δ Y"),
        };

        private List<UIElement> _ribbonBars;
        private List<UIElement> _dockWindows;

        public ApertureRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
        }

        // The result manager keeps the engine and translator under these names.
        private ISupportGetInterfaceX ResultEngine => CoreLogicTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX;

        private IResultTranslator ResultTranslator => CoreLogicTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as IResultTranslator;

        public override string VisibilityPersistenceString => RibbonDockUIPrivilege.APERTURE_PRIVILEGE.ToString();

        public override string RibbonTabName => Properties.Resources.apertureTabHeader;

        public override List<UIElement> RibbonBars => _ribbonBars ?? (_ribbonBars = new List<UIElement>
        {
            new ManualApertureRibbonBar(ResultEngine, ResultTranslator),
            new PartitionRibbonBar(ResultEngine, ResultTranslator),
        });

        public override List<UIElement> DockWindows => _dockWindows ?? (_dockWindows = Deltas
            .Select(d => (UIElement)new DeltaTable(ResultEngine, ResultTranslator, d.Result + "DeltaTable", d.Header, d.Result))
            .ToList());

        public override object UICollection => RibbonBars.Concat(DockWindows).ToList();

        public override Visibility Visibility { get; set; }
    }
}
