namespace Fenreria.Interfaces.Frame
{
  public interface IFrameMetadata
  {
    /// <summary>
    /// Gets the value of the item whose key is specified.
    /// </summary>
    T GetMetadata<T>(MetadataKey<T> key);


    /// <summary>
    /// Sets the value to the item with the specified item if it already exists, otherwise it adds the Key and setss the value.
    /// </summary>
    void SetMetadata<T>(MetadataKey<T> key, T value);


    /// <summary>
    /// Unlike GetMetadata, reports a missing key through the return value.
    /// </summary>
    bool TryGetMetadata<T>(MetadataKey<T> key, out T value);


    void ClearMetaData();
  }
}
