/*
 * Persistent origin setting: an OriginTypes choice, plus an absolute center point and a percentage
 * center point.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using System.Windows;
using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOrigin : ISupportServerChange, IPersistent
    {
        OriginTypes OriginType { get; set; }
        Point OriginCenter { get; set; }
        Point OriginPercentageCenter { get; set; }
    }
}
