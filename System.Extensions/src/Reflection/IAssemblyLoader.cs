namespace System.Reflection
{
	/// <summary> Loads assemblies wrapped as IAssembly (see AssemblyLoader). </summary>
	public interface IAssemblyLoader
	{
		IInstanceCreator InstanceCreator { get; }
	}
}
