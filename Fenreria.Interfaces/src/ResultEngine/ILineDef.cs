/*
 * Defines a line by its start point, its end point and an integer count.
 */
using System.Windows;


namespace Fenreria.Interfaces.ResultEngine
{
    public interface ILineDef
    {
        Point Start { get; }
        Point End { get; }
        int Count { get; }
    }
}
