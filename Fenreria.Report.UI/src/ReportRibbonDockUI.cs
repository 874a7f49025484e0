/*
 * Provides the report module's ribbon content to the shared RibbonDockUI host and registers itself
 * with the trunk under the report UI key. Ribbon bars, dock windows and their combined collection
 * are each built on first read and cached.
 */
using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.Report.UI.Properties;
using Fenreria.Interfaces.Report;

namespace Fenreria.Report.UI
{
	public class ReportRibbonDockUI : RibbonDockUI
	{
		private List<UIElement> _dockWindows;
		private List<UIElement> _ribbonBars;
        private List<UIElement> _uiElements;

        public ReportRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
		{
			// Runs before anything reads Resources, so the tab name comes out in the
			// SPGlobalization culture.
			SetCulture();
			trunk.AddInterfaceX(ReportInterfaces.REPORT_UI.ToString(), this);

		}

		public override object UICollection
		{
			get
			{
                // Filled once, ribbon bars first and then dock windows; elements added to either
                // list later are not copied in.
                if (_uiElements == null)
                {
                    _uiElements = new List<UIElement>();
                    foreach (UIElement element in RibbonBars)
                    {
                        _uiElements.Add(element);
                    }
                    foreach (UIElement element in DockWindows)
                    {
                        _uiElements.Add(element);
                    }
                }
                return _uiElements;
            }
		}

		public override string VisibilityPersistenceString => RibbonDockUIPrivilege.PRINT_PRIVILEGE.ToString();

		private void SetCulture()
		{
			Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
		}

		public override string RibbonTabName => Resources.reports;

		public override List<UIElement> RibbonBars
		{
			get
			{

				// One ReportsRibbonBar, created on first read and reused afterwards.
				return _ribbonBars ?? (_ribbonBars = new List<UIElement>
				{
					new ReportsRibbonBar(CoreLogicTrunk)
				});
            } 
		}

		/// <summary>
		/// Stays empty, so UICollection holds only the ribbon bar.
		/// </summary>
		public override List<UIElement> DockWindows => _dockWindows ?? (_dockWindows = new List<UIElement>());

		public override Visibility Visibility { get; set; }
	}
}
