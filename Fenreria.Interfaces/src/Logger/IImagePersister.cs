namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// Enables or disables image persistence.
    /// </summary>
    public interface IImagePersister
    {
        /// <summary>
        /// Each format is an independent flag, so any combination, including none, may be set.
        /// </summary>
        bool Bmp { get; set; }
        bool Gif { get; set; }
        bool Jpeg { get; set; }
        bool Png { get; set; }
        bool Tiff { get; set; }
    }
}
