using System;
using System.Threading;

namespace Fenreria.Shared
{
    /// <summary>
    /// A lock that the processes of this machine share by name (a named mutex), so that two of them
    /// do not do the same work at once (the PGR cameras' enumeration, 105, probing the bus).
    /// </summary>
    public static class InterProcessLock
    {
        /// <summary>
        /// Runs the action while holding the lock of that name; returns false, without running it,
        /// when the lock was not had within the timeout.
        /// </summary>
        public static bool TryInLock(string name, TimeSpan timeout, Action action)
        {
            using (var mutex = new Mutex(false, name))
            {
                bool taken;
                try
                {
                    taken = mutex.WaitOne(timeout);
                }
                catch (AbandonedMutexException)
                {
                    // A process that held it ended without releasing it: the lock is now this one's.
                    taken = true;
                }
                if (!taken)
                {
                    return false;
                }
                try
                {
                    action();
                    return true;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
