/*
 * Turns connection-related exceptions into user-facing dialogs. HandleError tries one handler per
 * exception type in a fixed order. Each handler receives the exception cast with 'as', returns
 * false when the cast gave null or it declines the case, and returns true once it has shown
 * something. Dialogs are started without awaiting, so HandleError returns before the user
 * responds. Anything unhandled ends in a generic message that includes the exception's text.
 */
using EvsaLix;
using EvsaLix.UI.UserInput;
using EvsaLix.Extensions;
using Application = EvsaLix.Application;
using System;
using System.Threading.Tasks;
using EvsaLix.UI;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using System.IO;
using System.Reactive.Linq;
using EvsaLix.UI.Icons;

namespace Fenreria.UI.Client.Controllers
{
  public class ConsoleExceptionHandler
  {
    public void HandleError(Exception exception, IUserInputProvider inputProvider, Action retryAction = null)
    {
      if (HandleInUseError(exception as CameraInUseException, inputProvider)) return;
      if (HandleDataServerMismatchError(exception as DataServerMismatchException, inputProvider)) return;
      if (HandleConsoleServiceUnavailableError(exception as ConsoleServiceUnavailableException, inputProvider)) return;
      if (HandleConsoleServiceNotRunningError(exception as ConsoleServiceNotRunningException, inputProvider, retryAction))
        return;
      if (HandleInvalidDataSourceError(exception as InvalidDataSourceException, inputProvider)) return;
      if (HandleUnreachableError(exception as CameraUnreachableException, inputProvider)) return;

      // Reached for unmatched types and for invalid-data-source exceptions with unrecognised
      // messages; the exception must not be null, since its Message is read here.
      var defaultErrorMessage = SPResource.UnknownConnectErrorFormat + " " + exception.Message;
      inputProvider.MainDialogHost.MessageBox.ShowAsync(defaultErrorMessage, SPResource.ConnectionError).Forget();
    }

    private bool HandleDataServerMismatchError(DataServerMismatchException ex, IUserInputProvider inputProvider)
    {
      if (ex == null)
        return false;

      // Uses the same in-use message as HandleInUseError, but with the application name taken
      // straight from the exception.
      inputProvider.MainDialogHost.MessageBox.ShowAsync(
          string.Format(SPResource.DataSourceInUseMessageFormat, ex.ApplicationName), SPResource.ConnectionError).Forget();
      return true;
    }

    private bool HandleInvalidDataSourceError(InvalidDataSourceException ex, IUserInputProvider inputProvider)
    {
      if (ex == null)
        return false;

      // Message text decides the dialog: the first two phrases are matched case-insensitively, and
      // the third below with the ordinal, case-sensitive string.Contains.
      if (ex.Message.CaseInsensitiveContains("Unable to find version") ||
          ex.Message.CaseInsensitiveContains("product app root"))
      {
        inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable).Forget();
        return true;
      }

      if (ex.Message.Contains("data server could not be provided"))
      {
        inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.InvalidDataSourceSeveralTriesFailureMessage, SPResource.ServiceUnavailable).Forget();
        return true;
      }

      // Returning false lets the exception fall through to the remaining check and then the
      // generic message.
      return false;
    }

    private bool HandleConsoleServiceNotRunningError(ConsoleServiceNotRunningException ex, IUserInputProvider inputProvider, Action retryAction)
    {
      if (ex == null)
        return false;

      // Runs on the thread pool and returns true at once, so the caller is not blocked while the
      // lightbox waits for a choice.
      Task.Run(async () =>
      {
        var enableService = false;
        await inputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(lb =>
        {
          lb.Caption = SPResource.ServiceUnavailable;
          lb.SetContent(SPResource.ConsoleServiceNotRunningPrompt);
          // Only the Enable action sets the flag; choosing Cancel leaves it false, so nothing is
          // restarted.
          lb.AddAction(SPResource.Enable, _ => enableService = true, true, false, ActionIcons.Elevate);
          lb.AddAction(SPResource.Cancel, false);

          return Task.CompletedTask;
        }).ConfigureAwait(false);

        if (enableService)
        {
          try
          {
            var status = ConsoleServiceHelper.RestartConsoleService();
            if (!status.IsServiceRunning)
              await inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ConsoleServiceRestartFailedMessage, SPResource.ServiceUnavailable).ConfigureAwait(false);
            // The retry is started on its own task whether or not the restart left the service
            // running, after any failure message task completes.
            if (retryAction != null)
              Task.Run(retryAction).Forget();
          }
          catch (FileNotFoundException)
          {
            await inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable).ConfigureAwait(false);
          }
          catch (Exception)
          {
            await inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ConsoleServiceRestartFailedMessage, SPResource.ServiceUnavailable).ConfigureAwait(false);
          }
        }
      }).Forget();

      return true;
    }

    private bool HandleConsoleServiceUnavailableError(ConsoleServiceUnavailableException ex, IUserInputProvider inputProvider)
    {
      if (ex == null)
        return false;

      inputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.ServiceNotInstalledErrorMessage, SPResource.ServiceUnavailable).Forget();
      return true;
    }

    private bool HandleInUseError(CameraInUseException ex, IUserInputProvider inputProvider)
    {
      if (ex == null)
        return false;

      string inUseAppName;
      // Maps the application holding the camera to its display name from the resources;
      // unrecognised types show a generic unknown-application name.
      switch (ex.InUseApplication)
      {
        case Application.ApplicationTypes.BeamGageSi:
          inUseAppName = SPResource.BeamGageStandard;
          break;
        case Application.ApplicationTypes.BeamGageSb:
          inUseAppName = SPResource.BeamGageProfessional;
          break;
        case Application.ApplicationTypes.BeamMic:
          inUseAppName = SPResource.BeamMic;
          break;
        case Application.ApplicationTypes.BeamWatch:
          inUseAppName = SPResource.BeamWatch;
          break;
        case Application.ApplicationTypes.BeamOnPhone:
          inUseAppName = SPResource.BeamSquared;
          break;
        default:
          inUseAppName = SPResource.UnknownApplication;
          break;
      }

      inputProvider.MainDialogHost.MessageBox.ShowAsync(
          string.Format(SPResource.DataSourceInUseMessageFormat, inUseAppName), SPResource.ConnectionError).Forget();
      return true;
    }

    private bool HandleUnreachableError(CameraUnreachableException ex, IUserInputProvider inputProvider)
    {
      if (ex == null)
        return false;

      // The exception's own message is shown unchanged.
      inputProvider.MainDialogHost.MessageBox.ShowAsync(ex.Message, SPResource.ConnectionError).Forget();
      return true;
    }
  }
}
