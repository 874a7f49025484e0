/*
 * Adapts the change events of the two result routers into Rx observables, with one extension
 * method per event and router type. Every method uses Observable.Create. Subscribing attaches a
 * fresh handler to the router event, and disposing the subscription detaches that same handler.
 * Each subscriber therefore gets its own handler and sees only events raised while it is
 * subscribed. The sequences never call OnCompleted or OnError. The TranslatedResultChangeRouter
 * overloads forward typed event arguments, while the ResultChangeRouter overloads for ISO and
 * pass/fail receive the changed result as an object and read the values from it.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.ResultEngine;

namespace Fenreria.UI.Client.Results
{
	public static class ResultExtensions
	{
		public static IObservable<DateTime?> ObserveDateTimeValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<DateTime?>(delegate(IObserver<DateTime?> obs)
			{
				// Kept in a local so the teardown below removes the same delegate instance that
				// was added for this subscriber.
				Fenreria.Interfaces.Events.Void_NullableDateTime handler = new Fenreria.Interfaces.Events.Void_NullableDateTime(obs.OnNext);
				resultChangeRouter.DateTimeResultChange += handler;
				// The returned delegate is the subscription's dispose action; Rx runs it when the
				// subscriber disposes, which unhooks the event so the router no longer references
				// this observer.
				return delegate()
				{
					resultChangeRouter.DateTimeResultChange -= handler;
				};
			});
		}

		public static IObservable<string> ObserveDisplayNameChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<string>(delegate(IObserver<string> obs)
			{
				Fenreria.Interfaces.Events.Void_String handler = new Fenreria.Interfaces.Events.Void_String(obs.OnNext);
				resultChangeRouter.DisplayNameChange += handler;
				return delegate()
				{
					resultChangeRouter.DisplayNameChange -= handler;
				};
			});
		}

		public static IObservable<string> ObserveFormatChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<string>(delegate(IObserver<string> obs)
			{
				Fenreria.Interfaces.Events.Void_String handler = new Fenreria.Interfaces.Events.Void_String(obs.OnNext);
				resultChangeRouter.FormatChange += handler;
				return delegate()
				{
					resultChangeRouter.FormatChange -= handler;
				};
			});
		}

		public static IObservable<Tuple<bool, string>> ObserveIsoChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<Tuple<bool, string>>(delegate(IObserver<Tuple<bool, string>> obs)
			{
				// The event supplies two arguments, so they are packed into one tuple. Item1 is
				// the ISO flag and Item2 the reference string, so an event raised with true and a
				// reference yields a Tuple of true and that reference.
				Fenreria.Interfaces.Events.Void_BoolString handler = delegate(bool iso, string reference)
				{
					obs.OnNext(Tuple.Create<bool, string>(iso, reference));
				};
				resultChangeRouter.IsoChange += handler;
				return delegate()
				{
					resultChangeRouter.IsoChange -= handler;
				};
			});
		}

		public static IObservable<Tuple<bool, string>> ObserveIsoChanged(this ResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<Tuple<bool, string>>(delegate(IObserver<Tuple<bool, string>> obs)
			{
				// Here the event passes the changed result as an object. It is cast to IResult and
				// its ISO and ISOReference are read at event time, so a sender that is not an
				// IResult makes the cast throw inside the event raise.
				Fenreria.Interfaces.Events.Void_Object handler = delegate(object s)
				{
					obs.OnNext(Tuple.Create<bool, string>(((IResult)s).ISO, ((IResult)s).ISOReference));
				};
				resultChangeRouter.IsoChange += handler;
				return delegate()
				{
					resultChangeRouter.IsoChange -= handler;
				};
			});
		}

		public static IObservable<object> ObserveOValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<object>(delegate(IObserver<object> obs)
			{
				// The object value is forwarded as is, including null.
				Fenreria.Interfaces.Events.Void_Object handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
				resultChangeRouter.OResultChange += handler;
				return delegate()
				{
					resultChangeRouter.OResultChange -= handler;
				};
			});
		}

		public static IObservable<object> ObserveOValueChanged(this ResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<object>(delegate(IObserver<object> obs)
			{
				Fenreria.Interfaces.Events.Void_Object handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
				resultChangeRouter.OResultChange += handler;
				return delegate()
				{
					resultChangeRouter.OResultChange -= handler;
				};
			});
		}

		public static IObservable<PassFail> ObservePassFailChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<PassFail>(delegate(IObserver<PassFail> obs)
			{
				// Unlike the other handlers in this class, this delegate type is nested in
				// TranslatedResultChangeRouter.
				TranslatedResultChangeRouter.Void_PassFail handler = new TranslatedResultChangeRouter.Void_PassFail(obs.OnNext);
				resultChangeRouter.PassedChange += handler;
				return delegate()
				{
					resultChangeRouter.PassedChange -= handler;
				};
			});
		}

		public static IObservable<PassFail> ObservePassFailChanged(this ResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<PassFail>(delegate(IObserver<PassFail> obs)
			{
				// The pass/fail state is read from the result passed with the event, using the
				// same IResult cast as the ISO overload.
				Fenreria.Interfaces.Events.Void_Object handler = delegate(object s)
				{
					obs.OnNext(((IResult)s).Passed);
				};
				resultChangeRouter.PassedChange += handler;
				return delegate()
				{
					resultChangeRouter.PassedChange -= handler;
				};
			});
		}

		public static IObservable<string> ObserveUnitsChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<string>(delegate(IObserver<string> obs)
			{
				Fenreria.Interfaces.Events.Void_String handler = new Fenreria.Interfaces.Events.Void_String(obs.OnNext);
				resultChangeRouter.UnitsChange += handler;
				return delegate()
				{
					resultChangeRouter.UnitsChange -= handler;
				};
			});
		}

		public static IObservable<double?> ObserveValueChanged(this TranslatedResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<double?>(delegate(IObserver<double?> obs)
			{
				// A null from the event is forwarded to subscribers as null.
				Fenreria.Interfaces.Events.Void_NullableDouble handler = new Fenreria.Interfaces.Events.Void_NullableDouble(obs.OnNext);
				resultChangeRouter.ResultChange += handler;
				return delegate()
				{
					resultChangeRouter.ResultChange -= handler;
				};
			});
		}

		public static IObservable<double?> ObserveValueChanged(this ResultChangeRouter resultChangeRouter)
		{
			return Observable.Create<double?>(delegate(IObserver<double?> obs)
			{
				Fenreria.Interfaces.Events.Void_NullableDouble handler = new Fenreria.Interfaces.Events.Void_NullableDouble(obs.OnNext);
				resultChangeRouter.ResultChange += handler;
				return delegate()
				{
					resultChangeRouter.ResultChange -= handler;
				};
			});
		}
	}
}
