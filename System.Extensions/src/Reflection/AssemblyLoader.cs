/*
 * Implements IAssemblyLoader by forwarding each load call to the matching static Assembly method
 * and passing the result through the Wrap extension, so callers receive IAssembly instead of
 * Assembly; GetAssemblyName only reads the name from a file and returns it unwrapped.
 */
using System.Configuration.Assemblies;
using System.Reflection;
using System.Security;

namespace System.Reflection
{
	public sealed class AssemblyLoader : IAssemblyLoader
	{
		public AssemblyLoader()
		{
			// The creator is built once per loader here and exposed through a getter-only
			// property, so it cannot be replaced after construction.
			this.InstanceCreator = new InstanceCreator();
		}
		public AssemblyName GetAssemblyName( string assemblyFile )
		{
			return AssemblyName.GetAssemblyName( assemblyFile );
		}
		public IAssembly Load( string assemblyString )
		{
			return Assembly.Load( assemblyString ).Wrap();
		}
		public IAssembly Load( AssemblyName assemblyRef )
		{
			return Assembly.Load( assemblyRef ).Wrap();
		}
		public IAssembly Load( byte[] rawAssembly )
		{
			return Assembly.Load( rawAssembly ).Wrap();
		}
		public IAssembly Load( byte[] rawAssembly, byte[] rawSymbolStore )
		{
			return Assembly.Load( rawAssembly, rawSymbolStore ).Wrap();
		}
		public IAssembly Load( byte[] rawAssembly, byte[] rawSymbolStore, SecurityContextSource securityContextSource )
		{
			return Assembly.Load( rawAssembly, rawSymbolStore, securityContextSource ).Wrap();
		}
		public IAssembly LoadFile( string path )
		{
			return Assembly.LoadFile( path ).Wrap();
		}
		public IAssembly LoadFrom( string assemblyFile )
		{
			return Assembly.LoadFrom( assemblyFile ).Wrap();
		}
		public IAssembly LoadFrom( string assemblyFile, byte[] hashValue, AssemblyHashAlgorithm hashAlgorithm )
		{
			return Assembly.LoadFrom( assemblyFile, hashValue, hashAlgorithm ).Wrap();
		}
		/// <summary>
		/// Reflection-only loads give an assembly that can be inspected but whose code cannot run;
		/// the result is still wrapped like the others.
		/// </summary>
		public IAssembly ReflectionOnlyLoad( string assemblyString )
		{
			return Assembly.ReflectionOnlyLoad( assemblyString ).Wrap();
		}
		public IAssembly ReflectionOnlyLoad( byte[] rawAssembly )
		{
			return Assembly.ReflectionOnlyLoad( rawAssembly ).Wrap();
		}
		public IAssembly ReflectionOnlyLoadFrom( string assemblyFile )
		{
			return Assembly.ReflectionOnlyLoadFrom( assemblyFile ).Wrap();
		}
		public IAssembly UnsafeLoadFrom( string assemblyFile )
		{
			return Assembly.UnsafeLoadFrom( assemblyFile ).Wrap();
		}
		public IInstanceCreator InstanceCreator { get; }
	}
}
