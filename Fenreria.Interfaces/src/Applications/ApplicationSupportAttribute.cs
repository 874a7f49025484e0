/*
 * Base for class attributes that decide, per application type, whether that type is allowed.
 */
using EvsaLix.Application;
using System;

namespace Fenreria.Interfaces.Applications
{
  [AttributeUsage(AttributeTargets.Class)]
  public abstract class ApplicationSupportAttribute : Attribute
  {
    public abstract bool IsAllowed(ApplicationTypes application);
  }
}
