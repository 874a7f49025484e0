/*
 * File tracker contract that reports unsaved changes and auto-save, and loads the last or a
 * default setup.
 */
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.Configuration
{
    public interface ISetupTracker : IFileTracker
    {
        bool HasChanges { get; }
        bool AutoSave { get; }

        void LoadLastOrDefault(IProgressUpdater progressUpdater);

    }
}
