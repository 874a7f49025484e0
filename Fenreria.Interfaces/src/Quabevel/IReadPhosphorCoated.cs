/*
 * Defines a read-only contract where implementers report a boolean coated state through a getter
 * only.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel
{
    public interface IReadPhosphorCoated
    {
        bool IsCoated
        {
            get;
        }
    }
}
