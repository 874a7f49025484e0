/// <summary>
/// PowerMeter core logic trunk
///
/// This is where we'd expect to find the GetInterfaceX() that returns the IPowerMeter
/// interfaces for each specific power meter. 
/// </summary>

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Fenreria.TreePattern;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.PowerMeter
{
    public class PowerMeterCoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk
    {
        /// <summary>
        /// Passing a null object removes the name instead of storing null, so a plug-in that failed
        /// to produce a trunk leaves no entry, and the next lookup by that name tries to create it
        /// again.
        /// </summary>
        public override void AddInterfaceX(string interfaceX, object o)
        {
            if (o == null)
            {   _interfaceDict.Remove(interfaceX);  }
            else
            {   _interfaceDict[interfaceX] = o;  }
        }

        /// <summary>
        /// Get interface from UI or Core logic asseblies, we'll create it
        /// </summary>
        /// <param name="interfaceX"></param>
        /// <returns>interface or object if found, null otherwise</returns>
        public override object GetInterfaceX(string interfaceX)
        {
            // The enumerator and select-connect objects are built on their first request and
            // cached under their enum names. Any name containing ".dll" is cut to its file name,
            // so a full path and a bare name share one key; for example
            // "C:\bin\A.PowerMeter.B.dll" becomes "A.PowerMeter.B.dll".
            if (interfaceX == ((PowerMeterInterfaces.POWERMETER_ENUMERATOR).ToString()))
                CreatePowerMeterEnumerator();
            else if (interfaceX == ((PowerMeterInterfaces.POWERMETER_SELECT_CONNECT).ToString()))
                CreatePowerMeterSelectConnect();
            else  
            if (interfaceX.Contains(".dll"))
            {
                interfaceX = Path.GetFileName(interfaceX);

                if (!_interfaceDict.ContainsKey(interfaceX))
                    CreatePowerMeterCoreLogicTrunk(interfaceX);

            }


            // Names this class did not create, or could not create, are passed on to the base
            // trunk.
            if (!_interfaceDict.ContainsKey(interfaceX))
                return base.GetInterfaceX(interfaceX);
            return _interfaceDict[interfaceX];
        }

        private void CreatePowerMeterEnumerator()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString(),
                    new PowerMeterEnumerator(this));
            }
        }
        private void CreatePowerMeterSelectConnect()
        {
            if (!_interfaceDict.ContainsKey(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString()))
            {
                _interfaceDict.Add(PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString(),
                    new PowerMeterSelectConnect(this));
            }
            
        }

        /// <summary>
        /// The plug-in is loaded from the entry assembly's folder joined with the bare file name.
        /// If that folder lookup throws, source stays empty and the name resolves against the
        /// current directory. A load failure returns without adding anything.
        /// </summary>
        private void CreatePowerMeterCoreLogicTrunk(string dsAssemblyFile)
        {
            Assembly assembly = null;
            object[] attributes = null;
            String source = String.Empty;
            try
            {
                source = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            catch { }

            try
            {
                assembly = Assembly.LoadFrom(Path.Combine(source, dsAssemblyFile));
            }
            catch
            {
                return;
            }

            try
            {
                if (assembly != null)
                {
                    attributes = assembly.GetCustomAttributes(typeof(NamedObjectAttribute), false);
                    // The assembly must carry exactly one NamedObjectAttribute. Its ObjectName is
                    // the type name given to CreateInstance. An instance that does not implement
                    // IPowerMeterCoreLogicTrunk becomes null and is stored through AddInterfaceX,
                    // which removes the key.
                    if (attributes.Length == 1)
                    {
                        IPowerMeterCoreLogicTrunk pm =
                            assembly.CreateInstance(((attributes[0]) as NamedObjectAttribute).ObjectName) as IPowerMeterCoreLogicTrunk;

                        AddInterfaceX(dsAssemblyFile, pm);
                    }
                }
            }
            catch (System.Exception)
            {
                
            }
        }

        /// <summary>
        /// Only cached entries that implement IPowerMeterCoreLogicTrunk are disposed. The cast to
        /// IDisposable is unchecked, so each loaded trunk must also implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the loaded power meter core logic trunks
            foreach (var entry in _interfaceDict.Values)
            {
                IPowerMeterCoreLogicTrunk pm = entry as IPowerMeterCoreLogicTrunk;
                if (pm != null)
                {
                    ((IDisposable)pm).Dispose();
                }
            }
        }

    }
}
