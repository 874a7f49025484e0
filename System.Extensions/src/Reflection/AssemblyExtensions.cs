using System.Collections.Generic;
using System.Linq;

namespace System.Reflection
{
	public static class AssemblyExtensions
	{
		/// <summary> Gets the resource URI. </summary>
		/// <param name="assembly"> The assembly. </param>
		/// <param name="path">     Full pathname of the file. </param>
		/// <returns> The resource URI. </returns>
		public static Uri GetResourceUri( this IAssembly assembly, string path )
		{
			return new Uri( $@"pack://application:,,,/{assembly.GetName().Name};component/{path}" );
		}

		/// <summary> Gets the running directory. </summary>
		/// <param name="assembly"> The assembly. </param>
		/// <returns> The running directory. </returns>
		public static string GetRunningDirectory( this Assembly assembly )
		{
			if ( assembly == null )
			{
				throw new ArgumentNullException( nameof(assembly) );
			}
			// CodeBase is a file URI, so it is parsed and LocalPath gives a plain file system
			// path.
			var uri       = new Uri( assembly.CodeBase );
			var directory = System.IO.Path.GetDirectoryName( uri.LocalPath );
			// A root or otherwise parentless location yields no directory; an empty string is
			// returned instead of throwing.
			if ( string.IsNullOrWhiteSpace( directory ) )
			{
				return string.Empty;
			}
			var finalUri = new Uri( directory );
			return finalUri.LocalPath;
		}

		/// <summary> Gets the native directory. </summary>
		/// <param name="assembly"> The assembly. </param>
		/// <returns> The native directory. </returns>
		public static string GetNativeDirectory( this Assembly assembly )
		{
			// Picks the subfolder by process bitness, not OS bitness, so a 32-bit process on a
			// 64-bit OS gets "x86".
			return System.IO.Path.Combine( assembly.GetRunningDirectory(), Environment.Is64BitProcess ? "x64" : "x86" );
		}

		/// <summary> Gets the running directory. </summary>
		/// <param name="assembly"> The assembly. </param>
		/// <returns> The running directory. </returns>
		public static string GetRunningDirectory( this IAssembly assembly )
		{
			if ( assembly == null )
			{
				throw new ArgumentNullException( nameof(assembly) );
			}
			var uri       = new Uri( assembly.CodeBase );
			var directory = System.IO.Path.GetDirectoryName( uri.LocalPath );
			if ( string.IsNullOrWhiteSpace( directory ) )
			{
				return string.Empty;
			}
			var finalUri = new Uri( directory );
			return finalUri.LocalPath;
		}

		public static IList<Type> GetTypesImplementingInterface<T>(this IAssembly assembly)
		{
			// The matching rule is by interface full name, so a same-named interface from another
			// assembly also matches.
			var types = assembly.GetTypes();
			var genericType = typeof(T);
			// Only concrete public or nested-public types are kept, so every returned type can be
			// instantiated from outside the assembly.
			return types.Where( t => !t.IsAbstract && !t.IsInterface && (t.IsPublic || t.IsNestedPublic) && ( t.GetInterface( genericType.FullName ) != null ) ).ToList();
		}

		/// <summary> Wraps the assembly. </summary>
		/// <param name="assembly"> The assembly. </param>
		/// <returns> The wrapped assembly. </returns>
		public static IAssembly Wrap( this Assembly assembly )
		{
			if ( assembly == null )
			{
				throw new ArgumentNullException( nameof(assembly) );
			}
			return new AssemblyWrapper( assembly );
		}
	}
}
