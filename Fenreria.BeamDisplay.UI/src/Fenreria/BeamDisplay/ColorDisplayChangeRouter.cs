/*
 * Holds the beam display's color display choice, restores it from state stored in the trunk under
 * the COLOR_DISPLAY key, then registers itself under that same key. Setting DisplaySetting queues
 * both the assignment and the DisplayChange event on the application dispatcher at render
 * priority. The getter therefore returns the old value until that queued work runs. GetState and
 * SetState round-trip the value under a single key.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay
{
    public class ColorDisplayChangeRouter : IPersistent
    {
        ColorDisplayOptions _displaySetting = ColorDisplayOptions.COLOR_BAR;
        public ColorDisplayChangeRouter(ICoreLogicTrunk beamDisplayTrunk)
        {
            SetState(beamDisplayTrunk.GetInterfaceX(BeamDisplayUIInterfaces.COLOR_DISPLAY.ToString()) as IPersistentStateDictionary);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayUIInterfaces.COLOR_DISPLAY.ToString(), this);
        }

        public ColorDisplayOptions DisplaySetting
        {
            get { return _displaySetting; }
            set {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() => {
                    _displaySetting = value;
                    if (DisplayChange != null)
                        DisplayChange(this);
                    }));
            }
        }
        public event Void_Object DisplayChange;

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();
            state.Add(ColorDisplayRouterState.DISPLAY_SETTING.ToString(), _displaySetting);
            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes != null) {
                // A stored value that is not a ColorDisplayOptions is ignored, which leaves the
                // COLOR_BAR default in place.
                if (nodes[ColorDisplayRouterState.DISPLAY_SETTING.ToString()] is ColorDisplayOptions) {
                    // This goes through the dispatcher, so even during construction the restored
                    // value takes effect only after the queued work runs.
                    DisplaySetting = (ColorDisplayOptions)nodes[ColorDisplayRouterState.DISPLAY_SETTING.ToString()];
                }
            }
        }
    }
}
