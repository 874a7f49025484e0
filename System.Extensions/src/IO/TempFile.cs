namespace System.IO
{
    /// <summary>
    /// A new empty file in the user's temporary folder, deleted again when disposed, for the
    /// readers that take a path rather than a stream.
    /// </summary>
    public sealed class TempFile : IDisposable
    {
        private TempFile(string file)
        {
            File = file;
        }

        /// <summary>
        /// The file's full path.
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Creates the file; with an extension (as ".bgSetup") its name ends in it, else in ".tmp".
        /// </summary>
        public static TempFile Create(string extension = null)
        {
            var file = Path.GetTempFileName();
            if (!string.IsNullOrEmpty(extension))
            {
                var named = Path.ChangeExtension(file, extension);
                System.IO.File.Move(file, named);
                file = named;
            }
            return new TempFile(file);
        }

        public void Dispose()
        {
            if (System.IO.File.Exists(File))
            {
                System.IO.File.Delete(File);
            }
        }
    }
}
