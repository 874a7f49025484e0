/*
 * Holds five static RoutedCommand instances for the UI. Routed commands are matched by object
 * reference, so bindings and invocations must all use these same fields.
 */
using System.Windows.Input;

namespace Fenreria.BeamGage.UI
{
    public class BGCommands
    {
        #region Constructor

        public BGCommands()
        {
        }

        #endregion

        #region Static Data

        public static RoutedCommand MostRecentlyUsed = new RoutedCommand();
        public static RoutedCommand WindowOptionsMenuClick = new RoutedCommand();
        public static RoutedCommand SaveDataFileAs = new RoutedCommand();
        public static RoutedCommand Export = new RoutedCommand();
        public static RoutedCommand WhatsThis = new RoutedCommand();

        #endregion
    }
}
