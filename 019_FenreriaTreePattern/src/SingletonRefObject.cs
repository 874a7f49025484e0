using System;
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
    }
}
