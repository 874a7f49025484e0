namespace EvsaLix.DataSource
{
    /// <summary>
    /// Values that a data source and the processing attach to a frame, by key.
    /// </summary>
    public interface IDataMetadata
    {
        /// <summary>
        /// False when the key is missing or its value is not a T.
        /// </summary>
        bool TryGetMetadata<T>(string key, out T value);
    }

    public static class ReservedMetadataKeys
    {
        /// <summary>
        /// Size of a pixel in microns (double).
        /// </summary>
        public const string PixelScale = "PixelScale";

        /// <summary>
        /// The encoding the source gave the data in (DataEncoding).
        /// </summary>
        public const string OriginalDataEncoding = "OriginalDataEncoding";

        /// <summary>
        /// The encoding of the data after processing (DataEncoding).
        /// </summary>
        public const string DataEncoding = "DataEncoding";
    }

    /// <summary>
    /// How many significant bits a sample has.
    /// </summary>
    public readonly struct DataEncoding
    {
        public DataEncoding(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }

        /// <summary>
        /// The bits by which samples were shifted up from the original encoding to this one.
        /// </summary>
        public int CalculateShift(DataEncoding originalDataEncoding) => BitsPerPixel - originalDataEncoding.BitsPerPixel;
    }
}
