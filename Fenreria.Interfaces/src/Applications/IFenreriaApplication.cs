/*
 * Exposes the running application edition and its version to Fenreria.
 */
using EvsaLix.Application;
using System;

namespace Fenreria.Interfaces.Applications
{
  public interface IFenreriaApplication
  {
    ApplicationTypes ApplicationType { get; }
    Version ApplicationVersion { get; }
  }
}
