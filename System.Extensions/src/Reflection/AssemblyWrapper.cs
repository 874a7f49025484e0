namespace System.Reflection
{
	/// <summary> Passes each IAssembly member on to the wrapped assembly. </summary>
	public sealed class AssemblyWrapper : IAssembly
	{
		private readonly Assembly _assembly;

		public AssemblyWrapper( Assembly assembly )
		{
			_assembly = assembly;
		}
		public string CodeBase => _assembly.CodeBase;
		public AssemblyName GetName() => _assembly.GetName();
		public Type[] GetTypes() => _assembly.GetTypes();
	}
}
