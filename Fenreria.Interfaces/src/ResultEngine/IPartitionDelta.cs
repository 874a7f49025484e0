using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Computations of partition deltas necessitate access to more than one Partition at a time in an
    /// ICalculate.  The convention for setting up these is to create a subclass of this interface,
    /// typically subclassing either Calculation or Calculate.  The subclass contains a string name 
    /// accessible by GetDeltaKey(part1, part2), perhaps setablly.  It is solely responsible for its
    /// children, so its Clone() method must also build a copy of all n*(n-1) children with a new
    /// partition combination key.
    /// 
    /// The number and name of results one partition delta has can be found by querying Results once,
    /// (no need to initialize its partition names) and then the Results returned may be used to
    /// determine partition-specific data.  Partition1/2 data will only be valid inside the Calculate
    /// call, of course.
    /// 
    /// You'll need to determine a naming convention for Results you create on top of this, their baseNames
    /// may be defined by calling GetDeltaKey to get the name of the Partition part, and then 
    /// adding a prefix determined by external means and then a suffix which is different for each
    /// interface used in one of your results.
    /// 
    /// For a simple example, see PartitionDelta, zooming out to where both are constructed (See ComputationEngine.cs)
    /// And then find TestPartitionDelta in the ResultEngine unit tests.
    /// </summary>
    public interface IPartitionDelta : ICalculation, ICalculate, IServerChange, ISupportServerChange
    {
        /// <summary>
        /// Gives the key naming the partition pair; build result names from it.
        /// </summary>
        string GetDeltaKey(string partition1, string partition2);
        /// <summary>
        /// Type shared by the delta results.
        /// </summary>
        ResultType ResultType { get; }

        /// <summary>
        /// The partitions involved in the deltas; with n partitions there are n*(n-1) ordered pair
        /// children.
        /// </summary>
        IList<string> PartitionNames { get; }
    }
}
