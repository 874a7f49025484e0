using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;

namespace Fenreria.TreePattern
{
    public class SingletonRefObject : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives an infinite remoting lease, so the shared object is never collected
        /// for lease expiry.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The source file of the calling class, the debug name that the SP camera's features (114)
        /// give their callback collections.
        /// </summary>
        protected static string Get__SourceFileName([CallerFilePath] string path = "") => path;
    }
}
