// Stand-in for HDF5DotNet's H5G (groups), handing on to libhdf5's group and link calls; iterate and
// getObjectInfo use libhdf5's H5Giterate and H5Gget_objinfo, which they are named after.
using System;
using System.Runtime.ExceptionServices;

namespace HDF5DotNet
{
    public static class H5G
    {
        public static H5GroupId create(H5LocId groupOrFileId, string groupName) => create(groupOrFileId, groupName, null, null, null);

        public static H5GroupId create(H5LocId groupOrFileId, string groupName, H5PropertyListId linkCreation, H5PropertyListId groupCreation, H5PropertyListId groupAccess)
        {
            return new H5GroupId(Native.Check(Native.H5Gcreate2(groupOrFileId.Id, groupName, Native.P(linkCreation), Native.P(groupCreation), Native.P(groupAccess)), "H5Gcreate2", groupName));
        }

        public static H5GroupId open(H5LocId groupOrFileId, string groupName) => open(groupOrFileId, groupName, null);

        /// <summary> Throws H5GopenException where there is no such group. </summary>
        public static H5GroupId open(H5LocId groupOrFileId, string groupName, H5PropertyListId groupAccessPropertyListId)
        {
            long id = Native.H5Gopen2(groupOrFileId.Id, groupName, Native.P(groupAccessPropertyListId));
            if (id < 0) { throw new H5GopenException("H5Gopen2 failed for '" + groupName + "'"); }
            return new H5GroupId(id);
        }

        public static void close(H5GroupId groupId) => Native.Check(Native.H5Gclose(groupId.Id), "H5Gclose");

        public static H5GInfo getInfo(H5GroupId groupId)
        {
            Native.Check(Native.H5Gget_info(groupId.Id, out Native.GInfo info), "H5Gget_info");
            return new H5GInfo(info);
        }

        public static H5GInfo getInfoByName(H5GroupId fileOrGroup) => getInfoByName(fileOrGroup, ".", null);

        public static H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName) => getInfoByName(fileOrGroup, groupName, null);

        public static H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName, H5PropertyListId linkAccessPropertyList)
        {
            Native.Check(Native.H5Gget_info_by_name(fileOrGroup.Id, groupName, out Native.GInfo info, Native.P(linkAccessPropertyList)), "H5Gget_info_by_name", groupName);
            return new H5GInfo(info);
        }

        /// <summary> The number of links (members) in the group. </summary>
        public static long getNumObjects(H5GroupId groupId) => getInfo(groupId).nLinks;

        public static ObjectInfo getObjectInfo(H5LocId groupOrFileId, string name, bool followLink)
        {
            Native.Check(Native.H5Gget_objinfo(groupOrFileId.Id, name, followLink, out Native.GStat stat), "H5Gget_objinfo", name);
            return new ObjectInfo((H5GType)stat.Type);
        }

        /// <summary> The name of the member at that place in the group's names, in increasing order. </summary>
        public static string getObjectNameByIndex(H5GroupId groupId, ulong objectIndex)
        {
            return Native.Name((buffer, size) => Native.H5Lget_name_by_idx(groupId.Id, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, objectIndex, buffer, size, 0), "H5Lget_name_by_idx");
        }

        /// <summary>
        /// Calls func for each member of the group named name under loc, from startIndex on, with the
        /// opened group's id; startIndex is left at the member after the last visited. Returns what the
        /// callback that stopped the walk returned, else 0; an exception in a callback stops the walk
        /// and is thrown on.
        /// </summary>
        public static int iterate(H5LocId loc, string name, H5GIterateCallback func, object parameters, ref int startIndex)
        {
            Exception failure = null;
            Native.GIterate op = (group, member, data) =>
            {
                try { return func(new H5GroupId(group), Native.Text(member), parameters); }
                catch (Exception e) { failure = e; return -1; }
            };
            int result = Native.H5Giterate(loc.Id, name, ref startIndex, op, IntPtr.Zero);
            GC.KeepAlive(op);
            if (failure != null) { ExceptionDispatchInfo.Capture(failure).Throw(); }
            return Native.Check(result, "H5Giterate", name);
        }
    }
}
