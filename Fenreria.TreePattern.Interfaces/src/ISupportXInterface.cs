/*
 * Looks up objects on a trunk by a string key, and the extensions call GetInterfaceX and cast its
 * result to a requested class type.
 */
namespace Fenreria.TreePattern.Interfaces
{
    public interface ISupportGetInterfaceX
    {
        /// <summary>
        /// Returns an untyped object for the key, and the extensions below treat null as not found.
        /// </summary>
        object GetInterfaceX(string interfaceX);
    }

    public interface ISupportInterfaceX : ISupportGetInterfaceX
    {
        void AddInterfaceX(string interfaceX, object o);
    }

    /// <summary>
    /// Extension for CoreLogicTrunk
    /// </summary>
    public static class CoreLogicTrunkExtensions
    {
        /// <summary>
        /// Get Interface object from CoreLogicTrunk
        /// </summary>
        public static T GetInterface<T>(this ISupportGetInterfaceX coreLogicTrunk, string interfaceX) where T : class
        {
            if (coreLogicTrunk == null)
            {
                // The text is passed as the single-string constructor argument, which
                // ArgumentNullException treats as the parameter name.
                throw new System.ArgumentNullException("The trunk is null.");
            }
            // The as cast gives null both when nothing is found and when the object is of another
            // type, so callers cannot tell the two apart.
            return coreLogicTrunk.GetInterfaceX(interfaceX) as T;
        }

        /// <summary>
        /// Try Get Interface object from CoreLogicTrunk
        /// </summary>
        public static bool TryGetInterface<T>(this ISupportGetInterfaceX coreLogicTrunk, string interfaceX, out T interfaceXObject) where T : class
        {
            if (coreLogicTrunk == null)
            {
                throw new System.ArgumentNullException("The trunk is null.");
            }

            // Any exception from GetInterfaceX is swallowed and reported as false with a null out
            // value.
            try
            {
                object interface_object = coreLogicTrunk.GetInterfaceX(interfaceX);

                if (interface_object == null)
                {
                    interfaceXObject = null;
                    return false;
                }

                T result_T = interface_object as T;

                if (result_T == null)
                {
                    interfaceXObject = null;
                    return false;
                }

                interfaceXObject = result_T;
                return true;
            }
            catch
            {
                interfaceXObject = null;
                return false;
            }
        }
    }
}
