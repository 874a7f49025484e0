namespace Fenreria.Interfaces
{
    /// <summary>
    /// A key of the frame metadata dictionary: the name the value is stored under, and the value
    /// that a read gives when the key is absent.
    /// </summary>
    public sealed class FrameMetadataKey<T>
    {
        public FrameMetadataKey(string metadataName, T defaultValue = default(T))
        {
            MetadataName = metadataName;
            DefaultValue = defaultValue;
        }

        public string MetadataName { get; }

        public T DefaultValue { get; }
    }
}
