/*
 * Bridges the AutoX engine to the UI: it tracks whether an AutoX run is in progress and relays the
 * AutoX status carried by each received frame as an event. The constructor subscribes to a router
 * before registering it with the engine, and registers itself as a frame computer. Both
 * registrations are undone when the object is disposed.
 */
using EvsaLix.Extensions;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.UI.Client.Controllers
{
  public class AutoXController : DisposableBase, IAutoXController
  {
    private readonly IAutoX _autoX;

    private Guid _uniqueId;
    private IManageFrameComputers _manageFrameComputers;

    public AutoXController(IAutoX autoX, IManageFrameComputers manageFrameComputers)
    {
      _autoX = autoX ?? throw new ArgumentNullException(nameof(autoX));

      var autoXRouter = new AutoXRouter();
      AutoXInProcessChange = autoXRouter.ObserveInProcessChange();
      // Keeps IsAutoXInProcess current; the subscription lives only as long as this controller.
      AutoXInProcessChange.Subscribe(inProcess => IsAutoXInProcess = inProcess).DisposeWith(this);

      _autoX.AddCallback(autoXRouter);
      _autoX.EventRefresh(autoXRouter);

      Disposable.Create(() => _autoX.RemoveCallback(autoXRouter))
          .DisposeWith(this);

      _uniqueId = Guid.NewGuid();
      _manageFrameComputers = manageFrameComputers ?? throw new ArgumentNullException(nameof(manageFrameComputers));
      // The fresh Guid gives each registered instance a distinct UniqueKey.
      _manageFrameComputers.AddFrameComputer(this);
      Disposable.Create(() => _manageFrameComputers.RemoveFrameComputer(this))
          .DisposeWith(this);
    }

    public event EventHandler AutoXStatus;

    public bool IsAutoXInProcess { get; private set; }

    public IObservable<bool> AutoXInProcessChange { get; }

    public FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;

    public string UniqueKey => _uniqueId.ToString();

    public void ComputeFrame()
    {
    }

    public void ReceiveFrame(IFrame frame)
    {
      // Subscribers receive an AutoXEventArgs and must cast to read the status.
      var autoXEventArgs = new AutoXEventArgs();
      autoXEventArgs.AutoXStatus = frame.AutoX;
      AutoXStatus?.Invoke(this, autoXEventArgs);
    }

    public void ToggleAutoX()
    {
      _autoX.ToggleStart();
    }
  }
}
