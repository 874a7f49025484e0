/*
 * Logging tab of the ribbon dock. The constructor registers this object in the core logic trunk
 * and checks that a logger is present. The five ribbon bar panels are built lazily on the first
 * request, and UICollection and RibbonBars both return that one shared list. No dock windows are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Logger;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger.UI
{
  public class LoggerRibbonDockUI : RibbonDockUI
  {
    private readonly List<UIElement> _panels;

    public LoggerRibbonDockUI(ICoreLogicTrunk trunk) : base(trunk)
    {
      // The resource culture is set before any panel is built, so later string lookups use it.
      Fenreria.Logger.UI.Properties.Resources.Culture = Shared.SPGlobalization.GetGlobalization().GetCulture;
      _panels = new List<UIElement>();

      // Other components can fetch this object from the trunk under CONTROLS_RIBBON_LOGGING.
      trunk.AddInterfaceX(LoggerUIInterfaces.CONTROLS_RIBBON_LOGGING.ToString(), this);

      var coreLogic = trunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString()) as Interfaces.Logger.ILogger;
      if (coreLogic == null)
        throw new CoreLogicException("Expected CoreLogicTrunk that contains ILogger");
    }

    public override Object UICollection
    {
      get { return InitializePanels(); }
    }

    public override String VisibilityPersistenceString
    {
      get { return RibbonDockUIPrivilege.LOGGING_PRIVILEGE.ToString(); }
    }

    public override String RibbonTabName
    {
      get { return Properties.Resources.logging; }
    }

    public override List<UIElement> RibbonBars
    {
      get { return InitializePanels(); }
    }

    private List<UIElement> InitializePanels()
    {
      // Panels are created only while the list is empty, so repeated calls return the same
      // instances in this order. The two image panels throw if the trunk lacks a logger that
      // supports server changes or lacks the persister factory.
      if (_panels.Count == 0)
      {
        if (CoreLogicTrunk == null)
          throw new CoreLogicException("No Core Logic Object has been set");
        _panels.Add(new LoggerFileSetRibbonBar(CoreLogicTrunk));
        _panels.Add(new LoggerRibbonBar(CoreLogicTrunk));
        _panels.Add(new LoggerRibbonBar2DImage(CoreLogicTrunk));
        _panels.Add(new LoggerRibbonBar3DImage(CoreLogicTrunk));
        _panels.Add(new LoggerSubscriptionRibbonBar(CoreLogicTrunk));
      }
      return _panels;
    }

    public override List<UIElement> DockWindows
    {
      get
      {
        // No dock windows are built, and callers receive null rather than an empty list.
        return null;
      }
    }

    public override Visibility Visibility { get; set; }
  }
}
