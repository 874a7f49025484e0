/*
 * Forwards values to a wrapped handler and stops forwarding for good once its failures reach a
 * limit, logging failures instead of throwing them to the caller.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace EvsaLix.Results;

/// <summary>
/// Isolates data handling from other handlers by self disabling
/// once handling has failed the configured number of times.
/// </summary>
public sealed class ResultValuesHandlerIsolator : IResultValuesHandler, ISequenceable, IDisposable
{
    private readonly IAppLogger _appLogger;
    internal readonly IResultValuesHandler _handler;
    private readonly int _maxFailureCount;
    private bool _disabled;
    /// <summary>
    /// Counts every failure other than cancellation over the object's lifetime; a success does not
    /// reset it.
    /// </summary>
    private int _failures;

    public ResultValuesHandlerIsolator(IResultValuesHandler handler, int maxFailureCount,
        IAppLogger appLogger)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _maxFailureCount = maxFailureCount;
        _appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
        // Copied from the wrapped handler, or Last when that handler has no sequence.
        Sequence = handler is ISequenceable sequenceable ? sequenceable.Sequence : Sequence.Last;
    }

    public void Dispose()
    {
        _handler?.TryDispose();
    }

    public async ValueTask HandleValues(IResultValueCollection resultValueCollection)
    {
        if (_disabled)
        {
            return;
        }

        // Cancellation is swallowed without counting as a failure, while any other exception is
        // logged and counted instead of rethrown.
        try
        {
            await _handler.HandleValues(resultValueCollection).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            _failures++;

            _appLogger.Error(new ResultValuesHandlingException("Data handling failed", exception),
                "Result value handling failed");

            // With a limit of 3, the third failure disables forwarding; a limit of 0 or less
            // disables it on the first failure.
            if (_failures >= _maxFailureCount)
            {
                _disabled = true;
                _appLogger.Error("Result values handler " + _handler.GetType().Name +
                                       " was disabled after reaching the failure limit.");
            }
        }
    }

    public Sequence Sequence { get; }
}
