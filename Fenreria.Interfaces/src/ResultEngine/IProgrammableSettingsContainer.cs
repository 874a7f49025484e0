using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The result engine's calculation settings, handed out by the engine's trunk: settings are
    /// registered, read and changed by key, and IProgrammableSettingChange listeners hear of each
    /// change.
    /// </summary>
    public interface IProgrammableSettingsContainer : ICalculationSettingsContainer, ISupportServerChange
    {
    }
}
