/*
 * Forwards live values to a wrapped handler and replays the last known values to it only while no
 * live values have arrived.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Results;

/// <summary>
/// Wraps an <see cref="IResultValuesHandler" /> and remembers whether it has received data,
/// so that the last known result values can be sent to it if it has not.
/// </summary>
public sealed class ResultValuesHandlerInitializer : IResultValuesHandler, ISequenceable, IDisposable
{
    private readonly SemaphoreSlim _lastDataLock = new(1, 1);
    internal readonly IResultValuesHandler _handler;
    /// <summary>
    /// Set by the first HandleValues call and never cleared; a replay does not set it, so replays
    /// can repeat until live values arrive.
    /// </summary>
    private bool _receivedData;

    public ResultValuesHandlerInitializer(IResultValuesHandler handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        Sequence = handler is ISequenceable sequenceable ? sequenceable.Sequence : Sequence.Last;
    }

    public void Dispose()
    {
        _handler?.TryDispose();
    }

    public async ValueTask HandleValues(IResultValueCollection resultValueCollection)
    {
        if (!_receivedData)
        {
            // Set under the same lock a replay holds, so live values wait for a running replay to
            // finish and are never overtaken by stale ones.
            using (await _lastDataLock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                _receivedData = true;
            }
        }

        await _handler.HandleValues(resultValueCollection).ConfigureAwait(false);
    }

    public Sequence Sequence { get; }

    public async ValueTask TrySendLastResultValues(IResultValueCollection resultValueCollection)
    {
        if (_receivedData)
        {
            return;
        }
        
        using var _ = await _lastDataLock.WaitAsyncAsDisposable().ConfigureAwait(false);

        // Rechecked under the lock because HandleValues may have set the flag while this call was
        // waiting.
        if (_receivedData)
        {
            return;
        }
        
        await _handler.HandleValues(resultValueCollection).ConfigureAwait(false);
    }
}
