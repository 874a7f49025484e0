/*
 * Works on a WeakReference<T> target only while it has not been collected, and finds in a list the
 * reference whose live target is a given object. Each call fetches the target again through
 * TryGetTarget.
 */
using System.Collections.Generic;

namespace System
{
    public static class WeakReferenceExtensions
    {
        public static bool TryWithTarget<T>(this WeakReference<T> reference, Action<T> action) where T : class
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (reference.TryGetTarget(out T target) == false)
            {
                return false;
            }

            // The local target is a strong reference, so the object stays alive while action runs.
            action(target);
            return true;
        }

        public static bool IsAlive<T>(this WeakReference<T> reference) where T : class
        {
            if (reference == null)
            { 
                throw new ArgumentNullException(nameof(reference));
            }

            // The answer can go stale once this returns, because the target may be collected
            // afterwards. TryWithTarget has no such gap.
            return reference.TryGetTarget(out T target);
        }

        public static bool TryGetReference<T>(this IList<WeakReference<T>> referenceList, T targetMatch, out WeakReference<T> reference) where T : class
        {
            if (referenceList == null)
            {
                throw new ArgumentNullException(nameof(referenceList));
            }

            if (targetMatch == null)
            {
                throw new ArgumentNullException(nameof(targetMatch));
            }

            foreach (var referenceItem in referenceList)
            {
                // With a class-constrained T, == compares references, so only the same instance
                // matches. Collected entries are skipped, and the first match in list order wins.
                if (referenceItem.TryGetTarget(out T target) && target == targetMatch)
                {
                    reference = referenceItem;
                    return true;
                }
            }

            reference = null;
            return false;
        }
    }
}
