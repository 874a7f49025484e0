/*
 * Binds auto-aperture on/off, mode choice and gamma two ways between bindable properties and the
 * settings objects. Model changes arrive from a router, turned into observables by the extension
 * class below and seeded through StartWith. UI changes are written back only when they differ from
 * the model, which ends echo loops. Gamma flows in from SettingChanged events and goes out with
 * the event suppressed.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Results;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared.Routers;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using RCProgrammableSettings = RingCoreProfiler.Shared.RCProgrammableSettings;

namespace RingCoreProfiler.Aperture.UI.ViewModels;

public class AutoRingCoreApertureViewModel : ViewModelBase, IDisposable
{
    private readonly IRingCoreApertureSettings _apertureSettings;
    private readonly RingCoreApertureSettingChangeRouter _router;
    private bool _isAutoApertureEnabled;
    private OptionDescriptor<AutoApertureMode>? _selectedMode;
    private double _gamma;

    public AutoRingCoreApertureViewModel(IRingCoreApertureSettings ringCoreApertureSettings, IProgrammableSettingsContainer settings)
    {
        _apertureSettings = ringCoreApertureSettings ?? throw new ArgumentNullException(nameof(ringCoreApertureSettings));
        _router = new RingCoreApertureSettingChangeRouter();

        if (settings == null) throw new ArgumentNullException(nameof(settings));

        // FromEventPattern attaches to SettingChanged only when the gamma pipeline below
        // subscribes, and detaches when that subscription is disposed.
        var gammaChange = Observable
            .FromEventPattern<CalculationSettingChangeEventArgs>(
                h => settings.SettingChanged += h,
                h => settings.SettingChanged -= h)
            .Select(args => args.EventArgs);

        if (_apertureSettings is not ISupportServerChange cb)
            throw new ArgumentException($"{nameof(ringCoreApertureSettings)} must implement ISupportServerChange", nameof(ringCoreApertureSettings));

        if (!cb.AddCallback(_router))
            throw new InvalidOperationException("Failed to register callback with aperture settings");

        // Order matters: index 0, Minima, is both the initial selection and the fallback for a
        // mode missing from this list.
        AutoApertureModes = new List<OptionDescriptor<AutoApertureMode>>
        {
            new(AutoApertureMode.Minima, "Minima", "Place Core Aperture along the minima between the ring and core beam."),
            new(AutoApertureMode.Curvature, "Curvature", "Place Core Aperture by change in steepness at the base of the core beam. Use if a minima can't be found")
        };

        SelectedApertureMode = AutoApertureModes[0];

        //model change updates gui
        _router.ObserveAutoEnabledChange()
            .StartWith(_apertureSettings.AutoEnabled)
            .Subscribe(x => IsAutoApertureEnabled = x);

        // Comparing with the model drops echoes: when the router sets IsAutoApertureEnabled from
        // the model, the value equals AutoEnabled and is not written back.
        this.WhenAnyValue(x => x.IsAutoApertureEnabled)
            .Where(x => x != _apertureSettings.AutoEnabled)
            .Subscribe(x => _apertureSettings.AutoEnabled = x);
        
        //model change updates gui
        _router.ObserveModeChange()
            .StartWith(_apertureSettings.Mode)
            .Subscribe(mode => SelectedApertureMode = AutoApertureModes.FirstOrDefault(x => x.Option == mode) ?? AutoApertureModes[0]);
        
        //gui changes update model
        this.WhenAnyValue(x => x.SelectedApertureMode)
            .Where(x => x != null && x.Option != _apertureSettings.Mode)
            .Subscribe(x => _apertureSettings.Mode = x!.Option);


        // Only ApertureGamma changes pass; the unboxing cast throws if the value isn't a boxed
        // double. Values within 0.1 of the current Gamma are dropped: with Gamma 1.0, 1.05 is
        // ignored and 1.2 is applied. DisposeWith ties the subscription to this view model.
        gammaChange
            .Where(s => s.Key == RCProgrammableSettings.ApertureGamma)
            .Select(s => (double) s.Value!)
            .StartWith(settings.GetSettingValue<double>(RCProgrammableSettings.ApertureGamma))
            .Where(v => Math.Abs(Gamma - v) >= 0.1)
            .Subscribe(v => Gamma = v)
            .DisposeWith(this);

        // Written with its event suppressed so the write does not come back through SettingChanged.
        this.WhenAnyValue(x => x.Gamma)
            .ObserveOnTaskScheduler()
            .Subscribe(_ => settings.ChangeSettingValue(RCProgrammableSettings.ApertureGamma, Gamma, suppressEvent: true));
        

        // Called after every subscription above exists, with the same router used for them.
        cb.EventRefresh(_router);
    }

    public IReadOnlyList<OptionDescriptor<AutoApertureMode>> AutoApertureModes { get;  }
    public bool IsAutoApertureEnabled
    {
        get => _isAutoApertureEnabled;
        set => this.UpdateProperty(ref _isAutoApertureEnabled, value);
    }

    public double Gamma
    {
        get => _gamma;
        set => this.UpdateProperty(ref _gamma, value);
    }


    public OptionDescriptor<AutoApertureMode>? SelectedApertureMode
    {
        get => _selectedMode;  
        set => this.UpdateProperty(ref _selectedMode, value);
    }

    public void Dispose()
    {
        if (_apertureSettings is ISupportServerChange cb)
            cb.RemoveCallback(_router);
    }
}

public static class RingCoreApertureSettingChangeRouterExtensions
{
    /// <summary>
    /// Each subscriber attaches its own handler to the router event and detaches it on disposal;
    /// the handler reads AutoEnabled from the sender, which must be an IRingCoreApertureSettings or
    /// the cast throws.
    /// </summary>
    public static IObservable<bool> ObserveAutoEnabledChange(this RingCoreApertureSettingChangeRouter router)
    {
        return Observable.Create<bool>(obs =>
        {
            void Handler(object sender) => 
                obs.OnNext(((IRingCoreApertureSettings)sender).AutoEnabled);

            router.AutoEnabledChange += Handler;
            return () => router.AutoEnabledChange -= Handler;
        });
    }

    public static IObservable<AutoApertureMode> ObserveModeChange(this RingCoreApertureSettingChangeRouter router)
    {
        return Observable.Create<AutoApertureMode>(obs =>
        {
            void Handler(object sender) => 
                obs.OnNext(((IRingCoreApertureSettings)sender).Mode);

            router.ModeChange += Handler;
            return () => router.ModeChange -= Handler;
        });
    }
}
