/*
 * Builds logging persisters and caches them by log type and partition name, so repeated requests
 * for the same pair return one shared instance. GetPersister forms a key from the type name, a dot
 * and the partition (or the FULL_FRAME frame name when none is given), creates the matching
 * persister on the first request and then serves it from the cache. Image, ASCII and results
 * persisters need the main application's trunk, which is looked up through the trunk given to the
 * constructor. Binary persisters wrap an HDF5 persister built from an assembly loaded beside the
 * executing one, and that inner persister may be null.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.Applications;
using System.Reflection;
using System.IO;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Logger
{
    public class LoggingPersisterFactory : ILoggingPersisterFactory
    {
        /// <summary>
        /// Set once by the constructor and never null afterwards; it supplies the main application
        /// trunk, the app logger and the HDF5 serializer.
        /// </summary>
        protected ICoreLogicTrunk _trunk = null;
        /// <summary>
        /// Cache keyed by "&lt;LogType&gt;.&lt;partition&gt;"; the code shown adds entries but
        /// never removes them.
        /// </summary>
        protected Dictionary<string, ILoggingPersister> _persisters = new Dictionary<string, ILoggingPersister>();
        private Dictionary<IPartition, ILoggingPersister> _partitionPersisters = new Dictionary<IPartition, ILoggingPersister>();

        /// <summary>
        /// A null trunk is rejected here, so the later lookups through _trunk need no null check of
        /// their own.
        /// </summary>
        public LoggingPersisterFactory(ICoreLogicTrunk trunk)
        {
            if (trunk == null)
            {
                throw new InvalidOperationException("LoggingPersisterFactory must be expects an ICoreLogicTrunk for construction");
            }
            _trunk = trunk;
        }

        /// <summary>
        /// The partition only shapes the cache key and is not passed to any persister. For example,
        /// (IMAGE2D, "P1") gives the key "IMAGE2D.P1", while (CURSOR, null) gives "CURSOR."
        /// followed by FULL_FRAME's string. A partition whose text equals that string shares the
        /// null entry.
        /// </summary>
        public virtual ILoggingPersister GetPersister(LogType t, string partition = null)
        {
            ICoreLogicTrunk appTrunk = null;

            String dictionaryKey = t.ToString() + ".";
            dictionaryKey += partition == null ? MasterFrameName.FULL_FRAME.ToString() : partition;

            // A persister is built only on a cache miss; when a constructor or lookup throws,
            // nothing is stored, so the next call tries again.
            if (!_persisters.ContainsKey(dictionaryKey))
            {
                switch (t)
                {
                    case LogType.BINARY:
                        // The BinaryPersister is created and cached even when the HDF5 persister
                        // is null, and it is not rebuilt later.
                        IPersistSettings hdf5Persister = CreateHDF5Persister();
                        //	 hdf5Persister is null if it could not create an HDF5 Persister
                        _persisters[dictionaryKey] = new BinaryPersister(hdf5Persister);
                        break;
                    case LogType.NONBINARY:
                        // NONBINARY, IMAGE2D and IMAGE3D each hand the main application trunk to
                        // their persister and throw if the trunk cannot be found.
                        appTrunk = _trunk.GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as ICoreLogicTrunk;
                        if (appTrunk == null)
                        {
                            throw new InvalidOperationException("LoggingPersisterFactory unable to get the application CoreLogicTrunk for ascii image persisting");
                        }
                        _persisters[dictionaryKey] = new AsciiPersister(appTrunk);
                        break;
                    case LogType.RESULTS:
                        // RESULTS still requires the main application trunk to be present, but it
                        // builds its persister from the factory's own trunk.
                        appTrunk = _trunk.GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as ICoreLogicTrunk;
                        if (appTrunk == null)
                        {
                            throw new InvalidOperationException("LoggingPersisterFactory unable to get the application CoreLogicTrunk");
                        }
                        _persisters[dictionaryKey] = new ResultsPersister(_trunk);
                        break;
                    case LogType.CURSOR:
                        // Cursor and summing persisters take the factory's trunk directly, with no
                        // application lookup.
                        _persisters[dictionaryKey] = new CursorPersister(_trunk);
                        break;
                    case LogType.SUMMING:
                        _persisters[dictionaryKey] = new SummingPersister(_trunk);
                        break;
                    case LogType.IMAGE2D:
                        appTrunk = _trunk.GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as ICoreLogicTrunk;
                        if (appTrunk == null)
                        {
                            throw new InvalidOperationException("LoggingPersisterFactory unable to get the application CoreLogicTrunk for 2D Image persisting");
                        }
                        _persisters[dictionaryKey] = new Image2DPersister(appTrunk);
                        break;
                    case LogType.IMAGE3D:
                        appTrunk = _trunk.GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as ICoreLogicTrunk;
                        if (appTrunk == null)
                        {
                            throw new InvalidOperationException("LoggingPersisterFactory unable to get the application CoreLogicTrunk for 3D Image persisting");
                        }
                        _persisters[dictionaryKey] = new Image3DPersister(appTrunk);
                        break;
                    default:
                        // An unhandled LogType returns null without caching anything.
                        return null;
                }
            }
            // Every successful path ends here, returning the cached instance for the key.
            return _persisters[dictionaryKey];
        }

        /// <summary>
        /// Returns an HDF5 persister, or null when the setup in the second try block throws or the
        /// assembly reference is null.
        /// </summary>
        private IPersistSettings CreateHDF5Persister()
        {
            IPersistSettings retPersister = null;

            Assembly hdf5Assm = null;
            String executingDir = string.Empty;
            // If the location lookup throws, executingDir stays empty and Path.Combine yields just
            // the DLL file name.
            try
            {
                // Get the directory of the executing assembly.  The HDF5
                // Persister should live there.
                executingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch (Exception) { }

            // This load sits outside both try blocks, so a load failure propagates to the
            // GetPersister caller.
            hdf5Assm = Assembly.LoadFrom(Path.Combine(executingDir, "Fenreria.HDF5Persister.dll"));
            try
            {
                // A logger registered on the trunk is preferred, and EmptyAppLogger.Default is
                // used when none is found.
                var appLogger = _trunk?.GetInterface<EvsaLix.Diagnostics.IAppLogger>(LoggerInterfaces.APP_LOGGER.ToString());
                if (appLogger == null)
                {
                    appLogger = EvsaLix.Diagnostics.EmptyAppLogger.Default;
                }
                // The serializer is looked up by this literal name and is otherwise created with
                // the HDF5 serialization binder.
                var hdf5Serializer = _trunk?.GetInterface<EvsaLix.Configuration.HDF5.IHDF5Serializer>("IHDF5Serializer");
                if (hdf5Serializer == null)
                {
                    hdf5Serializer = new EvsaLix.Configuration.HDF5.HDF5Serializer(
                        appLogger, new HDF5Persister.CommonHDF5SerializationBinder());
                }

                if (hdf5Assm != null)
                {
                    retPersister = new HDF5Persister.CommonHDF5Persister(appLogger, hdf5Serializer);
                }
            }
            catch (Exception) { }

            return retPersister;
        }

    }
}
