using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Base of the main program's managers (data source, results, charts, beam display, profile,
    /// logger, report, factory): each offers its objects by name, and loads its user interface from
    /// a UI assembly among the program's files, where the assembly's NamedObject attribute names
    /// the class for a key, as the data server's and the automation's plug-ins name theirs.
    /// </summary>
    public abstract class MVCManager : IMVCManager, ISupportGetInterfaceX, IDisposable
    {
        protected readonly Dictionary<string, object> _supportInterfaceDict = new Dictionary<string, object>();

        /// <summary>
        /// Where the main application's setup came from; the data source manager restores its
        /// source only for some of them.
        /// </summary>
        protected SetupType _CurrentWorkingFileType;

        public SetupType SetupType
        {
            get => _CurrentWorkingFileType;
            set => _CurrentWorkingFileType = value;
        }

        /// <summary>
        /// The folder of the program's files, which holds the UI assemblies.
        /// </summary>
        protected string SourcePath => Path.GetDirectoryName(typeof(MVCManager).Assembly.Location);

        public abstract void LoadGUIElements();

        public virtual object GetInterfaceX(string interfaceX) =>
            _supportInterfaceDict.TryGetValue(interfaceX, out var o) ? o : null;

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Creates the user interface that the assembly at dllPath names under key, handing it the
        /// trunk whose logic it shows.
        /// </summary>
        protected IAbstractGUI LoadAbstractGUI(string dllPath, string key, ICoreLogicTrunk trunk)
        {
            var assembly = Assembly.LoadFrom(dllPath);
            var named = assembly.GetCustomAttributes<NamedObjectAttribute>().FirstOrDefault(a => a.AttributeName == key)
                        ?? throw new InvalidOperationException(dllPath + " names no user interface " + key);
            return (IAbstractGUI)Activator.CreateInstance(assembly.GetType(named.ObjectName, true), trunk);
        }
    }
}
