using System.IO;
using System.Windows.Input;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// Mouse cursors that the screens keep as resources: the positional stability window's move
    /// cursor (084) is read from its assembly's cursor file.
    /// </summary>
    public static class MouseCursorHelper
    {
        public static Cursor LoadCursorFromStream(Stream stream) => new Cursor(stream);
    }
}
