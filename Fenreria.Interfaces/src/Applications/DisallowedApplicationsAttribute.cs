/*
 * Class attribute whose IsAllowed refuses only the listed application types; an empty list allows
 * every type.
 */
using EvsaLix.Application;
using System;
using System.Linq;

namespace Fenreria.Interfaces.Applications
{
  [AttributeUsage(AttributeTargets.Class)]
  public class DisallowedApplicationsAttribute : ApplicationSupportAttribute
  {
    public DisallowedApplicationsAttribute(params ApplicationTypes[] applications)
    {
      _applications = applications;
    }

    public override bool IsAllowed(ApplicationTypes application)
    {
      // Aliases share values, so listing Microscope also refuses BeamMic and BeamMapMic, which
      // have the same value.
      return _applications.All(a => a != application);
    }

    private readonly ApplicationTypes[] _applications;
  }
}
