using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NorvaTor
{
    public partial class UnlockingSampleClass : IDisposable
    {
        private ulong mHandle = 0;
        // Library Handle
        private unsafe HINSTANCE__* mLibrary = null;

        public unsafe UnlockingSampleClass ()
        {
            mHandle = 0;
            mLibrary = null;
            mOpenFnc = null;
            mCloseFnc = null;

            // Init runs only after the handle and function pointers are cleared.
            Init ();
        }

        protected virtual void Dispose (
             [MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose call releases the plugin; with disposing false nothing is
            // freed.
            if (true == disposing)
            {
                // Call cleanup code, dispose references to other objects, etc.
                Release ();
            }
        }

        public void Dispose ()
        {
            Dispose (true);
            // Release has already run, so finalization is skipped.
            GC.SuppressFinalize (this);
        }
    }
}
