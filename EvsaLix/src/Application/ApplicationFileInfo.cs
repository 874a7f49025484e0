using System;
using System.Collections.Generic;

namespace EvsaLix.Application
{
    /// <summary>
    /// A kind of file that the application saves (data or setups): its name in file dialogs, the
    /// folder it goes to by default and its extensions, the first being the one it is saved with.
    /// </summary>
    [Serializable]
    public sealed class ApplicationFileInfo
    {
        public ApplicationFileInfo(string displayName, string defaultDirectory, params string[] extensions)
        {
            DisplayName = displayName;
            DefaultDirectory = defaultDirectory;
            Extensions = extensions ?? new string[0];
        }

        public string DisplayName { get; }

        public string DefaultDirectory { get; }

        public IReadOnlyList<string> Extensions { get; }

        public string PrimaryExtension => Extensions.Count > 0 ? Extensions[0] : null;
    }
}
