using System;
using System.Reflection;

namespace EvsaLix
{
    /// <summary>
    /// The path of a file; casts to and from its text.
    /// </summary>
    public sealed class FilePath : IEquatable<FilePath>
    {
        public FilePath(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public static explicit operator FilePath(string path) => new FilePath(path);

        public static explicit operator string(FilePath filePath) => filePath?.Path;

        public bool Equals(FilePath other) => other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as FilePath);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Path);

        public override string ToString() => Path;
    }

    /// <summary>
    /// Loads the assemblies of plug-ins, such as result libraries.
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// Null when the file holds no loadable assembly.
        /// </summary>
        Assembly LoadAssembly(FilePath filePath);
    }
}
