/*
 * Supplies the beam display ribbon tab: its ribbon bars, its dock windows and a combined list of
 * both, each built on first access and reused afterwards. The constructor rejects a trunk that
 * lacks a data-source trunk with a frame-computer manager, and applies the globalization culture.
 * The 2D and 3D dock windows are also published on the trunk, and the pan/zoom window is built
 * against the 2D one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Fenreria.BeamDisplay.UI.Properties;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
	public class BeamDisplayRibbonDockUI : RibbonDockUI
	{
		private List<UIElement> _dockWindows;

		private List<UIElement> _ribbonBars;

        private List<UIElement> _uiElements;

		public BeamDisplayRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
		{
			TestForValidTrunk(trunk);

		    // The culture goes to Resources and to the thread running the constructor, so
		    // localized strings resolve in it.
		    var cultureInfo = SPGlobalization.GetGlobalization().GetCulture;
            Resources.Culture = cultureInfo;
		    Thread.CurrentThread.CurrentCulture = cultureInfo;
		    Thread.CurrentThread.CurrentUICulture = cultureInfo;
		}

		public override string RibbonTabName
		{
			get { return Resources.beamDisplayTabHeader; }
		}

		/// <summary>
		/// Built once in this order, which is the order returned; later calls return the same list.
		/// </summary>
		public override List<UIElement> RibbonBars
		{
			get
			{
				if (_ribbonBars == null)
				{
					if (CoreLogicTrunk == null)
					{
						throw new CoreLogicException("No Core Logic Object has been set");
					}

					_ribbonBars = new List<UIElement>();

					var colorRibbonBar = new ColorRibbonBar(CoreLogicTrunk);
					_ribbonBars.Add(colorRibbonBar);

					_ribbonBars.Add(new Properties2DRibbonBar(CoreLogicTrunk));
					_ribbonBars.Add(new CursorRibbonBar(CoreLogicTrunk));
					_ribbonBars.Add(new CrosshairRibbonBar(CoreLogicTrunk));
					_ribbonBars.Add(new PanZoomRibbonBar(CoreLogicTrunk));
					_ribbonBars.Add(new PanZoom3DRibbonBar(CoreLogicTrunk));
				}
				return _ribbonBars;
			}
		}

		public override List<UIElement> DockWindows
		{
			get
			{
				if (_dockWindows == null)
				{
					if (CoreLogicTrunk == null)
					{
						throw new CoreLogicException("No Core Logic Object has been set");
					}

					// Created first because the pan/zoom window reads this window's grid and image
					// sizes.
					var bd2d = new BeamDisplay2DDockWindow(CoreLogicTrunk);
                    CoreLogicTrunk.AddInterfaceX(BeamDisplayUIInterfaces.BEAM_DISPLAY_2D_DOCK_WINDOW.ToString(), bd2d);

					_dockWindows = new List<UIElement>();
					_dockWindows.Add(bd2d);

					var bd3d = new BeamDisplay3DDockWindow(CoreLogicTrunk);
					_dockWindows.Add(bd3d);
                    CoreLogicTrunk.AddInterfaceX(BeamDisplayUIInterfaces.BEAM_DISPLAY_3D_DOCK_WINDOW.ToString(), bd3d);

					_dockWindows.Add(new BeamDisplayPanZoomWindow(bd2d, CoreLogicTrunk));

				}
				return _dockWindows;
			}
		}

	    public override string VisibilityPersistenceString
	    {
            get { return RibbonDockUIPrivilege.BEAMDISPLAY_PRIVILEGE.ToString(); }
	    }

        public override Visibility Visibility { get; set; }

		/// <summary>
		/// An exception while resolving, such as GetInterfaceX on a null data-source trunk, is
		/// swallowed. Whichever step fails leaves its variable null, so the checks below raise
		/// CoreLogicException.
		/// </summary>
		private void TestForValidTrunk(ICoreLogicTrunk trunk)
		{
			IManageFrameComputers manageFrameComputers = null;
			ICoreLogicTrunk coreLogicTrunk = null;

			try
			{
				coreLogicTrunk = (trunk).GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
				manageFrameComputers = (coreLogicTrunk).GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
			}
			catch
			{
			}

			if (coreLogicTrunk == null)
			{
                throw new CoreLogicException();
			}

			if (manageFrameComputers == null)
			{
                throw new CoreLogicException();
			}
		}

		/// <summary>
		/// Reading RibbonBars and DockWindows here creates them if needed, and the bars come before
		/// the dock windows.
		/// </summary>
		public override object UICollection
		{
			get
			{
			    if (_uiElements == null)
			    {
                    if (CoreLogicTrunk == null)
                    {
                        throw new CoreLogicException("No Core Logic Object has been set");
                    }

                    _uiElements = new List<UIElement>();

				    foreach (var ui in RibbonBars)
				    {
				        _uiElements.Add(ui);
				    }

                    foreach (var ui in DockWindows)
                    {
                        _uiElements.Add(ui);
                    }
			    }
				return _uiElements;
			}
		}
	}
}
