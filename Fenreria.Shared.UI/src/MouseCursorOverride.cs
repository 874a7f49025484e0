using System;
using System.Windows.Input;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// Shows a cursor over the whole application while a long task runs: <c>using (MouseCursorOverride.Wait)</c>
    /// sets the wait cursor, and disposing puts back the cursor that was set before.
    /// </summary>
    public sealed class MouseCursorOverride : IDisposable
    {
        private readonly Cursor _previous;

        private MouseCursorOverride(Cursor cursor)
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        public static MouseCursorOverride Wait => new MouseCursorOverride(Cursors.Wait);

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
