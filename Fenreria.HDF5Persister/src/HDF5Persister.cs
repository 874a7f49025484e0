/*
 * Saves and restores trees of IPersistentStateDictionary to HDF5 files. Nested dictionaries become
 * HDF5 groups. Leaf values become datasets tagged with "Type", "Assembly" and, for arrays longer
 * than one element, "Array Length" attributes. Setup state goes under a root group BG_SETUP and is
 * written by a truncating create; frame and other data are added to BG_DATA and OTHER_DATA groups
 * inside a file that must already exist. One Set overload targets a plain path; the other targets
 * a name in per-user isolated storage, where setup is staged through a temporary file and
 * frame/data calls return FAILURE_DIRECTION. Reading walks groups with the HDF5 group iterator,
 * and LoadDictionary rebuilds dictionaries and turns datasets back into values from their stored
 * type names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FrameProcess;
using Fenreria.Interfaces.Setup;

using Fenreria.Shared;

using HDF5DotNet;

using Polly;

namespace Fenreria.HDF5Persister
{
    /// <summary>
    /// One instance holds the native API wrappers, the target name and the plain/isolated-storage
    /// mode chosen by the last Set call. Every public read and write opens and closes its own file
    /// handle, so no HDF5 file stays open between calls.
    /// </summary>
    public class HDF5Persister : IPersistSettings, IRestoreSettings, IPersistSettingsBinarySerializable
    {
        /// <summary>
        /// Set(IDSInfo) sets this to true and Set(string) sets it to false. It defaults to false,
        /// so before any Set call the instance works in plain mode against an empty file name.
        /// </summary>
        private bool _toFromIso;
        /// <summary>
        /// Per-user, per-domain isolated store obtained once in the constructor. It is used only
        /// when _toFromIso is set, and by ClearIso.
        /// </summary>
        private IsolatedStorageFile _isoStore;

        #region Constructors...

        /// <summary>
        /// The names of the three root groups. ToString on a member gives the group name used in
        /// paths, so "/" + BaseKeys.BG_DATA yields "/BG_DATA".
        /// </summary>
        public enum BaseKeys { BG_SETUP, BG_DATA, OTHER_DATA }

        /// <summary>
        /// Wrapper objects for the attribute, dataset, file, group and type APIs. Dataspaces are
        /// handled through the static H5S class instead.
        /// </summary>
        private IH5AAPI _h5a;
        private IH5DAPI _h5d;
        private IH5FAPI _h5f;
        private IH5GAPI _h5g;
        private IH5TAPI _h5t;

        /// <summary>
        /// Runs once before the first use of the type, so the native HDF5 library can be found
        /// before any wrapper calls into it.
        /// </summary>
        static HDF5Persister()
        {
            NativeAssemblyResolver.Resolve("HDF5DotNet");
            NativeMethods.SetDllDirectory(typeof(HDF5Persister).Assembly.GetNativeDirectory());
        }

        /// <summary>
        /// Creates one wrapper per HDF5 API and opens the isolated store. Choosing a file or mode
        /// is left to a Set overload.
        /// </summary>
        public HDF5Persister()
        {
            _h5a = new H5AAPI();
            if (_h5a == null) { throw new InvalidOperationException("HDF5Persister cannot access the H5A API"); }

            _h5d = new H5DAPI();
            if (_h5d == null) { throw new InvalidOperationException("HDF5Persister cannot access the H5D API"); }

            _h5f = new H5FAPI();
            if (_h5f == null) { throw new InvalidOperationException("HDF5Persister cannot access the H5F API"); }

            _h5g = new H5GAPI();
            if (_h5g == null) { throw new InvalidOperationException("HDF5Persister cannot access the H5G API"); }

            _h5t = new H5TAPI();
            if (_h5t == null) { throw new InvalidOperationException("HDF5Persister cannot access the H5T API"); }

            _isoStore = IsolatedStorageFile.GetUserStoreForDomain();
        }

        #endregion

        #region Privates...

        #region Fields...

        /// <summary>
        /// Stays empty until a Set overload runs. In isolated-storage mode it holds a
        /// store-relative name, not a file system path.
        /// </summary>
        private string _fileName = string.Empty;
        /// <summary>
        /// Retries only HDFException, up to four times after the first attempt, waiting 100, 300,
        /// 700 and 1000 ms. A file that stays locked therefore costs about 2.1 s of waiting before
        /// the last exception escapes to OpenFile's catch. Other exception types are not retried.
        /// </summary>
        private readonly Policy _openRetryPolicy = Policy.Handle<HDF5DotNet.HDFException>()
            .WaitAndRetry(new List<TimeSpan>
                          {
                              TimeSpan.FromMilliseconds(100),
                              TimeSpan.FromMilliseconds(300),
                              TimeSpan.FromMilliseconds(700),
                              TimeSpan.FromMilliseconds(1000)
                          });
        /// <summary>
        /// Handles every value type that has no native HDF5 mapping in ObjectToDataType and
        /// DataTypeToObject.
        /// </summary>
        private readonly SerializationHelper _serializationHelper = new SerializationHelper();

        #endregion

        /// <summary>
        /// Copies from.Length bytes one at a time, starting at from's current position, then closes
        /// both streams. Callers must not touch either stream afterwards.
        /// </summary>
        private static void TransferFile(FileStream from, FileStream to)
        {
            for (int i = 0; i < from.Length; i++)
            {
                byte b = (byte)from.ReadByte();
                to.WriteByte(b);
            }
            from.Close();
            to.Close();
        }

        /// <summary>
        /// Shared failure path for reads. It closes the handle if one was opened and deletes the
        /// named file, then reports FAILURE_LOAD. ReadSetup passes its temporary copy here, and the
        /// plain-mode readers pass null, so in plain mode no file is deleted.
        /// </summary>
        private PersisterStatus Corruption(H5FileId fileId, string file)
        {
            if (fileId != null)
            {
                _h5f.close(fileId);
            }

            if (!string.IsNullOrEmpty(file))
            {
                FileInfo fi = new FileInfo(file);
                fi.Delete();
            }

            return PersisterStatus.FAILURE_LOAD;
        }

        /// <summary>
        /// Returns true only with a non-null handle. Any exception, including one left after the
        /// retries run out, gives false and a null handle, so callers check the result instead of
        /// catching.
        /// </summary>
        private bool OpenFile(string fileName, out H5FileId fileHandle, H5F.OpenMode mode)
        {
            try
            {
                fileHandle = _openRetryPolicy.Execute(() => _h5f.open(fileName, mode));
                return fileHandle != null;
            }
            catch
            {
                fileHandle = null;
                return false;
            }
        }

        #region Writing...

        /// <summary>
        /// Walks one dictionary level. A nested dictionary becomes a group and is persisted
        /// recursively with the group as the new location; any other value becomes a dataset
        /// through ObjectToDataType. When called with a file handle, this method closes that handle
        /// at the end, so WriteSetup does not close it on success.
        /// </summary>
        private/* recursive */void PersistDictionary(H5LocId fileId, IPersistentStateDictionary State)
        {
            string groupName = string.Empty;
            H5GroupId gid = null;
            foreach (string key in State.Keys)
            {
                if (State[key] is IPersistentStateDictionary)
                {
                    // This case should be infrequent...
                    if (fileId is H5FileId)
                    {
                        // when going into a new object inside the file the name needs to be prefixed with a backslash
                        // this forces the creation of a new object 
                        groupName = "/" + key;
                    }
                    else
                    {
                        groupName = key;
                    }

                    // At group level, a blank or whitespace key skips the whole nested dictionary.
                    // At file level the slash prefix makes the name non-blank, so nothing is
                    // skipped there.
                    if (!string.IsNullOrWhiteSpace(groupName))
                    {
                        // The group is created under the current location. For example, key "A"
                        // inside "/BG_SETUP" becomes "/BG_SETUP/A".
                        gid = _h5g.create(fileId, groupName);

                        try
                        {
                            PersistDictionary(gid, State[key] as IPersistentStateDictionary);
                        }
                        finally
                        {
                            // Closes the child group before the next key is handled, even when the
                            // recursive write throws.
                            if (gid != null) { _h5g.close(gid); }
                        }
                    }
                }
                else
                {
                    // Leaf values are written as datasets named by their key at the current file
                    // or group location.
                    ObjectToDataType(fileId as H5FileOrGroupId, key, State[key]);
                }
            }

            // if we are exiting and the fileId is type H5FileId then we need to close it
            if ((fileId != null) && (fileId is H5FileId))
            {
                // This runs only at the top level, because nested calls receive group handles.
                // WriteFrame and WriteData pass group handles and close the file themselves.
                _h5f.close(fileId as H5FileId);
            }
        }

        /// <summary>
        /// Creates a dataset named dataSetName under id. The HDF5 type is picked by comparing the
        /// runtime type exactly, so subclasses and enums fall through to the serialized branch. A
        /// null value throws at GetType, which aborts the whole write; the public writers turn that
        /// into FAILURE_SAVE.
        /// </summary>
        private void ObjectToDataType(H5FileOrGroupId id, string dataSetName, object o)
        {
            // Starts as a one-element dataspace. The array branches overwrite dims[0] with the
            // array length, and that value is later passed to WriteDataAttributes to decide
            // whether "Array Length" is written.
            long[] dims = { 1 };
            H5DataSpaceId dataSpaceId = H5S.create_simple(1, dims);
            H5DataSetId dataSetId = null;
            H5DataTypeId dataTypeId = null;
            Type t = o.GetType();
            string s = o.ToString();

                #region Types...

            if (t == typeof(string))
            {
                // Strings are stored as a fixed-length C_S1 type sized to their UTF-8 byte count,
                // so "héllo" becomes 6 bytes. An empty string keeps the copied type's one-byte
                // size and stores a single NUL, which DataTypeToObject maps back to string.Empty.
                int byteCount = Encoding.UTF8.GetByteCount(s);
                dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
                if (byteCount > 0)
                {
                    _h5t.setSize(dataTypeId, byteCount);
                }

                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                if (byteCount > 0)
                {
                    byte[] d = Encoding.UTF8.GetBytes(s);
                    _h5d.write(dataSetId, dataTypeId, new H5Array<byte>(d));
                }
                else
                {
                    char blank = '\0';
                    _h5d.writeScalar(dataSetId, dataTypeId, ref blank);
                }
            }
            // This conversion is the only mode that seems to work with the HDF5 API
            else if (t == typeof(Int16))
            {
                // Each scalar branch writes with the same native type that the matching read
                // branch in DataTypeToObject uses, so values round-trip without conversion.
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_SHORT);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                short d = (short)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(UInt16))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_USHORT);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                ushort d = (ushort)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(Int32))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_INT);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                int d = (int)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(UInt32))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_UINT);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                uint d = (uint)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(Int32[]))
            {
                // A non-empty array gets its own dataspace sized to its length. For example, {5,
                // 6, 7} gives dims[0] = 3, a 3-int dataset and later an "Array Length" of "3". An
                // empty array is stored as one zero element with dims[0] left at 1, so it reads
                // back as a one-element array.
                int[] d = (int[])o;
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_INT);

                if (d.Length > 0)
                {
                    dims[0] = d.Length;
                    H5DataSpaceId arraySpaceId = H5S.create_simple(1, dims);
                    dataSetId = _h5d.create(id, dataSetName, dataTypeId, arraySpaceId);
                    _h5d.write(dataSetId, dataTypeId, new H5Array<int>(d));
                    H5S.close(arraySpaceId);
                }
                else
                {
                    d = new int[1];
                    dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);
                    _h5d.write(dataSetId, dataTypeId, new H5Array<int>(d));
                }
            }
            else if (t == typeof(Byte[]))
            {
                // Bytes are written as NATIVE_SCHAR, and the reader uses the same type, so each
                // byte round-trips unchanged even though the HDF5 type is signed.
                byte[] d = (byte[])o;
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_SCHAR);

                // get the length of the array returned and if non zero create the array the correct size
                if (d.Length > 0)
                {
                    dims[0] = d.Length;
                    H5DataSpaceId arraySpaceId = H5S.create_simple(1, dims);
                    dataSetId = _h5d.create(id, dataSetName, dataTypeId, arraySpaceId);
                    _h5d.write(dataSetId, dataTypeId, new H5Array<byte>(d));
                    H5S.close(arraySpaceId);
                }
                else
                {
                    d = new byte[1];
                    dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);
                    _h5d.write(dataSetId, dataTypeId, new H5Array<byte>(d));
                }
            }
            else if (t == typeof(Int64))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_LLONG);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                long d = (long)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(UInt64))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_ULLONG);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                ulong d = (ulong)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(bool))
            {
                // NATIVE_HBOOL is copied for both write and read, keeping the stored boolean size
                // consistent in both directions.
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_HBOOL);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);

                bool d = (bool)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(double))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_DOUBLE);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);
                double d = (double)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else if (t == typeof(float))
            {
                dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_FLOAT);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);
                float d = (float)o;
                _h5d.writeScalar(dataSetId, dataTypeId, ref d);
            }
            else
            {
                // The object to be persisted is currently serialized...

                byte[] data = _serializationHelper.Serialize(o);
                // Serialized bytes are stored as one fixed-length string of data.Length bytes. On
                // read, the buffer size is taken from the dataset's storage size, so no length
                // attribute is needed.
                dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
                _h5t.setSize(dataTypeId, data.Length);
                dataSetId = _h5d.create(id, dataSetName, dataTypeId, dataSpaceId);
                _h5d.write(dataSetId, dataTypeId, new H5Array<byte>(data));
            }

            // Only the type copy is closed here. The dataset and the one-element dataspace stay
            // open until WriteDataAttributes has attached the attributes and closes them.
            _h5t.close(dataTypeId);

            #endregion

            // dims[0] is 1 for scalars, strings, serialized objects and empty arrays, and the
            // element count for non-empty arrays.
            WriteDataAttributes(dataSpaceId, dataSetId, t, dims[0]);
        }

        /// <summary>
        /// Attaches string attributes, each a fixed-length C_S1 over the one-element dataspace:
        /// "Type" holds type.ToString() (for example "System.Int32"), and "Assembly" holds the type
        /// name plus the simple assembly name. After the attributes are written it closes the
        /// dataset and the dataspace, so the caller's handles are no longer usable.
        /// </summary>
        private void WriteDataAttributes(H5DataSpaceId dataSpaceId, H5DataSetId dataSetId, Type type, long dimsArraySize)
        {
            // Create a dataset for the Type Attribute
            H5DataTypeId dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
            _h5t.setSize(dataTypeId, type.ToString().Length);
            H5AttributeId attributeId = _h5a.create(dataSetId, "Type", dataTypeId, dataSpaceId);
            // The attribute size is the character count of the type name, and the bytes written
            // are its UTF-8 encoding.
            _h5a.write(attributeId, dataTypeId, new H5Array<byte>(Encoding.UTF8.GetBytes(type.ToString().Substring(0, type.ToString().Length))));
            _h5t.close(dataTypeId);
            _h5a.close(attributeId);

            // Create a dataset for the Assembly Attribute
            string assembly = RemoveStrongName(type.AssemblyQualifiedName);
            dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
            _h5t.setSize(dataTypeId, assembly.Length);
            attributeId = _h5a.create(dataSetId, "Assembly", dataTypeId, dataSpaceId);
            _h5a.write(attributeId, dataTypeId, new H5Array<byte>(Encoding.UTF8.GetBytes(assembly.Substring(0, assembly.Length))));
            _h5t.close(dataTypeId);
            _h5a.close(attributeId);

            // Write out the array length if the data is an array
            if (dimsArraySize > 1)
            {
                dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
                _h5t.setSize(dataTypeId, dimsArraySize.ToString().Length);
                attributeId = _h5a.create(dataSetId, "Array Length", dataTypeId, dataSpaceId);
                _h5a.write(attributeId, dataTypeId, new H5Array<byte>(Encoding.UTF8.GetBytes(dimsArraySize.ToString().Substring(0, dimsArraySize.ToString().Length))));
                _h5t.close(dataTypeId);
                _h5a.close(attributeId);
            }

            _h5d.close(dataSetId);
            H5S.close(dataSpaceId);
        }

        /// <summary>
        /// Keeps the text before the first top-level comma, which is the type name, plus the next
        /// comma-separated field, which is the assembly name, and drops the fields after it. For
        /// example, "N.T, Lib, Version=…, Culture=neutral, PublicKeyToken=…" is reduced to the type
        /// "N.T" and the assembly field " Lib". A string with no top-level comma is returned
        /// unchanged.
        /// </summary>
        private string RemoveStrongName(string p)
        {
            // A top-level comma is needed because generic type names carry bracketed,
            // comma-separated argument names. For "List`1[[X, A, …]], B, …" the split falls after
            // "]]".
            int typeEnd = TopLevelComma(p, 0);
            if (typeEnd < 0) { return p; }
            int asmEnd = p.IndexOf(',', typeEnd + 1);
            string asm = asmEnd < 0 ? p.Substring(typeEnd + 1) : p.Substring(typeEnd + 1, asmEnd - typeEnd - 1);
            return p.Substring(0, typeEnd) + ", " + asm;
        }

        /// <summary>
        /// Returns the index of the first comma at bracket depth zero at or after start, or -1 if
        /// there is none. Each '[' raises the depth and each ']' lowers it.
        /// </summary>
        private static int TopLevelComma(string p, int start)
        {
            int depth = 0;
            for (int i = start; i < p.Length; i++)
            {
                if (p[i] == '[') { depth++; }
                else if (p[i] == ']') { depth--; }
                else if (p[i] == ',' && depth == 0) { return i; }
            }
            return -1;
        }

        #endregion

        #region Reading...

        /// <summary>
        /// Callback for the group iterator, called once for each child of the iterated group. It
        /// always returns 0 so the iteration continues, and it swallows every exception, so an
        /// unreadable child is skipped while its siblings still load. When param is not a
        /// dictionary, group children are ignored.
        /// </summary>
        private int LoadDictionary(H5GroupId id, string objectName, object param)
        {
            try
            {
                IPersistentStateDictionary HDFD = param as IPersistentStateDictionary;
                H5GType type = _h5g.getObjectInfo(id, objectName, false).objectType;
                
                switch (type)
                {
                    case (H5GType.GROUP):
                    {
                        int ID = 0;
                        if (HDFD != null)
                        {
                            IPersistentStateDictionary d = new PersistentStateDictionary();
                            // The child dictionary is added before it is filled. A duplicate name
                            // throws here and the whole group is skipped by the catch below.
                            HDFD.Add(objectName, d);
                            
                            // Recurses through the iterator with the new dictionary as the target,
                            // so nested groups rebuild nested dictionaries of any depth.
                            _h5g.iterate(id, objectName, LoadDictionary, d, ref ID);
                        }
                        break;
                    }
                    case (H5GType.DATASET):
                    {
                        // This seems to protect us from double-delete
                        lock (this)
                        {
                            H5DataSetId dataSetId = null;

                            try
                            {
                                // Each dataset is opened, converted and closed while the lock on
                                // this instance is held.
                                dataSetId = _h5d.open(id, objectName);
                                DataTypeToObject(dataSetId, objectName, param);
                            }
                            finally
                            {
                                if (dataSetId != null) { _h5d.close(dataSetId); }
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Passed to the serialization helper only for values stored in the serialized branch. It
        /// stays null until a caller sets it.
        /// </summary>
        public SerializationBinder Binder { get; set; }        

        /// <summary>
        /// Rebuilds one value from its attributes and data and adds it to param under objectName.
        /// The type comes from the "Assembly" attribute, which holds both type and assembly. If
        /// that attribute has no top-level comma, the "Type" attribute supplies the type name. An
        /// empty type name, or a null result from deserialization, returns without adding anything.
        /// </summary>
        private void DataTypeToObject(H5DataSetId dataSetId, string objectName, object param)
        {
            object outputValue = null;
            H5DataTypeId dataTypeId = null;

            Dictionary<string, string> attributes = new Dictionary<string, string>();
            if (GetObjectAttributes(dataSetId, attributes))
            {
                try
                {
                    var assemblyName = attributes["Assembly"];
                    int comma = TopLevelComma(assemblyName, 0);
                    // Splits only at the first top-level comma, so the array always has one or two
                    // parts. For example, "N.T, Lib" gives "N.T" and " Lib".
                    string[] split = comma < 0 ? new[] { assemblyName } : new[] { assemblyName.Substring(0, comma), assemblyName.Substring(comma + 1) };
                    string assemblyPart, typePart;
                    if (split.Length == 2)
                    {
                        typePart = split[0];
                        assemblyPart = split[1];
                    }
                    else
                    {
                        assemblyPart = assemblyName;
                        typePart = attributes.ContainsKey("Type") ? attributes["Type"] : string.Empty;
                    }
                    if (string.IsNullOrEmpty(typePart))
                    {
                        return;
                    }

                    
                    // The assembly resolver first reuses a loaded assembly with the same simple
                    // name, whatever its version. Otherwise it tries "<name>.dll" through
                    // LoadFrom, and it refuses names that are empty or contain characters not
                    // allowed in file names. The type resolver matches names ignoring case.
                    var type = Type.GetType(string.Format("{0}, {1}", typePart, assemblyPart), name =>
                    {
                        Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
                        if (loaded != null) { return loaded; }
                        if (string.IsNullOrEmpty(name.Name) || name.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) { return null; }
                        try { return Assembly.LoadFrom(string.Format("{0}.dll", name.Name)); }
                        catch { return null; }
                    }, (assembly, tn, throwOnError) => assembly.GetType(tn, throwOnError, true));
                    if (type == typeof(string)) // convert to string
                    {
                        // The storage size equals the UTF-8 byte count the writer used, so the
                        // buffer holds exactly the stored string.
                        long outputSize = _h5d.getStorageSize(dataSetId);
                        dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
                        _h5t.setSize(dataTypeId, (int)outputSize);                        
                        byte[] o = new byte[(int)outputSize];
                        _h5d.read(dataSetId, dataTypeId, new H5Array<byte>(o));
                        // A lone NUL byte is the writer's marker for an empty string.
                        if ((o.Length == 1) && (o[0] == 0x0))
                        {
                            outputValue = string.Empty;
                        }                        
                        if (outputValue == null)
                        {
                            outputValue = Encoding.UTF8.GetString(o);
                        }
                    }
                    
                        // To read in a short
                        // has to match write type NATIVE_SHORT
                    else if (type == typeof(Int16))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_SHORT);
                        Int16 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in an unsigned short
                    // has to match write type NATIVE_USHORT
                    else if (type == typeof(UInt16))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_USHORT);
                        UInt16 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    else if (type == typeof(Int32))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_INT);
                        Int32 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in an unsigned integer
                    // has to match write type NATIVE_UINT
                    else if (type == typeof(UInt32))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_UINT);
                        UInt32 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    else if (type == typeof(Int32[]))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_INT);
                        Int32[] o = new Int32[1]{0};
                        // More than two attributes means "Array Length" was written, which happens
                        // only for arrays longer than one element. Otherwise the default
                        // one-element buffer matches the single stored element.
                        if (attributes.Count > 2)
                        {
                            // For example, an "Array Length" of "3" allocates int[3] before the
                            // read, matching the 3-element dataspace.
                            o = new Int32[int.Parse(attributes["Array Length"])];
                        }
                        _h5d.read(dataSetId, dataTypeId, new H5Array<int>(o));
                        outputValue = o;
                    }
                    else if (type == typeof(byte[]))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_SCHAR);
                        byte[] o = new byte[1]{ 0 };
                        if (attributes.Count > 2)
                        {
                            // Same rule as for int arrays: the length attribute sizes the buffer,
                            // and single-element or empty arrays use the default one-byte buffer.
                            o = new byte[int.Parse(attributes["Array Length"])];
                        }
                        _h5d.read(dataSetId, dataTypeId, new H5Array<byte>(o));
                        outputValue = o;
                    }
                    // To read in a signed long
                    // has to match write type NATIVE_LLONG
                    else if (type == typeof(Int64))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_LLONG);
                        Int64 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in an unsigned long
                    // has to match write type NATIVE_ULLONG
                    else if (type == typeof(UInt64))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_ULLONG);
                        UInt64 o = 0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in a boolean
                    // has to match write type NATIVE_HBOOL
                    else if (type == typeof(bool))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_HBOOL);
                        bool o = false;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in a double
                    // has to match write type NATIVE_DOUBLE
                    else if (type == typeof(double))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_DOUBLE);
                        double o = 0.0;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    // To read in a float
                    // has to match write type NATIVE_FLOAT
                    else if (type == typeof(float))
                    {
                        dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_FLOAT);
                        float o = 0.0f;
                        _h5d.readScalar(dataSetId, dataTypeId, ref o);
                        outputValue = o;
                    }
                    else
                    {
                        // Reads the raw serialized bytes, sized by the dataset's storage, and
                        // hands them to the helper together with the resolved type and Binder.
                        long outputSize = _h5d.getStorageSize(dataSetId);

                            // Since it's complicated to determine where the memory 
                            // allocated for the C_S1 is freed, and since the getstorage size
                            // is being allocated as a char, we can just set the type size
                            // to read in whatever the storage says about the data size
                        dataTypeId = _h5t.copy(H5T.H5Type.C_S1);
                        _h5t.setSize(dataTypeId, (int)outputSize);

                        byte[] o = new byte[outputSize];
                        _h5d.read(dataSetId, dataTypeId, new H5Array<byte>(o));
                        using (var stream = new MemoryStream(o))    
                        {
                            outputValue = _serializationHelper.TryDeserialize(stream, type, Binder);
                            // A null result leaves the entry out of the dictionary instead of
                            // adding a null value.
                            if(outputValue == null) return;
                        }
                    }

                    (param as PersistentStateDictionary).Add(objectName, outputValue);
                }
                finally
                {
                    // Only the type copy is closed here. The dataset handle belongs to
                    // LoadDictionary, which closes it.
                    if (dataTypeId != null) { _h5t.close(dataTypeId); }
                }
            }
            else
            {
                // Thrown when the attributes cannot be read. LoadDictionary's catch swallows it,
                // so only this entry is lost.
                throw new Exception("Attribute Exception",
                    new Exception("The " + objectName +
                        " was unable to iterate through it's attributes to load the element from the file"));
            }
        }

        /// <summary>
        /// Reads every attribute of the dataset as raw bytes of its stored size, decodes them as
        /// UTF-8 and stores them by name. If a name repeats, the first one wins. Any exception
        /// returns false, and entries read before the failure stay in the dictionary.
        /// </summary>
        private bool GetObjectAttributes(H5DataSetId dataSetId, Dictionary<string, string> attributes)
        {
            try
            {
                int nAttributes = _h5a.getNumberOfAttributes(dataSetId);
                for (int i = 0; i < nAttributes; i++)
                {
                    lock (this)
                    {
                        H5AttributeId attributeId = null;
                        H5DataTypeId dataTypeId = null;
                        try
                        {
                            attributeId = _h5a.openIndex(dataSetId, (uint)i);
                            string k = "Type";
                            try
                            {
                                k = _h5a.getName(attributeId);
                            }
                            // Address an initial build that didn't store all the attributes by name
                            catch (OutOfMemoryException)
                            {
                                // When the name cannot be read, it is inferred from position:
                                // index 1 becomes "Assembly" and every other index becomes "Type".
                                // Later duplicates are dropped by the ContainsKey check.
                                k = "Type";
                                if (i == 1)
                                {
                                    k = "Assembly";
                                }
                            }
                            H5AInfo ai = _h5a.getInfo(attributeId);
                            long outputSize = ai.dataSize;
                            dataTypeId = _h5a.getType(attributeId);
                            byte[] o = new byte[outputSize];
                            _h5a.read(attributeId, dataTypeId, new H5Array<byte>(o));
                            string v = Encoding.UTF8.GetString(o);
                            if (!attributes.ContainsKey(k))
                            {
                                attributes.Add(k, v);
                            }
                        }
                        finally
                        {
                            if (attributeId != null) { _h5a.close(attributeId); }
                            if (dataTypeId != null) { _h5t.close(dataTypeId); }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #endregion

        #region Public API...

        // Required for low level HDF5 Testing...
        public IsolatedStorageFile IsoStore
        {
            // Exposes the per-user store opened in the constructor.
            get { return _isoStore; }
        }

        // The setup file is special in that it sets the tattoo.  It is impportant that the tattoo
        // remain the same for the "normal" and "iso" versions.

        #region IPersistSettings...

        public PersisterStatus WriteSetup(IPersistentStateDictionary State)
        {
            // No dictionary, failure...
            if (State == null) { return PersisterStatus.INVALID_PARAM; }

            // File exists and is read-only, no persistence possible...
            if (File.Exists(_fileName))
            {
                // A read-only existing file is rejected before any HDF5 call, so nothing is
                // truncated.
                FileInfo fi = new FileInfo(_fileName);
                if (fi.IsReadOnly) { return PersisterStatus.FILE_READ_ONLY; }
            }

            H5FileId fileId = null;
            IsolatedStorageFileStream isoWriteStream = null;
            // The path actually handed to HDF5: _fileName in plain mode, or a fresh temporary file
            // in isolated-storage mode, which is copied into the store afterwards.
            string actualFile = _fileName;

            // Need to write the temp file first...
            if (_toFromIso)
            {
                actualFile = Path.GetTempFileName();
                // The store stream is opened before any HDF5 work, so a store failure returns
                // FAILURE_SAVE without creating anything.
                try { isoWriteStream = new IsolatedStorageFileStream(_fileName, FileMode.OpenOrCreate, FileAccess.Write, _isoStore); }
                catch { return PersisterStatus.FAILURE_SAVE; }
            }

            // Normal persistence, the target could be the server file or just the file.
            try
            {
                // TRUNCATE replaces any existing file. Any BG_DATA and OTHER_DATA groups it held
                // are discarded, and only BG_SETUP is written back.
                fileId = _h5f.create(actualFile, H5F.CreateMode.TRUNCATE);

                IPersistentStateDictionary stateDictionary = new PersistentStateDictionary();
                // Wrapping State under "BG_SETUP" makes PersistDictionary create the "/BG_SETUP"
                // group. PersistDictionary also closes fileId when it succeeds.
                stateDictionary["BG_SETUP"] = State;

                PersistDictionary(fileId, stateDictionary);
            }
            catch
            {
                if (fileId != null) { _h5f.close(fileId); }
                if (isoWriteStream != null) { isoWriteStream.Close(); }
                return PersisterStatus.FAILURE_SAVE;
            }

            // For Iso, now we do the transfer...
            if (_toFromIso)
            {
                // TransferFile closes both streams, so the temporary file can be deleted right
                // after.
                TransferFile(new FileStream(actualFile, FileMode.Open, FileAccess.Read), isoWriteStream);

                // Delete our temp file...
                FileInfo fi = new FileInfo(actualFile);
                fi.Delete();
            }

            return PersisterStatus.SUCCESS;
        }

        /// <summary>
        /// Works only in plain mode on a file that already exists, normally one made by WriteSetup.
        /// State's keys become children of /BG_DATA. For ReadFrame(n) to find a frame, State must
        /// hold a nested dictionary under the key n as text; for example, {"3": frame} becomes
        /// group /BG_DATA/3.
        /// </summary>
        public PersisterStatus WriteFrame(IPersistentStateDictionary State)
        {
            if (_toFromIso) { return PersisterStatus.FAILURE_DIRECTION; }

            if (!File.Exists(_fileName)) { return PersisterStatus.FILE_DOESNT_EXIST; }

            FileInfo fi = new FileInfo(_fileName);
            if (fi.IsReadOnly) { return PersisterStatus.FILE_READ_ONLY; }

            H5FileId fileId;
            if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_WRITE))
            {
                return PersisterStatus.FAILURE_SAVE;
            }

            H5GroupId gid;
            try
            {
                // Opening the group is tried first, and it is created only when the open throws
                // H5GopenException, so repeated calls add frames to the same group.
                gid = _h5g.open(fileId, "/" + BaseKeys.BG_DATA);
            }
            catch (H5GopenException)
            {
                gid = _h5g.create(fileId, BaseKeys.BG_DATA.ToString());
            }

            try
            {
                // A group handle is passed, so PersistDictionary leaves the file open and the
                // finally block below closes both handles.
                PersistDictionary(gid, State);
            }
            catch
            {
                return PersisterStatus.FAILURE_SAVE;
            }
            finally
            {
                if (gid != null) { _h5g.close(gid); }
                _h5f.close(fileId);
            }

            return PersisterStatus.SUCCESS;
        }

        /// <summary>
        /// Same flow as WriteFrame, but State's keys are written directly into /OTHER_DATA. The
        /// group is opened if it exists and created otherwise.
        /// </summary>
        public PersisterStatus WriteData(IPersistentStateDictionary state)
        {
            if (_toFromIso) { return PersisterStatus.FAILURE_DIRECTION; }

            if (!File.Exists(_fileName)) { return PersisterStatus.FILE_DOESNT_EXIST; }

            FileInfo fi = new FileInfo(_fileName);
            if (fi.IsReadOnly) { return PersisterStatus.FILE_READ_ONLY; }

            H5FileId fileId;
            if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_WRITE))
            {
                return PersisterStatus.FAILURE_SAVE;
            }

            H5GroupId gid;
            try
            {
                gid = _h5g.open(fileId, "/" + BaseKeys.OTHER_DATA);
            }
            catch (H5GopenException)
            {
                gid = _h5g.create(fileId, BaseKeys.OTHER_DATA.ToString());
            }

            try
            {
                PersistDictionary(gid, state);
            }
            catch
            {
                return PersisterStatus.FAILURE_SAVE;
            }
            finally
            {
                if (gid != null) { _h5g.close(gid); }
                _h5f.close(fileId);
            }

            return PersisterStatus.SUCCESS;
        }

        #endregion

        #region IRestoreSettings...

        /// <summary>
        /// Reads the children of /BG_SETUP into State, so State receives the setup's own keys, not
        /// a "BG_SETUP" wrapper. State must be non-null and is filled in place. In isolated-storage
        /// mode the stored file is first copied to a temporary file, which is deleted on failure
        /// through Corruption.
        /// </summary>
        public PersisterStatus ReadSetup(ref IPersistentStateDictionary State)
        {
            // No dictionary, failure...
            if (State == null) { return PersisterStatus.INVALID_PARAM; }

            H5FileId fileId;
            string actualFile = _fileName;
            string tempFile = string.Empty;

            // Need to write the temp file first...
            if (_toFromIso)
            {
                string[] fileNames;
                // GetFileNames takes a search pattern, and exactly one match is required. If there
                // is no match, several matches, or the store call throws, the result is
                // FILE_DOESNT_EXIST.
                try { fileNames = _isoStore.GetFileNames(_fileName); }
                catch { return PersisterStatus.FILE_DOESNT_EXIST; }

                if (fileNames.Length != 1) { return PersisterStatus.FILE_DOESNT_EXIST; }

                tempFile = Path.GetTempFileName();

                IsolatedStorageFileStream isoReadStream = new IsolatedStorageFileStream(fileNames[0], FileMode.Open, FileAccess.Read, _isoStore);
                FileStream writeStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                TransferFile(isoReadStream, writeStream);
                actualFile = tempFile;
            }

            if (!File.Exists(actualFile)) { return PersisterStatus.FILE_DOESNT_EXIST; }

            if (!OpenFile(actualFile, out fileId, H5F.OpenMode.READ_ONLY))
            {
                // fileId is null after a failed open, so Corruption only deletes the temporary
                // copy, if there is one.
                return Corruption(fileId, tempFile);
            }

            try
            {
                int ID = 0;
                // Exceptions inside individual children are swallowed by LoadDictionary. This
                // catch covers failures of the iteration itself, such as a missing /BG_SETUP
                // group.
                _h5g.iterate(fileId, "/" + BaseKeys.BG_SETUP, LoadDictionary, State, ref ID);
                _h5f.close(fileId);
            }
            catch
            {
                return Corruption(fileId, tempFile);
            }

            return PersisterStatus.SUCCESS;
        }

        /// <summary>
        /// Loads group /BG_DATA/&lt;key&gt; into State. The key must lie between 1 and
        /// NumFramesPersisted; with 5 objects under /BG_DATA, keys 1 to 5 pass and 0 or 6 return
        /// FILE_DOESNT_EXIST. NumFramesPersisted opens and closes the file on its own before this
        /// method opens it again.
        /// </summary>
        public PersisterStatus ReadFrame(ulong key, ref IPersistentStateDictionary State)
        {
            if (_toFromIso) { return PersisterStatus.FAILURE_DIRECTION; }

            if (State == null) { return PersisterStatus.INVALID_PARAM; }
            if (!File.Exists(_fileName)) { return PersisterStatus.FILE_DOESNT_EXIST; }
            if ((key < 1) || (key > NumFramesPersisted)) { return PersisterStatus.FILE_DOESNT_EXIST; }

            H5FileId fileId;
            if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_ONLY))
            {
                // The null file name makes Corruption only report FAILURE_LOAD, so the plain-mode
                // file is never deleted.
                return Corruption(fileId, null);
            }

            int ID = 0;
            // For example, key 3 gives "/BG_DATA/3".
            string path = "/" + BaseKeys.BG_DATA + "/" + key;
            try
            {
                // Double-dip the read/write lock
                // to address the cutover to full locking of data line objects
                // (Also see the read count in the frame broker)
                lock (this)
                {
                    _h5g.iterate(fileId, path, LoadDictionary, State, ref ID);
                }
            }
            catch
            {
                return PersisterStatus.FAILURE_LOAD;
            }
            finally
            {
                _h5f.close(fileId);
            }
            return PersisterStatus.SUCCESS;
        }

        /// <summary>
        /// Loads the children of /OTHER_DATA into state in place. It works only in plain mode, and
        /// the file must exist and state must be non-null.
        /// </summary>
        public PersisterStatus ReadData(ref IPersistentStateDictionary state)
        {
            if (_toFromIso) { return PersisterStatus.FAILURE_DIRECTION; }
            if (!File.Exists(_fileName)) { return PersisterStatus.FILE_DOESNT_EXIST; }

            if (state == null) { return PersisterStatus.INVALID_PARAM; }

            H5FileId fileId;
            if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_ONLY))
            {
                return Corruption(fileId, null);
            }

            int ID = 0;
            string path = "/" + BaseKeys.OTHER_DATA;
            try
            {
                lock (this)
                {
                    _h5g.iterate(fileId, path, LoadDictionary, state, ref ID);
                }
            }
            catch
            {
                return PersisterStatus.FAILURE_LOAD;
            }
            finally
            {
                _h5f.close(fileId);
            }
            return PersisterStatus.SUCCESS;
        }

        #endregion

        #region IPersistSettingsBinarySerializable...

        /// <summary>
        /// Switches to plain mode. The file is not checked here; each operation checks it when it
        /// runs.
        /// </summary>
        public void Set(string fileName)
        {
            _toFromIso = false;
            _fileName = fileName;
        }

        /// <summary>
        /// Switches to isolated-storage mode with a name built from the data source. For example,
        /// DataSourceName "Cam" and SerialNumber "42" give "Cam_42.bgSetup". In this mode only
        /// ReadSetup and WriteSetup do any work.
        /// </summary>
        public void Set(IDSInfo DSInfo)
        {
            if (DSInfo == null)
            {
                throw new InvalidOperationException("HDF5Persister does not allow a null IDSInfo passed into it's Set function");
            }
            _toFromIso = true;
            _fileName = DSInfo.DataSourceName + "_" + DSInfo.SerialNumber + ".bgSetup";
        }

        /// <summary>
        /// Deletes every "*.bgSetup" file at the root of the store, whatever the current mode or
        /// file name.
        /// </summary>
        public void ClearIso()
        {
            string[] fileNames = _isoStore.GetFileNames("*.bgSetup");
            foreach (string fileName in fileNames)
            {
                _isoStore.DeleteFile(fileName);
            }
        }

        #endregion

        #region Properties...

        /// <summary>
        /// Counts the objects directly inside /BG_DATA, both groups and datasets. It returns 0 in
        /// isolated-storage mode, when the file cannot be opened, and when the group is missing.
        /// </summary>
        public ulong NumFramesPersisted
        {
            get
            {
                // Prevent silly use...
                if (_toFromIso) { return 0; }

                long count = 0;
                H5FileId fileId = null;
                H5GroupId gid = null;
                try
                {
                    if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_ONLY))
                    {
                        return 0;
                    }

                    gid = _h5g.open(fileId, "/" + BaseKeys.BG_DATA);
                    count = (long)_h5g.getNumObjects(gid);
                }
                catch
                {
                    // count is assigned last in the try block, so it is still 0 whenever an
                    // exception lands here.
                    return (ulong)count;
                }
                finally
                {
                    if (gid != null) { _h5g.close(gid); }
                    if (fileId != null) { _h5f.close(fileId); }
                }
                return (ulong)count;
            }
        }

        /// <summary>
        /// Reads an int dataset from the setup tree, at a path built from the names of the
        /// interface and state keys under /BG_SETUP. It returns 0 when the file cannot be opened or
        /// the dataset is missing or unreadable, because every exception is swallowed.
        /// </summary>
        public int PersistedFrameBufferSize
        {
            get
            {
                int bufferSize = 0;
                H5FileId fileId;
                if (!OpenFile(_fileName, out fileId, H5F.OpenMode.READ_ONLY))
                {
                    return bufferSize;
                }
                H5DataSetId dataSetId = null;
                H5DataTypeId dataTypeId = null;
                try
                {
                    dataSetId = _h5d.open(fileId, "/" +
                        BaseKeys.BG_SETUP + "/" +
                        DataSourceInterfaces.IImageSource + "/" +
                        DataSourceInterfaces.IFrameBuffer + "/" +
                        FrameBufferState.BUFFER_SIZE);
                    // NATIVE_INT matches the type the writer uses for Int32 values, so the stored
                    // int is read without conversion.
                    dataTypeId = _h5t.copy(H5T.H5Type.NATIVE_INT);
                    _h5d.readScalar(dataSetId, dataTypeId, ref bufferSize);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (dataTypeId != null) { _h5t.close(dataTypeId); }
                    if (dataSetId != null) { _h5d.close(dataSetId); }
                    if (fileId != null) { _h5f.close(fileId); }
                }
                return bufferSize;
            }
        }

        #endregion

        #endregion
    }
}
