/*
 * Maps exceptions raised while connecting to the console service onto more specific types that
 * callers react to. FindBetterException first unwinds aggregate exceptions. It then turns an
 * invalid-data-source error whose message names an application prefix into a CameraInUseException.
 * Service-not-running and service-unavailable errors pass through unchanged, and anything else is
 * wrapped in a GeneralConnectionException.
 */
using EvsaLix.Application;
using EvsaLix.Extensions;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Shared;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;

namespace Fenreria.Shared
{
  public class ConsoleExceptionHelper
  {
    public Exception FindBetterException(Exception ex)
    {
      if (ex is AggregateException aggregateException)
      {
        var innerExceptions = aggregateException.InnerExceptions;
        // Only the first inner exception is examined; an aggregate with no inner exceptions makes
        // ElementAt throw. If that first inner exception has its own InnerException,
        // classification continues from the deeper one. For example, Aggregate(Wrapper(X)) is
        // classified as X.
        ex = innerExceptions.ElementAt(0);
        if (ex is AggregateException unwoundAggregate)
        {
          return FindBetterException(unwoundAggregate);
        }
        else if (ex.InnerException != null)
        {
          return FindBetterException(ex.InnerException);
        }
      }
      if (ex is InvalidDataSourceException)
      {
        var inUseApplication = GetInUseApplication(ex.Message);
        // With no recognised prefix, the original invalid-data-source exception is returned
        // unwrapped.
        if (inUseApplication != ApplicationTypes.None)
        {
          return new CameraInUseException(inUseApplication);
        }
        return ex;
      }

      if (ex is ConsoleServiceNotRunningException || ex is ConsoleServiceUnavailableException)
      {
        return ex;
      }

      // The original exception is kept as the inner exception, so its stack trace stays reachable.
      return new GeneralConnectionException(ex.Message, ex);
    }

    /// <summary>
    /// This method will find the EvsaLix.Application.ApplicationTypes with the necessary matching acronym as below
    /// "BGP_" = BeamGage Professional
    /// "BGS_" = BeamGage Standard
    /// "BM_" = Beam Profiler
    /// "BW_" = BeamWatch
    /// "M2_" = M^2^
    /// </summary>
    /// <param name="msg">Typicall message is "Camera already in use: BM_10000CA6338C69F3"</param>
    /// <returns></returns>
    private ApplicationTypes GetInUseApplication(string msg)
    {
      // Prefixes are tested in this order by plain substring match, so the first match wins when a
      // message contains several.
      if (msg.Contains("BGP_"))
      {
        return ApplicationTypes.BeamGageProfessional;
      }
      else if (msg.Contains("BGS_"))
      {
        return ApplicationTypes.Standard;
      }
      else if (msg.Contains("BM_"))
      {
        return ApplicationTypes.BeamProfiler;
      }
      else if (msg.Contains("BW_"))
      {
        return ApplicationTypes.BeamWatch;
      }
      else if (msg.Contains("M2_"))
      {
        return ApplicationTypes.M2;
      }
      else
      {
        return ApplicationTypes.None;
      }
    }
  }
}
