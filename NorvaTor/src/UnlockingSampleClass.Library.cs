namespace NorvaTor
{
    /// <summary>
    /// The native library handle type that mLibrary points to.
    /// </summary>
    internal struct HINSTANCE__
    {
        public int unused;
    }

    /// <summary>
    /// The half of UnlockingSampleClass that this commit lacks: Init would load the SDK's unlocking
    /// library and open an unlocking handle through its open function, Release would close the handle
    /// and free the library. Which library that is, and what its functions take, this commit does not
    /// tell, so Init loads none: the SDK stays as it is, and mHandle stays 0 (README, 'Missing logic
    /// kept minimal').
    /// </summary>
    public partial class UnlockingSampleClass
    {
        // The unlocking library's open and close functions, once it is loaded.
        private unsafe void* mOpenFnc;
        private unsafe void* mCloseFnc;

        private void Init()
        {
        }

        /// <summary>
        /// Forgets the handle, the functions and the library, none of which Init has loaded.
        /// </summary>
        private unsafe void Release()
        {
            mHandle = 0;
            mOpenFnc = null;
            mCloseFnc = null;
            mLibrary = null;
        }
    }
}
