/*
 * Reflection helpers. One returns the assembly that defines an object's runtime type. The others
 * test a type's interface list against T, which must be an interface, or an ArgumentException is
 * thrown.
 */
using System.Linq;
using System.Reflection;

namespace System
{
    public static class TypeExtensions
    {
        public static Assembly AssemblyOf(this object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.GetType().Assembly;
        }

        public static bool ImplementsInterface<T>(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            Type interfaceType = typeof(T);
            if (interfaceType.IsInterface == false)
            {
                throw new ArgumentException("The type specified is not an interface.");
            }

            // GetInterfaces includes interfaces gained through base classes and inherited
            // interfaces. An interface type does not list itself, so
            // typeof(IDisposable).ImplementsInterface<IDisposable>() is false.
            return type.GetInterfaces().Contains(interfaceType);
        }

        public static bool ImplementsInterfaceExclusively<T>(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            Type interfaceType = typeof(T);
            if (interfaceType.IsInterface == false)
            {
                throw new ArgumentException("The type specified is not an interface.");
            }

            var interfaces = type.GetInterfaces().ToList();
            // Inherited interfaces count too. A class whose only declared interface is IList<int>
            // has several entries, so it returns false.
            return interfaces.Count == 1 && interfaces[0] == interfaceType;
        }
    }
}
