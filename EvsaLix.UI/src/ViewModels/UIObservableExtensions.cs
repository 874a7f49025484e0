using System;
using System.Reactive.Linq;
using ReactiveUI;

namespace System.Reactive.Linq
{
    public static class UIObservableExtensions
    {
        /// <summary>
        /// How long a value that the user enters must stand before it is acted on.
        /// </summary>
        public static readonly TimeSpan UserInputDelay = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Delivers on the UI thread (ReactiveUI's main thread scheduler).
        /// </summary>
        public static IObservable<T> ObserveOnUIScheduler<T>(this IObservable<T> source) =>
            source.ObserveOn(RxApp.MainThreadScheduler);

        /// <summary>
        /// Delivers on the task pool, so slow work does not hold the UI thread.
        /// </summary>
        public static IObservable<T> ObserveOnTaskScheduler<T>(this IObservable<T> source) =>
            source.ObserveOn(RxApp.TaskpoolScheduler);

        /// <summary>
        /// Passes a value only once the user has stopped changing it for UserInputDelay.
        /// </summary>
        public static IObservable<T> DebounceUserInput<T>(this IObservable<T> source) =>
            source.Throttle(UserInputDelay, RxApp.TaskpoolScheduler);
    }
}
