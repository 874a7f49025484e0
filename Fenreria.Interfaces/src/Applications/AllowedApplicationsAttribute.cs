/*
 * Class attribute whose IsAllowed admits only the application types given to its constructor; an
 * empty list admits none.
 */
using EvsaLix.Application;
using System;
using System.Linq;

namespace Fenreria.Interfaces.Applications
{
  [AttributeUsage(AttributeTargets.Class)]
  public class AllowedApplicationsAttribute : ApplicationSupportAttribute
  {
    public AllowedApplicationsAttribute(params ApplicationTypes[] applications)
    {
      _applications = applications;
    }

    public override bool IsAllowed(ApplicationTypes application)
    {
      // Enum values are compared, so listing BeamGage also admits Pro and Profiler, which share
      // its value.
      return _applications.Any(a => a == application);
    }

    private readonly ApplicationTypes[] _applications;
  }
}
