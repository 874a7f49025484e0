/*
 * Tracks a single result for the UI. The constructor wires observables from a private
 * ResultChangeRouter into the base class's Update methods, and enabling registers that router as a
 * callback on the result so its changes flow into those updates. The result is fetched lazily from
 * the results provider on enable and released on disable, and the next enable fetches it again.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Results
{
	public sealed class ResultListener : ResultListenerBase
	{
	public ResultListener(ResultValueIdentifier resultValueIdentifier, IResultsProvider resultsProvider, IResultDisplayInfoProvider2 resultDisplayInfoProvider, bool displayed) : base(resultValueIdentifier, resultDisplayInfoProvider)
	{
		this._resultsProvider = resultsProvider ?? throw new ArgumentNullException("resultsProvider");
		this._displayed = displayed;
		this._resultRouter = new ResultChangeRouter();
		this._resultRouter.ObserveValueChanged().DefaultIfEmpty(default(double?)).Subscribe(new Action<double?>(this.UpdateValue)).DisposeWith(this);
		this._resultRouter.ObserveOValueChanged().DefaultIfEmpty(null).Subscribe(new Action<object>(this.UpdateOValue)).DisposeWith(this);
		// The failure message is taken from the current Result only when that result implements
		// IResultPassFailInfo; otherwise null is passed along with the state.
		this._resultRouter.ObservePassFailChanged().DefaultIfEmpty(PassFail.NotApplicable).Subscribe(delegate(PassFail passFail)
		{
			string failureMessage = null;
			IResultPassFailInfo resultPassFailInfo = this.Result as IResultPassFailInfo;
			if (resultPassFailInfo != null)
			{
				failureMessage = resultPassFailInfo.FailureMessage;
			}
			this.UpdatePassFail(passFail, failureMessage);
		}).DisposeWith(this);
		this._resultRouter.ObserveIsoChanged().DefaultIfEmpty(Tuple.Create<bool, string>(false, string.Empty)).Subscribe(delegate(Tuple<bool, string> t)
		{
			this.UpdateIso(t.Item2, t.Item1);
		});
		this.UpdateUnits(string.Empty);
	}

	public IResult Result { get; private set; }

	public override string GetFormattedValue()
	{
		if (this.Result == null)
		{
			return string.Empty;
		}
		string text;
		// Object-typed results format OValue with ToString, and all other results format Value.
		// For example, a Value of 2.5 gives "2.5" in the current culture, while a null Value or
		// OValue gives an empty string.
		if (this.Result.ResultType == ResultType.ObjectResultType)
		{
			object oValue = this.OValue;
			text = ((oValue != null) ? oValue.ToString() : null) ?? string.Empty;
		}
		else
		{
			double? value = this.Value;
			if (value == null)
			{
				return string.Empty;
			}
			text = value.GetValueOrDefault().ToString();
		}
		return text;
	}

	protected override void DisableInternal()
	{
		this.DestroyResult();
	}

		protected override void EnableInternal()
		{
			IResult result = this.GetResult();
			if (result == null)
			{
				// If the provider returns no result, enabling leaves nothing registered.
				return;
			}
			result.AddCallback(this._resultRouter);
			result.EventRefresh(this._resultRouter);
		}

		private void DestroyResult()
		{
			if (this.Result == null)
			{
				return;
			}
			this.Result.RemoveCallback(this._resultRouter);
			// Clearing Result makes GetResult ask the provider again on the next enable.
			this.Result = null;
		}

		private IResult GetResult()
		{
			IResult result = this.Result;
			if (result == null)
			{
				result = (this.Result = this._resultsProvider.GetResult(this.Identifier, this._displayed));
			}
			return result;
		}

		private readonly ResultChangeRouter _resultRouter;

		private readonly IResultsProvider _resultsProvider;

		private readonly bool _displayed;
	}
}
