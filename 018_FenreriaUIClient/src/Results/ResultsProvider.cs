using System;
using System.Reactive;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.Results
{
    /// <summary>
    /// The result engine as the screens reach it: its translators by name, its results, and each end of processing.
    /// </summary>
    public interface IResultsProvider
    {
        IObservable<Unit> ResultsCalculated { get; }

        T GetTranslator<T>(string name) where T : class;

        /// <summary>
        /// The result of the identifier; a displayed one is kept computed while it is shown.
        /// </summary>
        IResult GetResult(ResultValueIdentifier identifier, bool displayed);
    }

    /// <summary>
    /// The display information of the results (names, formats) that the result listeners show.
    /// </summary>
    public interface IResultDisplayInfoProvider2
    {
    }

    /// <summary>
    /// Keeps one displayed result's value, pass/fail state, ISO flag and units, while enabled; the derived listener
    /// attaches to the result engine in EnableInternal and lets go in DisableInternal.
    /// </summary>
    public abstract class ResultListenerBase : DisposableBase
    {
        protected ResultListenerBase(ResultValueIdentifier identifier, IResultDisplayInfoProvider2 resultDisplayInfoProvider)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            DisplayInfoProvider = resultDisplayInfoProvider;
        }

        public ResultValueIdentifier Identifier { get; }

        protected IResultDisplayInfoProvider2 DisplayInfoProvider { get; }

        public bool IsEnabled { get; private set; }

        public double? Value { get; private set; }

        public object OValue { get; private set; }

        public PassFail PassFail { get; private set; } = PassFail.NotApplicable;

        public string FailureMessage { get; private set; }

        public bool Iso { get; private set; }

        public string IsoReference { get; private set; }

        public string Units { get; private set; }

        /// <summary>
        /// Each change of what the listener holds.
        /// </summary>
        public event EventHandler Changed;

        public abstract string GetFormattedValue();

        public void Enable()
        {
            if (IsEnabled)
            {
                return;
            }

            IsEnabled = true;
            EnableInternal();
        }

        public void Disable()
        {
            if (!IsEnabled)
            {
                return;
            }

            IsEnabled = false;
            DisableInternal();
        }

        protected abstract void EnableInternal();

        protected abstract void DisableInternal();

        protected void UpdateValue(double? value)
        {
            Value = value;
            OnChanged();
        }

        protected void UpdateOValue(object value)
        {
            OValue = value;
            OnChanged();
        }

        protected void UpdatePassFail(PassFail passFail, string failureMessage)
        {
            PassFail = passFail;
            FailureMessage = failureMessage;
            OnChanged();
        }

        protected void UpdateIso(string reference, bool iso)
        {
            IsoReference = reference;
            Iso = iso;
            OnChanged();
        }

        protected void UpdateUnits(string units)
        {
            Units = units;
            OnChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disable();
            }

            base.Dispose(disposing);
        }

        private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
