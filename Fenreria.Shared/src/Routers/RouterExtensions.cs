/*
 * Turns events raised by the program's many router classes into Rx IObservable streams, so callers
 * subscribe and dispose instead of adding and removing delegates by hand. Nearly every method
 * follows one pattern. Observable.Create builds a fresh handler for each subscription, adds it to
 * one router event, and returns a lambda that removes that same handler when the subscription is
 * disposed. Handlers differ only in what they emit: the raw sender, a value the delegate carries,
 * Unit as a bare signal, or a property read from the sender after casting it to an interface. No
 * stream sends a current value at subscribe time or ever completes, and values arrive on whatever
 * thread raises the router event. A generic FromEventPattern helper and two callback-removal
 * helpers sit at the top, and the removal helpers count remoting and socket failures on proxies as
 * success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Source.TalnezoCamera;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Talnezo;
using Fenreria.TreePattern.Interfaces;
using System.Runtime.Remoting;
using System.Net.Sockets;
using Fenreria.Interfaces;
using IChannelInfo = Fenreria.Interfaces.PowerMeter.IChannelInfo;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// The sole purpose for this class is to extend the functionality of the routers so that the observables we need are available right off the router.
    /// This is an improvement over the DSInfoWithCallBack which needed to work differently for each ds type.
    /// It also avoids the client having to write yet another class called DSCallBack.
    /// </summary>
    public static class RouterExtensions
    {
        /// <summary>
        /// This method abstracts the registration problems that we have with router events.
        /// </summary>
        public static IObservable<TValue> ObserveEvent<TRouter, TValue>(
            this TRouter serverChange, Action<ServerChangeEventHandler<TValue>> attach,
            Action<ServerChangeEventHandler<TValue>> detach)
        {

            // FromEventPattern calls attach once for each subscription and detach when that
            // subscription is disposed. Each subscriber therefore holds its own handler, and the
            // router sees one registration per live subscriber. Only the Value of the event args
            // is passed on; the sender is dropped.
            return
                Observable.FromEventPattern<ServerChangeEventHandler<TValue>, ServerChangeEventArgs<TValue>>(
                    attach, detach)
                    .Select(args => args.EventArgs.Value);
        }

        /// <summary>
        /// This returns false when the server is null or does not implement ISupportServerChange.
        /// When it returns true, the server was non-null, which the NotNullWhen attribute lets the
        /// compiler rely on.
        /// </summary>
        public static bool TryRemoveCallbackSafe(this IServerChange callback, [NotNullWhen(true)] object? server) =>
            server is ISupportServerChange supportServerChange && supportServerChange.RemoveCallbackSafe(callback);

        /// <summary>
        /// This was needed due to remoting sometimes having exceptions.  Not sure this is needed with grpc.
        /// also not sure that this is specific to ds remote and I do not see where it gets used here.
        /// </summary>
        public static bool RemoveCallbackSafe(this ISupportServerChange server, IServerChange callback)
        {
            // A null server means there is nothing to detach from. This returns false instead of
            // throwing, so teardown code can pass a server that was never set.
            if (server == null)
            {
                // Because this is an extension method, it can be called on a null receiver without
                // a NullReferenceException, which is what makes this branch reachable.
                // TryRemoveCallbackSafe never arrives here with null, because its type test
                // already rejects null.
                return false;
            }
            // The callback is checked only after the server check, so a null server with a null
            // callback still returns false rather than throwing.
            if (callback == null)
            {
                // This throws before any call reaches the server, local or remote. A null callback
                // therefore never reaches the catch blocks below and is never reported as removed.
                throw new ArgumentNullException(nameof(callback));
            }
            // Calls on an object in this process go straight through, so a callback that is not
            // registered surfaces here as the exception RemoveCallback throws. Only remote proxies
            // get the catch below.
            if (!RemotingServices.IsTransparentProxy(server))
            {
                //If server is not a proxy different process - then we want to throw an exception to prove we just tried to remove nothing
                //The exception here is thrown when we try to remove an item and can't find it - that is expected behavior.
                return server.RemoveCallback(callback);
            }
            // Through a transparent proxy the server sits in another process. If that process has
            // gone away or its channel has closed, removal fails with a transport exception rather
            // than a result.
            try
            {
                // When the proxied call returns normally, its own true or false passes through
                // unchanged. Only the two transport exception types below become true, and
                // TryRemoveCallbackSafe hands this result straight back to its caller.
                return server.RemoveCallback(callback);
            }
            catch (RemotingException)
            {
                // A remoting failure counts as removed. With the far side unreachable, nothing is
                // left to call the callback, so callers can go on tearing down.
                return true;
            }
            catch (SocketException)
            {
                // A dropped socket is treated the same way as a remoting failure. Any other
                // exception type still reaches the caller.
                return true;
            }
        }


        /// <summary>
        /// Emits the raw sender each time ActivePartitionChange fires. Like every Create-based
        /// stream here it is cold: nothing touches the router until Subscribe. Two subscribers mean
        /// two separate handlers on the event, and each one runs once per change.
        /// </summary>
        public static IObservable<object> ObserveActivePartition(
            this PartitionsChangeRouter partitionsChangeRouter) => Observable.Create<object>(obs =>
        {
            // The handler is made once for each subscription and captured by the dispose lambda.
            // That way the same delegate instance is removed, and disposing detaches only this
            // subscriber.
            var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
            // Changes raised before this line runs are not seen, and the current active partition
            // is not sent on subscribe. A caller that needs the starting state must read it
            // separately.
            partitionsChangeRouter.ActivePartitionChange += handler;
            // Disposing the subscription is the only place the handler is removed. A subscriber
            // that is never disposed keeps the router's event pointing at it.
            return () => partitionsChangeRouter.ActivePartitionChange -= handler;
        });

        /// <summary>
        /// Emits ADCVin read from the sender at the moment the event fires. The value is whatever
        /// the property returns then, not something the event itself carries.
        /// </summary>
        public static IObservable<int> ObserveADCVinChange(this TalnezoExControlRouter router) => Observable.Create<int>(obs =>
        {
            // This is a direct cast, not as. A sender of another type throws InvalidCastException,
            // and a null sender casts to null and then throws NullReferenceException on the
            // property read. Either exception unwinds into the code raising ADCVinChange instead
            // of reaching the observer as OnError.
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).ADCVin);
            router.ADCVinChange += handler;
            // Removing the captured delegate takes out exactly the entry this subscription added.
            // Any other subscriber's handler on ADCVinChange stays attached.
            return () => router.ADCVinChange -= handler;
        });

        /// <summary>
        /// Same shape as the ADCVin stream, but reads ADCVref on its own event. The two values are
        /// reported independently, and a change to one does not emit the other.
        /// </summary>
        public static IObservable<int> ObserveADCVrefChange(this TalnezoExControlRouter router) => Observable.Create<int>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).ADCVref);
            router.ADCVrefChange += handler;
            return () => router.ADCVrefChange -= handler;
        });

        /// <summary>
        /// Converts AveragingChange into a FrameCount. Unlike most casting streams here it uses a
        /// type test, and null also fails that test, so a null sender gives FrameCount(0) instead
        /// of throwing. A processor whose FrameAverageCount is 8 gives FrameCount(8).
        /// </summary>
        public static IObservable<FrameCount> ObserveAveragingCountChange(this ProcessorRouter processorRouter) =>
            Observable.Create<FrameCount>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s =>
                    {
                        FrameCount frameCount;
                        // A sender that is not an IProcessor yields a count of zero instead of a
                        // cast failure. The (int) cast truncates FrameAverageCount to fit
                        // FrameCount.
                        if (s is Fenreria.Interfaces.DataSource.IProcessor processor)
                            frameCount = new FrameCount((int)processor.FrameAverageCount);
                        else
                            frameCount = new FrameCount(0);
                        // Exactly one value is sent per AveragingChange, whichever branch ran. A
                        // real zero average count and the fallback produce the same FrameCount(0).
                        obs.OnNext(frameCount);
                    };
                processorRouter.AveragingChange += handler;

                return () => processorRouter.AveragingChange -= handler;
            });

        /// <summary>
        /// Emits BeamBlocked from the sender, which must implement the IUltracal in the
        /// RawDataSource.Config namespace. The hard cast throws for any other sender.
        /// </summary>
        public static IObservable<bool> ObserveBeamDetectionChange(this UltracalBeamDetectionRouter router) =>
            Observable.Create<bool>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    sender => obs.OnNext(((Fenreria.Interfaces.RawDataSource.Config.IUltracal)sender).BeamBlocked);
                router.BeamDetectionChanged += handler;
                return () => router.BeamDetectionChanged -= handler;
            });

        /// <summary>
        /// Passes the sender through as object on BeamWidthBasisSettingsChange. Three
        /// ProgrammableCalculationChangeRouter streams share this shape: this one, knife edge and
        /// smallest aperture. They differ only in the event they attach to.
        /// </summary>
        public static IObservable<object> ObserveBeamWidthBasisSettingChange(
                this ProgrammableCalculationChangeRouter router) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                router.BeamWidthBasisSettingsChange += handler;
                return () => router.BeamWidthBasisSettingsChange -= handler;
            });

        /// <summary>
        /// Reads BeamWidthUnits from the sender on BeamWidthUnitsChange. The four
        /// TranslatorStateRouter unit streams each watch a separate event, so a subscriber to one
        /// kind of units is not woken by changes to another.
        /// </summary>
        public static IObservable<LengthUnits> ObserveBeamWidthUnitsChange(this TranslatorStateRouter router) =>
            Observable.Create<LengthUnits>(obs =>
            {
                // The sender must be TranslationSettings; the cast throws otherwise. The same rule
                // holds for the other unit streams below.
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((TranslationSettings)s).BeamWidthUnits);
                router.BeamWidthUnitsChange += handler;
                return () => router.BeamWidthUnitsChange -= handler;
            });

        /// <summary>
        /// Emits the sender object whenever the router's BufferSize event fires. BufferSize here
        /// names the event itself, and no size value is pulled out of the sender.
        /// </summary>
        public static IObservable<object> ObserveBufferSizeChange(this FrameBufferRouter frameBufferRouter) =>
            Observable.Create<object>(obs =>
            {
                // The raw sender object is passed through unchanged. Subscribers get whatever
                // object the router raises with and must cast it themselves.
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                frameBufferRouter.BufferSize += handler;
                return () => frameBufferRouter.BufferSize -= handler;
            });

        /// <summary>
        /// Forwards the sender untouched each time BufferStartIndexChange fires. If the subscriber
        /// needs the start index, it must read it from that object.
        /// </summary>
        public static IObservable<object> ObserveBufferStartIndexChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.BufferStartIndexChange += handler;
                return () => sourceStartStopChangeRouter.BufferStartIndexChange -= handler;
            });

        /// <summary>
        /// Emits Correction from the sender as ITalnezoExControl. The same hard-cast behaviour as
        /// the ADC streams applies.
        /// </summary>
        public static IObservable<CorrectionType> ObserveCorrectionChange(this TalnezoExControlRouter router) => Observable.Create<CorrectionType>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).Correction);
            router.CorrectionChange += handler;
            return () => router.CorrectionChange -= handler;
        });

        /// <summary>
        /// Forwards the sender for CurrentRateEventDueChange. Of the six PlaybackRateRouter
        /// streams, only LiveFrameRateChange carries a typed value; the other five pass the raw
        /// sender.
        /// </summary>
        public static IObservable<object> ObserveCurrentRateEventDueChange(
            this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.CurrentRateEventDueChange += handler;
                return () => sourceStartStopChangeRouter.CurrentRateEventDueChange -= handler;
            });

        /// <summary>
        /// Unlike the Unit streams further down, this signal stream is typed object. A filter such
        /// as Where(x =&gt; x != null) would therefore drop every element.
        /// </summary>
        public static IObservable<object> ObserveDisplayNameChanged(this ResultEnumeratorChangeRouter router) => Observable.Create<object>(obs =>
        {
            // DisplayNamesChange carries no argument, so null is emitted as a bare signal.
            // Subscribers should not read the value.
            Fenreria.Interfaces.Events.Void_Void handler = () => obs.OnNext(null);
            // The event takes a parameterless Void_Void delegate, so there is no sender to inspect
            // or cast.
            router.DisplayNamesChange += handler;
            return () => router.DisplayNamesChange -= handler;
        });

        /// <summary>
        /// Reads DistanceUnits as LengthUnits, the same enum type as the beam width stream, but on
        /// the separate DistanceUnitsChange event.
        /// </summary>
        public static IObservable<LengthUnits> ObserveDistanceUnitsChange(this TranslatorStateRouter router) =>
            Observable.Create<LengthUnits>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((TranslationSettings)s).DistanceUnits);
                router.DistanceUnitsChange += handler;
                return () => router.DistanceUnitsChange -= handler;
            });

        /// <summary>
        /// Reads DivergenceAngleUnits from the sender. This stream produces AngleUnits rather than
        /// LengthUnits.
        /// </summary>
        public static IObservable<AngleUnits> ObserveDivergenceAngleUnitsChange(this TranslatorStateRouter router) =>
            Observable.Create<AngleUnits>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((TranslationSettings)s).DivergenceAngleUnits);
                router.DivergenceAngleUnitsChange += handler;
                return () => router.DivergenceAngleUnitsChange -= handler;
            });

        public static IObservable<PowerUnits> ObserverPowerUnitsChange(this TranslatorStateRouter router) =>
            Observable.Create<PowerUnits>(obs =>
            {
                // The value is read from the sender at event time. The stream reflects whatever
                // PowerUnits holds when PowerEnergyQuantifierChange fires, not what it held when
                // the quantifier was set.
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((TranslationSettings)s).PowerUnits);
                // The power units stream is driven by PowerEnergyQuantifierChange, so any change
                // to that quantifier re-emits PowerUnits.
                router.PowerEnergyQuantifierChange += handler;
                return () => router.PowerEnergyQuantifierChange -= handler;
            });

        /// <summary>
        /// Emits Enabled from IOpticalScale on EnableChange. ObserveScaleChange reads ScaleValue
        /// from the same interface on a separate event, so enabling and scaling are tracked apart.
        /// </summary>
        public static IObservable<bool> ObserveEnabledChange(this OpticalScaleChangeRouter processorRouter) =>
            Observable.Create<bool>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((Fenreria.Interfaces.ResultEngine.IOpticalScale)s).Enabled);
                processorRouter.EnableChange += handler;
                return () => processorRouter.EnableChange -= handler;
            });

        /// <summary>
        /// Uses as and ?., so a foreign or null sender produces a null element instead of a throw.
        /// ObserveStatusChange on the same router type hard-casts instead. A sender whose Exception
        /// property is null also yields null, so subscribers must null-check each element.
        /// </summary>
        public static IObservable<Exception> ObserveError(this SourceStartStopChangeRouter router) =>
            Observable.Create<Exception>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext((s as Fenreria.Interfaces.DataSourceManager.ISourceStartStop)?.Exception);
                router.SourceExcepted += handler;
                return () => router.SourceExcepted -= handler;
            });

        /// <summary>
        /// Fires on UltracalFailure but emits the UltracalInProcess flag read at that moment. That
        /// is the same property ObserveInProcessChange reports on StatusChanged; the arrival of an
        /// element is what marks the failure.
        /// </summary>
        public static IObservable<bool> ObserveFailure(this UltracalRouter router) =>
            Observable.Create<bool>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((IUltracal)s).UltracalInProcess);
                router.UltracalFailure += handler;
                return () => router.UltracalFailure -= handler;
            });

        /// <summary>
        /// Forwards the FileNotFoundChange sender as is. No file name or path is pulled out of it.
        /// </summary>
        public static IObservable<object> ObserveFileNotFoundChange(this PlaybackFileRouter router) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                router.FileNotFoundChange += handler;
                return () => router.FileNotFoundChange -= handler;
            });

        public static IObservable<Exception> ObservePlaybackError(this PlaybackFileRouter router) =>
            Observable.Create<Exception>(obs =>
            {
                // Void_Error hands over the exception directly, so no cast of the sender is
                // needed.
                var handler = new Fenreria.Interfaces.Events.Void_Error(obs.OnNext);
                // The exception comes from the delegate argument, so the sender's type plays no
                // part. This differs from ObserveError, where a foreign sender becomes null.
                router.PlaybackError += handler;
                return () => router.PlaybackError -= handler;
            });

        /// <summary>
        /// Forwards the FiveFrames sender. UltracalRouter also feeds ObserveFailure and one
        /// ObserveInProcessChange overload, each on its own event.
        /// </summary>
        public static IObservable<object> ObserveFiveFrames(this UltracalRouter router) => Observable.Create<object>(obs =>
        {
            var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
            router.FiveFrames += handler;
            return () => router.FiveFrames -= handler;
        });

        /// <summary>
        /// Attaches to FormatChange on PartitionChangeRouter. That is a different router type from
        /// PartitionsChangeRouter, which drives the active partition, partition count and partition
        /// name streams.
        /// </summary>
        public static IObservable<object> ObserveFormatChange(this PartitionChangeRouter partitionChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                partitionChangeRouter.FormatChange += handler;
                return () => partitionChangeRouter.FormatChange -= handler;
            });

        /// <summary>
        /// This stream and the other four MasterStatisticChangeRouter streams all forward the raw
        /// sender. None of them extracts a count, mode or time value.
        /// </summary>
        public static IObservable<object> ObserveFrameCountChange(
            this MasterStatisticChangeRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.FrameCountChange += handler;
                return () => sourceStartStopChangeRouter.FrameCountChange -= handler;
            });

        /// <summary>
        /// Emits CurrentFrameFormat from the sender cast to IRawDataSource when FrameFormatChange
        /// fires. Other sender types throw on the cast.
        /// </summary>
        public static IObservable<IRawFrameFormat> ObserveFrameFormatChange(this RawDataSourceRouter router) => Observable.Create<IRawFrameFormat>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((IRawDataSource)sender).CurrentFrameFormat);
            router.FrameFormatChange += handler;
            return () => router.FrameFormatChange -= handler;
        });

        /// <summary>
        /// Reads BitsPerPixel through IBitsPerPixel. The sender must implement that interface, and
        /// the int is sent as is.
        /// </summary>
        public static IObservable<int> ObserveBitsPerPixelChange(this BitsPerPixelRouter router) => Observable.Create<int>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((IBitsPerPixel)sender).BitsPerPixel);
            router.BitsPerPixelChange += handler;
            return () => router.BitsPerPixelChange -= handler;
        });

        public static IObservable<object> ObserveFrameRateChange(this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.FrameRateChange += handler;
                return () => sourceStartStopChangeRouter.FrameRateChange -= handler;
            });

        /// <summary>
        /// Forwards the FrameServe sender. FrameBufferRouter offers this stream and the BufferSize
        /// stream, each on its own event.
        /// </summary>
        public static IObservable<object> ObserveFrameServe(this FrameBufferRouter frameBufferRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                frameBufferRouter.FrameServe += handler;
                return () => frameBufferRouter.FrameServe -= handler;
            });

      /// <summary>
      /// Gamma is read through IRawDataSource, so the sender of GammaChange must implement that
      /// interface. Any other sender throws on the cast.
      /// </summary>
      public static IObservable<double> ObserveGammaChange(this GammaRouter router) => Observable.Create<double>(obs =>
      {
         Fenreria.Interfaces.Events.Void_Object handler = sender =>
            obs.OnNext(((IRawDataSource)sender).Gamma);
         router.GammaChange += handler;
         return () => router.GammaChange -= handler;
      });

      /// <summary>
      /// This overload serves UltracalRouter. The compiler picks between it and the AutoXRouter
      /// overload by the static type of the router, so both are called by the same name.
      /// </summary>
      public static IObservable<bool> ObserveInProcessChange(this UltracalRouter router) => Observable.Create<bool>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = s =>
                obs.OnNext(((IUltracal)s).UltracalInProcess);
            router.StatusChanged += handler;
            return () => router.StatusChanged -= handler;
        });

        /// <summary>
        /// Emits AutoXInProcess from IAutoXNotification each time AutoXChanged fires. A sender of
        /// any other type throws on the cast.
        /// </summary>
        public static IObservable<bool> ObserveInProcessChange(this AutoXRouter router) => Observable.Create<bool>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = s =>
                obs.OnNext(((IAutoXNotification)s).AutoXInProcess);
            router.AutoXChanged += handler;
            return () => router.AutoXChanged -= handler;
        });

        public static IObservable<object> ObserveKnifeEdgeSettingChange(
            this ProgrammableCalculationChangeRouter router) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                router.KnifeEdgeSettingsChange += handler;
                return () => router.KnifeEdgeSettingsChange -= handler;
            });

        public static IObservable<double> ObserveLiveFrameRateChange(
            this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<double>(obs =>
            {
                // Void_Double passes the rate itself, so this stream does not depend on what type
                // the sender is.
                var handler = new Fenreria.Interfaces.Events.Void_Double(obs.OnNext);
                sourceStartStopChangeRouter.LiveFrameRateChange += handler;
                return () => sourceStartStopChangeRouter.LiveFrameRateChange -= handler;
            });

        public static IObservable<object> ObserveLoopContinuouslyChange(
            this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.LoopContinuouslyChange += handler;
                return () => sourceStartStopChangeRouter.LoopContinuouslyChange -= handler;
            });

        /// <summary>
        /// Emits LowGain as a bool from ITalnezoExControl on LowGainChange, with the same hard-cast
        /// behaviour as the other Talnezo streams.
        /// </summary>
        public static IObservable<bool> ObserveLowGainChange(this TalnezoExControlRouter router) => Observable.Create<bool>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).LowGain);
            router.LowGainChange += handler;
            return () => router.LowGainChange -= handler;
        });

        public static IObservable<object> ObserveModeChange(
            this MasterStatisticChangeRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.ModeChange += handler;
                return () => sourceStartStopChangeRouter.ModeChange -= handler;
            });

        public static IObservable<object> ObserveNextRecordChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.NextRecordChange += handler;
                return () => sourceStartStopChangeRouter.NextRecordChange -= handler;
            });

        public static IObservable<object> ObserveNoFileName(this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.NoFileName += handler;
                return () => sourceStartStopChangeRouter.NoFileName -= handler;
            });

        public static IObservable<string> ObserveNucFileLoad(this TalnezoExControlRouter router) => Observable.Create<string>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).NUCFileName);
            // The load event reads NUCFileName just as the name-change stream does. Both streams
            // can emit the same name.
            router.NUCFileLoad += handler;
            return () => router.NUCFileLoad -= handler;
        });

        public static IObservable<string> ObserveNucFileNameChange(this TalnezoExControlRouter router) => Observable.Create<string>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).NUCFileName);
            router.NUCFileNameChange += handler;
            return () => router.NUCFileNameChange -= handler;
        });

        public static IObservable<object> ObserveNumberOfRecordsChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.NumberOfRecordsChange += handler;
                return () => sourceStartStopChangeRouter.NumberOfRecordsChange -= handler;
            });

        /// <summary>
        /// Forwards the NumToProcessChange sender from CaptureChangeRouter. No count is extracted
        /// here.
        /// </summary>
        public static IObservable<object> ObserveNumFramesToProcessChange(this CaptureChangeRouter router) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                router.NumToProcessChange += handler;
                return () => router.NumToProcessChange -= handler;
            });

        public static IObservable<object> ObserveNumPartitionsChange(
            this PartitionsChangeRouter partitionsChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                partitionsChangeRouter.NumPartitionsChange += handler;
                return () => partitionsChangeRouter.NumPartitionsChange -= handler;
            });

        /// <summary>
        /// The rawDataSource argument is captured once per subscription. If it is null, nothing
        /// fails at subscribe time; the NullReferenceException surfaces only when
        /// CameraOnlineChange first fires, inside the raising code.
        /// </summary>
        public static IObservable<bool> ObserveOnline(this RawDataSourceRouter router, IRawDataSource rawDataSource) => Observable.Create<bool>(obs =>
        {
            // The online state is read from the rawDataSource passed in, not from the sender. This
            // stream reports that one source even if the router raises the event for another.
            Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(rawDataSource.IsOnline);
            router.CameraOnlineChange += handler;
            return () => router.CameraOnlineChange -= handler;
        });

        public static IObservable<object> ObservePartitionNameChange(
            this PartitionsChangeRouter partitionsChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                partitionsChangeRouter.PartitionNameChange += handler;
                return () => partitionsChangeRouter.PartitionNameChange -= handler;
            });

        public static IObservable<object> ObservePlaybackFileNameChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.PlaybackFileNameChange += handler;
                return () => sourceStartStopChangeRouter.PlaybackFileNameChange -= handler;
            });

        /// <summary>
        /// ProcessingStart and ProcessingFinish have separate streams. Nothing here pairs them, so
        /// a subscriber that needs both must subscribe to each.
        /// </summary>
        public static IObservable<Unit> ObserveProcessingFinish(this ResultProcessingChangeRouter router) =>
            Observable.Create<Unit>(obs =>
            {
                // Only the fact that processing finished is signalled. The sender is ignored and
                // Unit stands for the event.
                Fenreria.Interfaces.Events.Void_Object handler = s => obs.OnNext(Unit.Default);
                router.ProcessingFinish += handler;
                return () => router.ProcessingFinish -= handler;
            });

        public static IObservable<Unit> ObserveProcessingStart(this ResultProcessingChangeRouter router) =>
            Observable.Create<Unit>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler = s => obs.OnNext(Unit.Default);
                router.ProcessingStart += handler;
                return () => router.ProcessingStart -= handler;
            });

        public static IObservable<int> ObserveRateChange(this CaptureRateRouter captureRateRouter)
            => Observable.Create<int>(obs =>
            {
                // Void_Int passes the new rate directly to the observer.
                var handler = new Fenreria.Interfaces.Events.Void_Int(obs.OnNext);
                captureRateRouter.RateChange += handler;
                return () => captureRateRouter.RateChange -= handler;
            });

        public static IObservable<object> ObserveReset(this MasterStatisticChangeRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.ResetChange += handler;
                return () => sourceStartStopChangeRouter.ResetChange -= handler;
            });

        public static IObservable<object> ObserveResetOnStartChange(
            this MasterStatisticChangeRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.ResetOnStartChange += handler;
                return () => sourceStartStopChangeRouter.ResetOnStartChange -= handler;
            });

        /// <summary>
        /// Emits ScaleValue as a double from IOpticalScale on ScaleValueChange. A sender of another
        /// type throws on the cast.
        /// </summary>
        public static IObservable<double> ObserveScaleChange(this OpticalScaleChangeRouter processorRouter) =>
            Observable.Create<double>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((Fenreria.Interfaces.ResultEngine.IOpticalScale)s).ScaleValue);
                processorRouter.ScaleValueChange += handler;
                return () => processorRouter.ScaleValueChange -= handler;
            });

        /// <summary>
        /// Emits DataSourceInfo from ISourceSelectConnect when DSChanged fires. Of the three
        /// DataSourceChangeRouter streams, only this one carries data; DSChanging and
        /// DSChangeFailed emit Unit.
        /// </summary>
        public static IObservable<IDSInfo> ObserveSelected(this DataSourceChangeRouter router) =>
            Observable.Create<IDSInfo>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((ISourceSelectConnect)s).DataSourceInfo);
                router.DSChanged += handler;
                return () => router.DSChanged -= handler;
            });

        public static IObservable<Unit> ObserveSelectFailed(this DataSourceChangeRouter router) =>
            Observable.Create<Unit>(obs =>
            {
                // DSChangeFailed passes no reason to subscribers. Only the fact that it fired
                // reaches them.
                Fenreria.Interfaces.Events.Void_Object handler = s => obs.OnNext(Unit.Default);
                router.DSChangeFailed += handler;
                return () => router.DSChangeFailed -= handler;
            });

        public static IObservable<Unit> ObserveSelecting(this DataSourceChangeRouter router) => Observable.Create<Unit>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = s =>
                obs.OnNext(Unit.Default);
            router.DSChanging += handler;
            return () => router.DSChanging -= handler;
        });

        public static IObservable<object> ObserveSmallestApertureSettingChange(
            this ProgrammableCalculationChangeRouter router) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                router.SmallestApertureSettingsChange += handler;
                return () => router.SmallestApertureSettingsChange -= handler;
            });

        public static IObservable<object> ObserveStartRecordChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.StartRecordChange += handler;
                return () => sourceStartStopChangeRouter.StartRecordChange -= handler;
            });

        /// <summary>
        /// Hard cast to ISourceStartStop, unlike ObserveError on the same router type, which gives
        /// null for foreign senders.
        /// </summary>
        public static IObservable<DataSourceStatus> ObserveStatusChange(this SourceStartStopChangeRouter router) =>
            Observable.Create<DataSourceStatus>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((Fenreria.Interfaces.DataSourceManager.ISourceStartStop)s).Status);
                router.SourceStatusChange += handler;
                return () => router.SourceStatusChange -= handler;
            });

        /// <summary>
        /// This overload reads Status from ISourceStartStopMonitor on StatusChange. Both overloads
        /// produce DataSourceStatus and are chosen by the router's static type.
        /// </summary>
        public static IObservable<DataSourceStatus> ObserveStatusChange(this SourceStartStopMonitorChangeRouter router) =>
            Observable.Create<DataSourceStatus>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s => obs.OnNext(((Fenreria.Interfaces.ResultEngine.ISourceStartStopMonitor)s).Status);
                router.StatusChange += handler;
                return () => router.StatusChange -= handler;
            });

        /// <summary>
        /// A FrameSummingCount of 16 gives FrameCount(16), and a null or non-IProcessor sender
        /// gives FrameCount(0).
        /// </summary>
        public static IObservable<FrameCount> ObserveSummingCountChange(this ProcessorRouter processorRouter) =>
            Observable.Create<FrameCount>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler =
                    s =>
                    {
                        FrameCount frameCount;
                        // Same zero fallback as the averaging stream. FrameSummingCount is cast to
                        // int before wrapping.
                        if (s is Fenreria.Interfaces.DataSource.IProcessor processor)
                            frameCount = new FrameCount((int)processor.FrameSummingCount);
                        else
                            frameCount = new FrameCount(0);
                        obs.OnNext(frameCount);
                    };
                // SummingChange and AveragingChange are separate events. Summing and averaging
                // counts are reported independently even though both read from IProcessor.
                processorRouter.SummingChange += handler;
                return () => processorRouter.SummingChange -= handler;
            });

        public static IObservable<object> ObserveSupportedFrameRatesChange(
            this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.SupportedFrameRatesChange += handler;
                return () => sourceStartStopChangeRouter.SupportedFrameRatesChange -= handler;
            });

        /// <summary>
        /// Emits CoolingTemp on CoolingTempChange. The next stream reads Temperature on
        /// TemperatureChange, so the two values arrive on separate events.
        /// </summary>
        public static IObservable<double> ObserveTargetTemperatureChange(this TalnezoExControlRouter router) => Observable.Create<double>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).CoolingTemp);
            router.CoolingTempChange += handler;
            return () => router.CoolingTempChange -= handler;
        });
        public static IObservable<double> ObserveTemperatureChange(this TalnezoExControlRouter router) => Observable.Create<double>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(((Fenreria.Interfaces.Talnezo.ITalnezoExControl)sender).Temperature);
            router.TemperatureChange += handler;
            return () => router.TemperatureChange -= handler;
        });

      public static IObservable<object> ObserveTimeChange(this MasterStatisticChangeRouter sourceStartStopChangeRouter) =>
         Observable.Create<object>(obs =>
         {
            var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
            sourceStartStopChangeRouter.TimeChange += handler;
            return () => sourceStartStopChangeRouter.TimeChange -= handler;
         });

      public static IObservable<object> ObserveTotalRecordsChange(
            this PlaybackFileRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.TotalRecordsChange += handler;
                return () => sourceStartStopChangeRouter.TotalRecordsChange -= handler;
            });

      /// <summary>
      /// Four of the six TriggerRouter streams attach to TriggerInChange. Each subscription adds
      /// its own handler, so one raise of that event runs all of them.
      /// </summary>
      public static IObservable<bool> ObserveTriggerInChange(this TriggerRouter router) => Observable.Create<bool>(obs =>
      {
         // Hard cast to ITrigger: a null or foreign sender throws. The range stream below skips
         // such senders instead.
         Fenreria.Interfaces.Events.Void_Object handler = sender =>
            obs.OnNext(((ITrigger)sender).TriggerIn);
         router.TriggerInChange += handler;
         return () => router.TriggerInChange -= handler;
      });

      public static IObservable<double> ObserveTriggerInDelayChange(this TriggerRouter router) => Observable.Create<double>(obs =>
      {
         // Same hard cast as TriggerInChange, so a foreign sender throws here rather than being
         // skipped.
         Fenreria.Interfaces.Events.Void_Object handler = sender =>
            obs.OnNext(((ITrigger)sender).TriggerInDelay);
         // The delay has no event of its own and is read on TriggerInChange. Any trigger-in change
         // re-emits the current delay, even when the delay did not change.
         router.TriggerInChange += handler;
         return () => router.TriggerInChange -= handler;
      });

        /// <summary>
        /// Builds a RangeWithUnits with the three-argument constructor, which has no step. The
        /// exposure range stream uses four arguments.
        /// </summary>
        public static IObservable<RangeWithUnits<double>> ObserveTriggerInDelayRangeChange(this TriggerRouter router) => Observable.Create<RangeWithUnits<double>>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
            {
                // Senders that are not ITrigger are skipped silently, so this stream can stay
                // quiet while TriggerInChange still fires.
                if (sender is not ITrigger trigger)
                    return;

                // GetTriggerInDelayRange fills low, high and units through out parameters. They
                // are passed on in that same order, low, high, units.
                trigger.GetTriggerInDelayRange(out var low, out var high, out var units);
                obs.OnNext(new RangeWithUnits<double>(low, high, units));
            };
            // The range is read again on each TriggerInChange and sent with its units, since the
            // event carries no range of its own.
            router.TriggerInChange += handler;
            return () => router.TriggerInChange -= handler;
        });

      public static IObservable<TriggerPolarity> ObserveTriggerInPolarityChange(this TriggerRouter router) => Observable.Create<TriggerPolarity>(obs =>
      {
         Fenreria.Interfaces.Events.Void_Object handler = sender =>
           obs.OnNext(((ITrigger)sender).TriggerInPolarity);
         // Polarity also rides on TriggerInChange, so subscribers can see repeated values. Add
         // DistinctUntilChanged if only real changes matter.
         router.TriggerInChange += handler;
         return () => router.TriggerInChange -= handler;
      });

      /// <summary>
      /// Support is checked again on every TriggerOutChange. A trigger whose SupportsTriggerOut
      /// turns true later starts producing values from that point on.
      /// </summary>
      public static IObservable<bool> ObserveTriggerOutChange(this TriggerRouter router) => Observable.Create<bool>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
            {
                // Triggers without trigger-out support produce no value at all, rather than a
                // default false.
                if (sender is not ITrigger trigger || !trigger.SupportsTriggerOut)
                    return;
                // TriggerOut is read only after the support check passes, so the property is never
                // read on a trigger that reports no support.
                obs.OnNext(trigger.TriggerOut);
            };

            router.TriggerOutChange += handler;
            return () => router.TriggerOutChange -= handler;
        });

        /// <summary>
        /// Emits TriggerOutDelay as a double on the same TriggerOutChange event as the TriggerOut
        /// stream. A single raise can emit on both streams.
        /// </summary>
        public static IObservable<double> ObserveTriggerOutDelayChange(this TriggerRouter router) => Observable.Create<double>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
            {
                // As with TriggerOut, triggers without trigger-out support emit nothing on this
                // stream.
                if (sender is not ITrigger trigger || !trigger.SupportsTriggerOut)
                    return;
                obs.OnNext(trigger.TriggerOutDelay);
            };

            router.TriggerOutChange += handler;
            return () => router.TriggerOutChange -= handler;
        });

        public static IObservable<object> ObserveUseRealTimeRateChange(
            this PlaybackRateRouter sourceStartStopChangeRouter) =>
            Observable.Create<object>(obs =>
            {
                var handler = new Fenreria.Interfaces.Events.Void_Object(obs.OnNext);
                sourceStartStopChangeRouter.UseRealTimeRateChange += handler;
                return () => sourceStartStopChangeRouter.UseRealTimeRateChange -= handler;
            });

      /// <summary>
      /// VideoTriggerLevel comes through IVideoTrigger as a string. No numeric conversion happens
      /// here.
      /// </summary>
      public static IObservable<string> ObserveVideoTriggerLevelChange(this VideoTriggerRouter router) => Observable.Create<string>(obs =>
      {
         Fenreria.Interfaces.Events.Void_Object handler = sender =>
           obs.OnNext(((IVideoTrigger)sender).VideoTriggerLevel);
         router.VideoTriggerChange += handler;
         return () => router.VideoTriggerChange -= handler;
      });

        /// <summary>
        /// Emits Blacklevel as an int from IEGB. The four EGBRouter streams each attach to a
        /// separate event.
        /// </summary>
        public static IObservable<int> ObserveBlackLevelChange(this EGBRouter router) => Observable.Create<int>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(((IEGB)sender).Blacklevel);
            router.BlacklevelChange += handler;
            return () => router.BlacklevelChange -= handler;
        });

        public static IObservable<double> ObserveExposureChange(this EGBRouter router) => Observable.Create<double>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(((IEGB)sender).Exposure);
            router.ExposureChange += handler;
            return () => router.ExposureChange -= handler;
        });

        /// <summary>
        /// Uses the four-argument RangeWithUnits constructor, including step. The sender is
        /// hard-cast to IEGB, so a foreign sender throws rather than being skipped as in the
        /// trigger range stream.
        /// </summary>
        public static IObservable<RangeWithUnits<double>> ObserveExposureRangeChange(this EGBRouter router) => Observable.Create<RangeWithUnits<double>>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
            {
                ((IEGB)sender).GetExposureRange(out double low, out double high, out double step, out string units);

                // Values go in as low, high, step, units, the same order the out parameters were
                // filled.
                var ret = new RangeWithUnits<double>(low, high, step, units);

                obs.OnNext(ret);
            };
            // Exposure range has its own event. The trigger-in delay range, by contrast, is read
            // on TriggerInChange.
            router.ExposureRangeChange += handler;
            return () => router.ExposureRangeChange -= handler;
        });

      public static IObservable<double> ObserveGainChange(this EGBRouter router) => Observable.Create<double>(obs =>
      {
         Fenreria.Interfaces.Events.Void_Object handler = sender => obs.OnNext(((IEGB)sender).Gain);
         router.GainChange += handler;
         return () => router.GainChange -= handler;
      });

      /// <summary>
      /// Emits Unit on every StateChange and ignores the sender. System.Reactive.Unit is the same
      /// Unit type used elsewhere here, written out in full.
      /// </summary>
      public static IObservable<Unit> ObserveStateChange(this TranslatedResultStateChangeRouter router) => Observable.Create<Unit>(obs =>
      {
         Fenreria.Interfaces.Events.Void_Object handler =
            sender => obs.OnNext(System.Reactive.Unit.Default);
         router.StateChange += handler;
         return () => router.StateChange -= handler;
      });

        /// <summary>
        /// Uses as with ?., so a sender that is not IPowerMeterEnumerator2 emits a null list
        /// instead of throwing. Subscribers must check for null before enumerating.
        /// </summary>
        public static IObservable<IReadOnlyList<IPMInfo>> ObservePowerMetersEnumerated(
            this PowerMeterEnumeratorChangeRouter router) =>
            Observable.Create<IReadOnlyList<IPMInfo>>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler = sender =>
                    obs.OnNext((sender as IPowerMeterEnumerator2)?.LastEnumeratedPowerMeters);
                router.PowerMetersEnumerated += handler;
                return () => router.PowerMetersEnumerated -= handler;
            });

        /// <summary>
        /// Example: if powerMeter.Channel converts to 2, the element at index 2 of
        /// PowerMeterInfo.ChannelInfo is sent. The index is used as given, with no range check in
        /// this code.
        /// </summary>
        public static IObservable<IChannelInfo> ObserveChannelChange(this PowerMeterChannelChangeRouter router) =>
            Observable.Create<IChannelInfo>(obs =>
            {
                Fenreria.Interfaces.Events.Void_Object handler = sender =>
                {
                    // Starting at null lets every path through the handler still emit exactly one
                    // element per ChannelChanged.
                    IChannelInfo? channelInfo = null;
                    // The sender may be either the power meter itself or the select/connect object
                    // that holds the selected meter. Any other sender yields a null channel.
                    var powerMeter = sender as IPowerMeter ?? (sender as IPowerMeterSelectConnect)?.SelectedPowerMeter;
                    if (powerMeter is not null)
                        channelInfo = powerMeter.PowerMeterInfo.ChannelInfo[(int)powerMeter.Channel];
                    // A null is emitted when no power meter could be found, so subscribers must
                    // handle a null IChannelInfo.
                    obs.OnNext(channelInfo);
                };
                router.ChannelChanged += handler;
                return () => router.ChannelChanged -= handler;
            });

        /// <summary>
        /// Emits Unit on PMChanging. It pairs with ObserveChanged, which carries
        /// SelectedPowerMeterInfo on PMChanged.
        /// </summary>
        public static IObservable<Unit> ObserveChanging(this PowerMeterChangeRouter router) => Observable.Create<Unit>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext(Unit.Default);
            router.PMChanging += handler;
            return () => router.PMChanging -= handler;
        });

        /// <summary>
        /// A foreign sender, or a null SelectedPowerMeterInfo, emits null rather than throwing.
        /// </summary>
        public static IObservable<IPMInfo> ObserveChanged(this PowerMeterChangeRouter router) => Observable.Create<IPMInfo>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext((sender as IPowerMeterSelectConnect)?.SelectedPowerMeterInfo);
            router.PMChanged += handler;
            return () => router.PMChanged -= handler;
        });

        /// <summary>
        /// Emits WaveLength through IPowerMeterConfig, and null for senders of other types.
        /// ObserveRangeChange below has the same shape on RangeChanged.
        /// </summary>
        public static IObservable<string> ObserveWavelengthChange(this PowerMeterChangeRouter router) => Observable.Create<string>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext((sender as IPowerMeterConfig)?.WaveLength);
            router.WaveLengthChanged += handler;
            return () => router.WaveLengthChanged -= handler;
        });

        /// <summary>
        /// Range is read as a string from IPowerMeterConfig. Unlike the trigger and exposure range
        /// streams, no low or high values are extracted.
        /// </summary>
        public static IObservable<string> ObserveRangeChange(this PowerMeterChangeRouter router) => Observable.Create<string>(obs =>
        {
            Fenreria.Interfaces.Events.Void_Object handler = sender =>
                obs.OnNext((sender as IPowerMeterConfig)?.Range);
            router.RangeChanged += handler;
            return () => router.RangeChanged -= handler;
        });
    }
}
