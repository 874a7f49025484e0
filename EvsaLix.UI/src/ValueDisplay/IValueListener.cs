using System;
using EvsaLix.Results;

namespace EvsaLix.UI.ValueDisplay
{
    /// <summary>
    /// Keeps one result's value as the result engine gives it, in the user's units, while enabled.
    /// </summary>
    public interface IValueListener : IDisposable
    {
        ResultValueIdentifier Identifier { get; }

        bool IsEnabled { get; }

        double? Value { get; }

        object OValue { get; }

        string Units { get; }

        /// <summary>
        /// Each value, as it comes.
        /// </summary>
        IObservable<double?> ValueChange { get; }

        /// <summary>
        /// Each value of an object result (points, text), as it comes.
        /// </summary>
        IObservable<object> OValueChange { get; }

        /// <summary>
        /// Each change of what the listener holds.
        /// </summary>
        event EventHandler Changed;

        string GetFormattedValue();

        void Enable();

        void Disable();
    }
}
