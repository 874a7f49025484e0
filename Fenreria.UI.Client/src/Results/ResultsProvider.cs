using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.UI.Results;
using EvsaLix.UI.ValueDisplay;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Results
{
    /// <summary>
    /// The result engine as the screens reach it: its translators by name, its results, and each end of processing.
    /// </summary>
    public interface IResultsProvider : IResultDisplayProvider
    {
        IObservable<Unit> ResultsCalculated { get; }

        T GetTranslator<T>(string name) where T : class;

        /// <summary>
        /// The result of the identifier, none where the engine has no such result.
        /// </summary>
        IResult GetResult(ResultValueIdentifier identifier, bool displayed);

        /// <summary>
        /// The result of the identifier in the user's units, none where the engine has no such result; a displayed one
        /// is among the results that the program shows (its displayed results).
        /// </summary>
        ITranslatedResult GetTranslatedResult(ResultValueIdentifier identifier, bool displayed);

        /// <summary>
        /// The results that the program offers, as its result filter chooses, orders and groups them.
        /// </summary>
        IReadOnlyList<ResultDefinition> GetAllResultInfo();
    }

    /// <summary>
    /// The display information of the results (names, descriptions) that the result listeners and views show.
    /// </summary>
    public interface IResultDisplayInfoProvider2
    {
        ResultGroupDisplayInfo GetGroupDisplayInfo(string groupName);

        ResultDisplayInfo GetResultDisplayInfo(ResultDefinition resultDefinition);
    }

    /// <summary>
    /// The results of the program's result engine (RESULT_ENGINE of its main trunk) and of its translator
    /// (RESULT_TRANSLATOR): results by name, in the user's units, the translators, the results offered as the program's
    /// result filter chooses them, and each end of the engine's processing.
    /// </summary>
    public sealed class ResultsProvider : IResultsProvider, IResultDisplayInfoProvider2
    {
        private readonly ISupportGetInterfaceX _engine;
        private readonly ISupportGetInterfaceX _translator;
        private readonly IResultFilter _filter;

        public ResultsProvider(ICoreLogicTrunk trunk, IResultFilter filter)
        {
            if (trunk == null) throw new ArgumentNullException(nameof(trunk));
            _engine = trunk.GetInterface<ISupportGetInterfaceX>("RESULT_ENGINE");
            _translator = trunk.GetInterface<ISupportGetInterfaceX>("RESULT_TRANSLATOR");
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
            var monitor = (ISupportServerChange)_engine.GetInterfaceX(nameof(ResultEngineInterfaces.PROCESSOR_MONITOR));
            ResultsCalculated = Observable.Create<Unit>(observer =>
            {
                var router = new ResultProcessingChangeRouter();
                router.ProcessingFinish += _ => observer.OnNext(Unit.Default);
                monitor.AddCallback(router);
                return () => monitor.RemoveCallback(router);
            }).Publish().RefCount();
        }

        public IObservable<Unit> ResultsCalculated { get; }

        private IEnumerateResultNames Enumerator => (IEnumerateResultNames)_translator.GetInterfaceX(nameof(ResultTranslatorInterfaces.ENUMERATOR));

        public T GetTranslator<T>(string name) where T : class => _translator.GetInterfaceX(name) as T;

        /// <summary>
        /// The engine hands each result name to the partition that computes it.
        /// </summary>
        public IResult GetResult(ResultValueIdentifier identifier, bool displayed) =>
            _engine.GetInterfaceX($"{ResultEngineInterfaces.RESULT}.{identifier.ResultIdentifier.Name}") as IResult;

        public ITranslatedResult GetTranslatedResult(ResultValueIdentifier identifier, bool displayed) =>
            GetResult(identifier, displayed) == null
                ? null
                : _translator.GetInterfaceX($"{ResultTranslatorInterfaces.RESULT}.{identifier.ResultIdentifier.Name}" + (displayed ? ".Displayed" : string.Empty)) as ITranslatedResult;

        public IValueListener GetTranslatedListener(ResultValueIdentifier identifier, bool displayed) =>
            new TranslatedResultListener(identifier, this, this, displayed);

        /// <summary>
        /// The results of every group of the translator's enumerator that the filter keeps (it answers true for those
        /// it leaves out), as the filter makes them over and orders them.
        /// </summary>
        public IReadOnlyList<ResultDefinition> GetAllResultInfo()
        {
            var enumerator = Enumerator;
            var kept = enumerator.EnumerateGroups
                .SelectMany(enumerator.EnumerateResultsInGroup)
                .Where(result => !_filter.FilterResult(result))
                .Select(_filter.TransformResult)
                .ToList();
            return _filter.SortResults(kept);
        }

        public ResultGroupDisplayInfo GetGroupDisplayInfo(string groupName) => new ResultGroupDisplayInfo(groupName, groupName);

        public ResultDisplayInfo GetResultDisplayInfo(ResultDefinition resultDefinition)
        {
            var name = resultDefinition.Identifier.Name;
            var enumerator = Enumerator;
            return new ResultDisplayInfo(name, enumerator.GetDisplayName(name), enumerator.GetDescription(name));
        }
    }

    /// <summary>
    /// Keeps one displayed result's value, pass/fail state, ISO flag and units, while enabled; the derived listener
    /// attaches to the result engine in EnableInternal and lets go in DisableInternal.
    /// </summary>
    public abstract class ResultListenerBase : DisposableBase, IValueListener
    {
        private readonly Subject<double?> _valueChange;
        private readonly Subject<object> _oValueChange;

        protected ResultListenerBase(ResultValueIdentifier identifier, IResultDisplayInfoProvider2 resultDisplayInfoProvider)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            DisplayInfoProvider = resultDisplayInfoProvider;
            _valueChange = new Subject<double?>().DisposeWith(this);
            _oValueChange = new Subject<object>().DisposeWith(this);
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

        public IObservable<double?> ValueChange => _valueChange;

        public IObservable<object> OValueChange => _oValueChange;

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
            _valueChange.OnNext(value);
            OnChanged();
        }

        protected void UpdateOValue(object value)
        {
            OValue = value;
            _oValueChange.OnNext(value);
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
