/*
 * Static class that declares no members.
 */
using System.Linq.Expressions;


using EvsaLix.Results;
using Fenreria.UI.Client.Results;
using EvsaLix.UI.ViewModels;


namespace Fenreria.UI.Client
{
    public static class ProgrammableSettingsContainerExtensions
    {
    }
}
