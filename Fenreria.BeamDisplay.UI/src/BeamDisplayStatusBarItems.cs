/*
 * Provides the beam display status bar content: a list holding one CursorCrosshairLocations panel,
 * added on the first read of UICollection and returned unchanged afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
	public class BeamDisplayStatusBarItems : AbstractGUI
	{
		private readonly List<UIElement> _panels;

		public BeamDisplayStatusBarItems(ICoreLogicTrunk trunk)
			: base(trunk)
		{
			_panels = new List<UIElement>();
		}

		public override object UICollection
		{
			get
			{
				if (_panels.Count == 0)
				{
					_panels.Add(new CursorCrosshairLocations(CoreLogicTrunk));
				}
				
				return _panels;
			}
		}
	}
}
