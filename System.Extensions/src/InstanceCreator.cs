namespace System
{
    /// <summary> Creates instances by reflection (see ActivatorExtensions.CreateInstance). </summary>
    public interface IInstanceCreator
    {
    }

    public sealed class InstanceCreator : IInstanceCreator
    {
    }
}
