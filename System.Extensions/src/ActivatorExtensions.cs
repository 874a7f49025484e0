/*
 * Creates a T through Activator, using the public constructor whose parameters match args.
 */
namespace System
{
    public static class ActivatorExtensions
    {
        public static T CreateInstance<T>(this IInstanceCreator instanceCreator, params object[] args)
        {
            return (T)Activator.CreateInstance(typeof(T), args);
        }

    }
}
