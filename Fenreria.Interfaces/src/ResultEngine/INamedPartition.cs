/*
 * A partition with a read-only Name alongside its Id; ILimit and ISupportServerChange are repeated
 * from IPartition.
 */
using System.Windows;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface INamedPartition : IPartition, ILimit, ISupportServerChange
    {
        string Name { get; }
        string Id { get; }
    }
}
