using System;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;

namespace Fenreria.UI.Client.Results
{
    /// <summary>
    /// Keeps one displayed result's value, object value, units, pass/fail state and ISO flag in the user's units, in
    /// step with the result translator through a private change router, while enabled.
    /// </summary>
    public sealed class TranslatedResultListener : ResultListenerBase
    {
        private readonly TranslatedResultChangeRouter _resultRouter = new TranslatedResultChangeRouter();
        private readonly IResultsProvider _resultsProvider;
        private readonly bool _displayed;

        public TranslatedResultListener(ResultValueIdentifier resultValueIdentifier, IResultsProvider resultsProvider, IResultDisplayInfoProvider2 resultDisplayInfoProvider, bool displayed)
            : base(resultValueIdentifier, resultDisplayInfoProvider)
        {
            _resultsProvider = resultsProvider ?? throw new ArgumentNullException(nameof(resultsProvider));
            _displayed = displayed;
            _resultRouter.ObserveValueChanged().Subscribe(UpdateValue).DisposeWith(this);
            _resultRouter.ObserveOValueChanged().Subscribe(UpdateOValue).DisposeWith(this);
            _resultRouter.ObserveUnitsChanged().Subscribe(UpdateUnits).DisposeWith(this);
            _resultRouter.ObservePassFailChanged().Subscribe(passFail => UpdatePassFail(passFail, null)).DisposeWith(this);
            _resultRouter.ObserveIsoChanged().Subscribe(iso => UpdateIso(iso.Item2, iso.Item1)).DisposeWith(this);
        }

        public ITranslatedResult Result { get; private set; }

        /// <summary>
        /// Object results show their object value, the others their value in the result's format ("n3" and the like).
        /// </summary>
        public override string GetFormattedValue()
        {
            if (Result == null)
            {
                return string.Empty;
            }

            if (Result.ResultType == ResultType.ObjectResultType)
            {
                return OValue?.ToString() ?? string.Empty;
            }

            return Value?.ToString(Result.Format) ?? string.Empty;
        }

        /// <summary>
        /// The callback is attached before EventRefresh, which pushes the current state into the listener. If the
        /// result cannot be found, nothing is attached, and the next Enable asks again.
        /// </summary>
        protected override void EnableInternal()
        {
            Result = _resultsProvider.GetTranslatedResult(Identifier, _displayed);
            if (Result == null)
            {
                return;
            }

            Result.AddCallback(_resultRouter);
            Result.EventRefresh(_resultRouter);
        }

        protected override void DisableInternal()
        {
            Result?.RemoveCallback(_resultRouter);
            Result = null;
        }
    }
}
