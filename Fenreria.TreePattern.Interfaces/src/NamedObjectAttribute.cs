using System;

namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Names, on a plug-in assembly, a class that the loading program creates from it (a data source's
    /// core logic trunk, the automation trunk): AttributeName says which object it is, ObjectName is
    /// the full name of its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class NamedObjectAttribute : Attribute
    {
        public NamedObjectAttribute(string attributeName, string objectName)
        {
            AttributeName = attributeName;
            ObjectName = objectName;
        }

        public string AttributeName { get; }

        public string ObjectName { get; }
    }
}
