/*
 * Exposes ultracal progress and status-bar state for binding, fed from an IUltracalController that
 * is hooked once in the constructor. Progress follows the controller only while ultracal is in
 * process and is null otherwise. Status follows the controller's UltracalStatus event.
 */
using System;
using System.Reactive.Linq;
using EvsaLix;
using EvsaLix.UI.ViewModels;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
	public class UltracalViewModel : EvsaLix.UI.ViewModels.ViewModelBase
	{
	public UltracalViewModel(IUltracalController ultracalController)
	{
		if (ultracalController == null)
		{
			throw new ArgumentNullException("ultracalController");
		}
		this.HookUltracalController(ultracalController);
	}

	public Progress Progress
	{
		get
		{
			return this._progress;
		}
		private set
		{
			base.UpdateProperty<Progress>(ref this._progress, value, "Progress");
		}
	}

	public UltracalStatusBarStatus UltracalStatus
	{
		get
		{
			return this._ultracalStatus;
		}
		private set
		{
			base.UpdateProperty<UltracalStatusBarStatus>(ref this._ultracalStatus, value, "UltracalStatus");
		}
	}

	private void HookUltracalController(IUltracalController ultracalController)
	{
		// StartWith seeds both streams with the controller's current values, so CombineLatest
		// emits at once instead of waiting for both streams to change. For example, in-process
		// false with any progress yields a null Progress.
		Observable.CombineLatest<Progress, bool, Progress>(ultracalController.UltracalProgressChange.StartWith(new Progress[] { ultracalController.UltracalProgress }), ultracalController.UltracalInProcessChange.StartWith(new bool[] { ultracalController.IsUltracalInProcess }), (Progress progress, bool isUltracaling) => (!isUltracaling) ? null : progress).Subscribe(delegate(Progress p)
		{
			this.Progress = p;
		}).DisposeWith(this);
		ultracalController.UltracalStatus += this.UltracalStatusReceived;
	}
	public void UltracalStatusReceived(object sender, EventArgs e)
	{
		// The event args are cast with as, so args of another type make this switch throw a
		// NullReferenceException. NotOn and NotDone map to None, Done maps to Done, and every
		// other status maps to Error.
		switch ((e as UltracalEventArgs).UltracalStatus)
		{
		case Fenreria.Interfaces.ProcessingStatus.NotOn:
		case Fenreria.Interfaces.ProcessingStatus.NotDone:
			this.UltracalStatus = UltracalStatusBarStatus.None;
			return;
		case Fenreria.Interfaces.ProcessingStatus.Done:
			this.UltracalStatus = UltracalStatusBarStatus.Done;
			return;
		default:
			this.UltracalStatus = UltracalStatusBarStatus.Error;
			return;
		}
	}


		private Progress _progress;

		private UltracalStatusBarStatus _ultracalStatus;
	}
}
