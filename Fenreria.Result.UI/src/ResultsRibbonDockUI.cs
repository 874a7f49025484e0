using System.Collections.Generic;
using System.Windows;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// The results' tab, which the result manager (009) creates from this assembly as
    /// COMPUTATION_UI on its trunk and this commit lacks: the statistics and divergence ribbon
    /// bars and the results window, which the result manager saves and restores through it. The
    /// result manager's trunk holds the engine, the translator and the main program's trunk.
    /// </summary>
    public class ResultsRibbonDockUI : RibbonDockUI, IResultRibbonDockUI
    {
        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly IResultTranslator _translator;
        private readonly ISupportInterfaceX _mainTrunk;
        private List<UIElement> _ribbonBars;
        private ResultsWindow _resultsWindow;

        public ResultsRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            _resultEngine = (ISupportGetInterfaceX)trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE));
            _translator = (IResultTranslator)trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR));
            _mainTrunk = (ISupportInterfaceX)trunk.GetInterfaceX(BeamGageInterfaces.BEAMGAGE_TRUNK.ToString());
        }

        public override string RibbonTabName => Properties.Resources.resultsTabHeader;

        public override string VisibilityPersistenceString => RibbonDockUIPrivilege.COMPUTATIONS_PRIVILEGE.ToString();

        public override Visibility Visibility { get; set; }

        public override List<UIElement> RibbonBars =>
            _ribbonBars ?? (_ribbonBars = new List<UIElement> { new Statistics(_resultEngine), new Divergence(_resultEngine, _translator) });

        public override List<UIElement> DockWindows => new List<UIElement> { ResultsWindow };

        public IPersistent GetResultWindow => ResultsWindow;

        private ResultsWindow ResultsWindow => _resultsWindow ?? (_resultsWindow = new ResultsWindow(_mainTrunk, _resultEngine, _translator));

        public override object UICollection
        {
            get
            {
                var elements = new List<UIElement>(RibbonBars);
                elements.AddRange(DockWindows);
                return elements;
            }
        }
    }
}
