namespace System.Reflection
{
	/// <summary>
	/// The parts of an assembly that callers and tests read, so that an assembly can be handed
	/// around wrapped (see AssemblyExtensions.Wrap).
	/// </summary>
	public interface IAssembly
	{
		string CodeBase { get; }
		AssemblyName GetName();
		Type[] GetTypes();
	}
}
