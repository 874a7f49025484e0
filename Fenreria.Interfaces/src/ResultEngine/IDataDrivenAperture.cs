/*
 * A persistent, settable DataDriven flag, alongside separate EnableDataDrive and DisableDataDrive
 * calls.
 */
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IDataDrivenAperture : IPersistent, ISupportServerChange
    {
        bool DataDriven { get; set; }
        void EnableDataDrive();
        void DisableDataDrive();
    }
}
