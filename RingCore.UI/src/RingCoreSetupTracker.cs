using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using EvsaLix;
using EvsaLix.Application;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Setup;
using Fenreria.UI.Client.Configuration;
using RingCoreProfiler.Core.Properties;
using Fenreria.Application.RingCore;

namespace RingCoreProfiler.UI
{
  /// <summary>
  /// Setup management for Ring Core.
  /// </summary>
  public class RingCoreSetupTracker : SetupTracker
  {
    /// <summary>
    /// The application info. Used to create a new setup.
    /// </summary>
    private readonly IApplicationInfo _applicationInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="RingCoreSetupTracker"/> class.
    /// </summary>
    /// <param name="setupManager">The setup manager.</param>
    /// <param name="persisterSelector">The persister selector.</param>
    /// <param name="stateBroadcaster">The state broadcaster.</param>
    /// <param name="userInputProvider">The user input broker.</param>
    /// <param name="appLogger">The application logger.</param>
    /// <param name="applicationInfo">The application info.</param>
    [SuppressMessage("StyleCop.CSharp.Maintainability",
        "SA1502:ElementMustNotBeOnASingleLine",
        Justification = "Reviewed. Suppression is OK here.")]
    public RingCoreSetupTracker(
        ISetupPersistenceManager setupManager,
        IPersisterSelector persisterSelector,
        IStateBroadcaster stateBroadcaster,
        IUserInputProvider userInputProvider,
        IAppLogger appLogger,
        IApplicationInfo applicationInfo)
      : base(setupManager, persisterSelector, userInputProvider, appLogger, stateBroadcaster)
    {
      // The application info is kept so that every later step (default path, the load checks and
      // the stored header) reads the same instance.
      this._applicationInfo = applicationInfo;

      // Register for the storing and loading of state.
      stateBroadcaster.LoadRequest.Subscribe(this.CheckIncomingState).DisposeWith(this);
      // Both subscriptions are tied to this tracker's lifetime through DisposeWith, so they end
      // when the tracker is disposed.
      stateBroadcaster.StoreStateForKey("Setup").Subscribe(this.StoreState).DisposeWith(this);

      // Clear the recent files list for now because we do not have a
      // valid setup path just yet.
      this.RecentFiles.Clear();
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="SetupTracker" /> can automatically
    /// save the setup or require prodding from the user.
    /// </summary>
    public override bool AutoSave
    {
      // Always true, so changes are saved without prompting the user.
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Returns the default setup path.
    /// </summary>
    /// <returns>
    /// The default setup path.
    /// </returns>
    protected override string GetDefaultPath()
    {
      // The cast assumes the injected info is a RingCoreApplicationInfo; any other implementation
      // throws InvalidCastException here.
      var path = ((RingCoreApplicationInfo)this._applicationInfo).DefaultSetupPath;
      // Existence is checked through the FileSystem abstraction, but the write below goes straight
      // to System.IO.File.
      if (!this.FileSystem.File.Exists(path))
      {
        // On first run the embedded default setup is written out, so the returned path always
        // names an existing file unless this write throws.
        File.WriteAllBytes(path, CoreResource.DefaultSetup);
      }

      return path;
    }

    /// <summary>
    /// Checks whether the incoming state is acceptable.
    /// </summary>
    /// <param name="stateLoadRequest">The state load request.</param>
    private void CheckIncomingState(StateLoadRequest stateLoadRequest)
    {
      // The application check runs first, so a foreign file reports only that error and never the
      // version error.
      if (!stateLoadRequest.State.IsSetupForThisApplication(this._applicationInfo))
      {
        stateLoadRequest.CancelLoad = true;
        stateLoadRequest.Errors.Add("The setup file is not formatted for this application.");
        return;
      }

      // Reached only when the file belongs to this application. Cancelling here stops the load and
      // leaves the error for the caller to show.
      if (!stateLoadRequest.State.IsSetupVersionSafeForThisApplication(this._applicationInfo))
      {
        stateLoadRequest.CancelLoad = true;
        stateLoadRequest.Errors.Add("The setup file version is incompatible with this application.");
        return;
      }
    }

    /// <summary>
    /// Stores the state/setup.
    /// </summary>
    /// <param name="notification">The notification.</param>
    private void StoreState(StateStoreNotification notification)
    {
      // These three keys are written on every store and are what the load checks read back.
      // Dictionary-style Add may throw if another subscriber has already added the same key.
      notification.State.Add("ApplicationName", this._applicationInfo.ApplicationType);
      notification.State.Add("ApplicationVersion", this._applicationInfo.VersionInfo.Version);
      notification.State.Add("StateVersion", this._applicationInfo.VersionInfo.FileVersion);
    }
  }
}
