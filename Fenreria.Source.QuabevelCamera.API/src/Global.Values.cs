namespace Fenreria.Source.QuabevelCamera.API
{
    /// <summary>
    /// including all generic static objects and values. 
    /// </summary>
    public static class QuabevelGlobalValues
    {
        #region static members
        /// <summary>
        /// A licence block is always this many bytes; buffers holding one must match this size.
        /// </summary>
        public const int SIZE_OF_LICENSE_IN_BYTES = 8;
        public const int PHOSPHOR_INDICATION_BYTE = 0xFFFF;
        #endregion
    }
}
