using System;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Owns the partitions; each partition has a name, which may change, and an ID, which does not.
    /// </summary>
    public interface IPartitionManager : ISupportServerChange
    {
        /// <summary>
        /// Fetch a partition by name, creating one at the specified size if it doesn't already exist.
        /// </summary>
        /// <param name="name">string name of partition</param>
        /// <param name="frameWidth">width of iScan frame in pixels</param>
        /// <param name="frameHeight">height of iScan in pixels</param>
        /// <param name="width">width of partition & aperture</param>
        /// <param name="height">height of partition & aperture </param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <returns></returns>
        IPartition GetOrCreatePartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY);

        /// <summary>
        /// Fetch a partition by name.
        /// </summary>
        /// <param name="name">string name of partition</param>
        /// <returns></returns>
        IPartition GetOrCreatePartition(string name);

        /// <summary>
        /// Look up a partition by Name or ID
        /// </summary>
        /// <param name="nameOrId">Either name or ID, in the case of renamed parititons ID is more reliable</param>
        /// <returns></returns>
        IPartition GetPartition(string nameOrId);

        /// <summary>
        /// Create a new partition.
        /// </summary>
        /// <param name="name">Partition name, or null to auto-generate a name</param>
        /// <returns></returns>
        [Obsolete("Use GetOrCreatePartition instead.")]
        IPartition NewPartition(string name = null);
        
        /// <summary>
        /// Create a new partition with the specified dimensions.  Automatically named Partition#.
        /// </summary>
        /// <param name="frameWidth">width of iScan frame in pixels</param>
        /// <param name="frameHeight">height of iScan in pixels</param>
        /// <param name="width">width of partition & aperture</param>
        /// <param name="height">height of partition & aperture </param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <returns>New partition</returns>
        [Obsolete("Use GetOrCreatePartition instead.")]
        IPartition NewPartition(int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY);


        /// <summary>
        /// Return a list of partition names
        /// </summary>
        /// <returns></returns>
        IList<string> GetPartitionNames();

        /// <summary>
        /// A list of partition UUIDs. These are the internal names used for partitions. 
        /// </summary>
        IList<string> PartitionIDs { get; }

        /// <summary>
        /// Retrieve the name of a partition
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        string NameOf(IPartition p);

        /// <summary>
        /// Get the Guid (stable across renames) of a partition
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        string IDOf(IPartition p);

        /// <summary>
        /// Resolve a given name back to ID
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string NameToID(string name);

        /// <summary>
        /// Rename a partition
        /// </summary>
        /// <param name="p"></param>
        /// <param name="newName"></param>
        void RenamePartition(IPartition p, string newName);

        /// <summary>
        /// Rename a partition
        /// </summary>
        /// <param name="oldNameOrID"></param>
        /// <param name="newName"></param>
        void RenamePartition(string oldNameOrID, string newName);

        /// <summary>
        /// The number of partitions
        /// </summary>
        int NumPartitions { get; }

        /// <summary>
        /// Remove a partition by name or ID
        /// </summary>
        /// <param name="nameOrId"></param>
        void RemovePartition(string nameOrId);

        /// <summary>
        /// Remove a partition
        /// </summary>
        /// <param name="p"></param>
        void RemovePartition(IPartition p);

        /// <summary>
        /// The name of the active partition
        /// </summary>
        string ActivePartition { get; set; }

        /// <summary>
        /// The ID of the active partition.  Use this when performing lookups, as the partition might get renamed
        /// </summary>
        string ActiveID { get; }
    }
}
