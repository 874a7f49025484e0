/*
 * Gates a smear-correction object by the active data source and relays its enabled and supported
 * state to subscribers. Routers receive data-source, ultracal and enabled-state events from their
 * services. When a data source starts changing, or an ultracal starts, correction is switched off.
 * When the data source has changed, or the ultracal has ended, CoordinateWithDataSource decides
 * support again. User settings are kept as persistent state and put back when a matching source
 * becomes active.
 */
namespace Fenreria.DataSource;

using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

public sealed class SmearCorrectionCoordinator : IDisposable, ISmearCorrectionCoordinator, ISmearCorrection
{
    private readonly DataSourceChangeRouter _dsChangeRouter;

    private readonly ISmearCorrection _smearCorrection;

    private readonly SmearCorrectionRouter _smearCorrectionRouter;

    private readonly ISourceSelectConnect _sourceSelectConnect;

    private readonly IUltracalNotification _ultracal;

    private readonly UltracalRouter _ultracalChangeRouter;

    private readonly ServerChangeCollection<ISmearCorrectionChange> _callbacks = new ServerChangeCollection<ISmearCorrectionChange>();

    private IPersistentStateDictionary? _cachedState;

    /// <summary>
    /// Registration failures throw InvalidOperationException. The handlers are attached before the
    /// two EventRefresh calls, so the events they replay go through DSChanged and
    /// UltracalStatusChanged. That sets IsSupported before construction finishes.
    /// </summary>
    public SmearCorrectionCoordinator(ISmearCorrection smearCorrection,
                                      IUltracalNotification ultracal,
                                      ISourceSelectConnect sourceSelectConnect,
                                      IDataSourceMatcher dataSourceMatcher)
    {
        _smearCorrection = smearCorrection ?? throw new ArgumentNullException(nameof(smearCorrection));
        _ultracal = ultracal ?? throw new ArgumentNullException(nameof(ultracal));
        _sourceSelectConnect = sourceSelectConnect ?? throw new ArgumentNullException(nameof(sourceSelectConnect));
        DataSourceMatcher = dataSourceMatcher;
        _dsChangeRouter = new DataSourceChangeRouter();
        if(!_sourceSelectConnect.AddCallback(_dsChangeRouter))
        {
            throw new InvalidOperationException("SmearCorrectionCoordinator failed to register for Data Source change events");
        }

        _ultracalChangeRouter = new UltracalRouter();
        if(!ultracal.AddCallback(_ultracalChangeRouter))
        {
            throw new InvalidOperationException("SmearCorrectionCoordinator failed to register for ultracal change events");
        }

        _smearCorrectionRouter = new SmearCorrectionRouter();
        if(!smearCorrection.AddCallback(_smearCorrectionRouter))
        {
            throw new InvalidOperationException("SmearCorrectionCoordinator failed to register for smear correction events");
        }

        _dsChangeRouter.DSChanging += DSChanging;
        _dsChangeRouter.DSChanged += DSChanged;
        _ultracalChangeRouter.StatusChanged += UltracalStatusChanged;
        _smearCorrectionRouter.EnabledChanged += WhenSmearCorrectionEnabledStateChanges;
        _sourceSelectConnect.EventRefresh(_dsChangeRouter);
        ultracal.EventRefresh(_ultracalChangeRouter);
    }

    public IDataSourceMatcher DataSourceMatcher { get; }

    public void Dispose()
    {
        _sourceSelectConnect.RemoveCallbackSafe(_dsChangeRouter);
        _ultracal.RemoveCallbackSafe(_ultracalChangeRouter);
        _smearCorrection.RemoveCallbackSafe(_smearCorrectionRouter);
    }

    /// <summary>
    /// Reads false on an unsupported source even if the underlying correction is on. A value
    /// written then is dropped and not cached.
    /// </summary>
    public bool On
    {
        get => IsSupported && _smearCorrection.On;
        set
        {
            if(!IsSupported)
            {
                return;
            }

            _smearCorrection.On = value;
            CacheState();
        }
    }

    public SmearCorrectionDirection Direction
    {
        // Unlike On, the getter is not gated, so it reports the underlying direction even when
        // unsupported.
        get => _smearCorrection.Direction;
        set
        {
            if(!IsSupported)
            {
                return;
            }

            // The snapshot taken after each accepted change is what RestoreCachedState reapplies
            // later.
            _smearCorrection.Direction = value;
            CacheState();
        }
    }

    /// <summary>
    /// Callbacks that are not ISmearCorrectionChange become null through the as cast.
    /// </summary>
    public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ISmearCorrectionChange);

    public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ISmearCorrectionChange);

    public void EventRefresh(IServerChange callback)
    {
        callback.TryAs<ISmearCorrectionChange>(cb =>
        {
            cb.NotifyEnabled(this, On);
            cb.NotifySupported(this, IsSupported);
        });
    }

    public bool IsSupported { get; private set; }

    /// <summary>
    /// A matching source restores the cached settings. An SP1203 source forces vertical correction
    /// on but stays unsupported, so On still reads false. Any other source turns correction off.
    /// Subscribers hear about it only when the supported flag flips. Enabled is also pushed then,
    /// because On depends on IsSupported.
    /// </summary>
    private void CoordinateWithDataSource(ISourceSelectConnect ssc)
    {
        var bOldIsSupportedState = IsSupported;
        if(DataSourceMatcher.IsMatch(ssc.DataSourceInfo))
        {
            IsSupported = true;
            RestoreCachedState();
        }
        else if(ssc.DataSourceInfo.IsSP1203())
        {
            IsSupported = false;
            _smearCorrection.On = true;
            _smearCorrection.Direction = SmearCorrectionDirection.Vertical;
        }
        else
        {
            IsSupported = false;
            _smearCorrection.On = false;
        }

        // A change in the enabled state alone shows up through
        // WhenSmearCorrectionEnabledStateChanges.
        if(bOldIsSupportedState != IsSupported)
        {
            _callbacks.CallAll(cb => cb.NotifySupported(this, IsSupported));
            _callbacks.CallAll(cb => cb.NotifyEnabled(this, On));
        }
    }

    private void DSChanged(object sender)
    {
        if(sender is not ISourceSelectConnect ssc)
        {
            return;
        }

        CoordinateWithDataSource(ssc);
    }

    private void DSChanging(object sender) => SwitchOff();

    private void RestoreCachedState()
    {
        if(_cachedState is null)
        {
            return;
        }

        // Settings can only be restored when the wrapped object implements IPersistent.
        if(_smearCorrection is IPersistent pe)
        {
            pe.SetState(_cachedState);
        }
    }

    private void CacheState() => _cachedState = (_smearCorrection as IPersistent)?.GetState();

    private void SwitchOff() => _smearCorrection.On = false;

    private void UltracalStatusChanged(object sender)
    {
        if(sender is not IUltracal ulr)
        {
            return;
        }

        // While an ultracal runs, correction is off and support is not re-evaluated until a status
        // without UltracalInProcess arrives.
        if(ulr.UltracalInProcess)
        {
            SwitchOff();
        }

        if(!ulr.UltracalInProcess)
        {
            CoordinateWithDataSource(_sourceSelectConnect);
        }
    }

    /// <summary>
    /// Subscribers get the gated On value, not the raw value carried in e.
    /// </summary>
    private void WhenSmearCorrectionEnabledStateChanges(object? sender, ServerChangeEventArgs<bool> e) =>
        _callbacks.CallAll(cb => cb.NotifyEnabled(this, On));

    // IPersistent interface implementation
    public IPersistentStateDictionary? GetState() => _cachedState ?? (_smearCorrection as IPersistent)?.GetState();

    /// <summary>
    /// The given state becomes the cache and is applied at once, but only if the current source
    /// matches. Otherwise it waits for a later matching source.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
        _cachedState = nodes;
        CoordinateWithDataSource(_sourceSelectConnect);
    }
}
