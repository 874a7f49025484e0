/*
 * Implementers are given an application type through Configure and set themselves up for it.
 */
using EvsaLix.Application;
namespace Fenreria.Interfaces.Applications
{
  public interface IApplicationConfigurable
  {
    void Configure(ApplicationTypes application);
  }
}
