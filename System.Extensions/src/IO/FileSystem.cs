namespace System.IO
{
    /// <summary>
    /// The file system as the settings and file handlers reach it, so that they can be handed
    /// another one; FileSystem.Default is the machine's own.
    /// </summary>
    public interface IFileSystem
    {
        IFile File { get; }

        IPath Path { get; }
    }

    public interface IFile
    {
        bool Exists(string path);

        string ReadAllText(string path);

        void WriteAllText(string path, string contents);
    }

    public interface IPath
    {
        string GetExtension(string path);
    }

    /// <summary>
    /// Hands each call on to System.IO's File and Path.
    /// </summary>
    public sealed class FileSystem : IFileSystem, IFile, IPath
    {
        public static IFileSystem Default { get; } = new FileSystem();

        private FileSystem()
        {
        }

        public IFile File => this;

        public IPath Path => this;

        bool IFile.Exists(string path) => System.IO.File.Exists(path);

        string IFile.ReadAllText(string path) => System.IO.File.ReadAllText(path);

        void IFile.WriteAllText(string path, string contents) => System.IO.File.WriteAllText(path, contents);

        string IPath.GetExtension(string path) => System.IO.Path.GetExtension(path);
    }
}
