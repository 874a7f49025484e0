using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix
{
    /// <summary>
    /// Work that a program's host starts once its parts are composed and stops when it shuts down; runners start in
    /// the order of their Sequence (ISequenceable; others last) and stop in the reverse order.
    /// </summary>
    public interface IBackgroundRunner
    {
        Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Takes the progress that a starting runner reports (the host shows it on its splash).
    /// </summary>
    public interface IProgressChangeHandler : IProgress<Progress>
    {
    }

    /// <summary>
    /// How far a piece of work has come: a fraction from 0 to 1, and what it is doing.
    /// </summary>
    public sealed class Progress
    {
        public Progress(double fraction, string message = null)
        {
            Fraction = fraction;
            Message = message;
        }

        public double Fraction { get; }

        public string Message { get; }
    }
}
