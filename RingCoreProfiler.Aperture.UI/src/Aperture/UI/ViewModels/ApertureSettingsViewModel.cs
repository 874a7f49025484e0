/*
 * Keeps the ring and core aperture dimensions in step with eight bindable properties, both ways.
 * One ApertureChangeRouter is registered with both apertures, and its DimensionsChange event runs
 * DimensionsChanged. That handler copies model values into the properties while a flag is set. The
 * Sync pipelines push user edits back to the matching aperture and skip changes made under that
 * flag. IsEnabled tracks the inverse of the auto-aperture setting through a second router, and the
 * constructor calls EventRefresh on both apertures after all of this is wired.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using RingCoreProfiler.ResultEngine;
using RingCoreProfiler.Shared.Routers;
using RingCoreProfiler.Shared;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;

namespace RingCoreProfiler.Aperture.UI.ViewModels;

public class ApertureSettingsViewModel : ViewModelBase
{
    private readonly IRingAperture _ringAperture;
    private readonly ICoreAperture _coreAperture;
    private readonly RingCoreProfiler.Interfaces.ResultEngine.IRingCoreApertureSettings _apertureSettings;
    private double _ringCenterX;
    private double _ringCenterY;
    private double _ringHeight;
    private double _ringWidth;
    private double _coreCenterX;
    private double _coreCenterY;
    private double _coreHeight;
    private double _coreWidth;
    private bool _isEnabled;
    /// <summary>
    /// True only while DimensionsChanged copies model values in, so the property changes it causes
    /// are not written back to the apertures.
    /// </summary>
    private bool _updatingDimensionsFromCore;
    private RingCoreApertureSettingChangeRouter _router;


    public ApertureSettingsViewModel(IRingAperture ringAperture, ICoreAperture coreAperture, RingCoreProfiler.Interfaces.ResultEngine.IRingCoreApertureSettings apertureSettings)
    {
        _ringAperture = ringAperture ?? throw new InvalidOperationException("ApertureSettingsViewModel received null for IRingAperture");
        _coreAperture = coreAperture ?? throw new InvalidOperationException("ApertureSettingsViewModel received null for ICoreAperture");
        _apertureSettings = apertureSettings ?? throw new InvalidOperationException("ApertureSettingsViewModel received null for IRingCoreApertureSettings");

        // A single router serves both apertures; DimensionsChanged tells the sources apart by the
        // sender's type.
        var apertureRouter = new ApertureChangeRouter();
        // Failing to register either callback aborts construction with an exception.
        if (! _ringAperture.AddCallback(apertureRouter))
        {
            throw new InvalidOperationException("ApertureSettingsViewModel is unable to add callback for IRingAperture");
        }

        if (!_coreAperture.AddCallback(apertureRouter))
        { 
            throw new InvalidOperationException("ApertureSettingsViewModel is unable to add callback for ICoreAperture");
        }

        // Attached before the EventRefresh calls at the end of the constructor, which are given
        // this same router.
        apertureRouter.DimensionsChange += DimensionsChanged;

        _router = new RingCoreApertureSettingChangeRouter();
        _apertureSettings.AddCallback(_router);

        // StartWith emits the current AutoEnabled value at once; manual fields are enabled only
        // when auto mode is off, so AutoEnabled true gives IsEnabled false.
        _router.ObserveAutoEnabledChange().StartWith(_apertureSettings.AutoEnabled).Subscribe(x =>
        {
            IsEnabled = !x;
        });

        // Each subscription is registered through AddDisposable.
        AddDisposable(this.Sync(vm => vm.RingCenterX, v => _ringAperture.CenterX = v));  
        AddDisposable(this.Sync(vm => vm.RingCenterY, v => _ringAperture.CenterY = v));  
        AddDisposable(this.Sync(vm => vm.RingHeight,  v => _ringAperture.Height  = v));  
        AddDisposable(this.Sync(vm => vm.RingWidth,   v => _ringAperture.Width   = v));  

        AddDisposable(this.Sync(vm => vm.CoreCenterX, v => _coreAperture.CenterX = v));  
        AddDisposable(this.Sync(vm => vm.CoreCenterY, v => _coreAperture.CenterY = v));  
        AddDisposable(this.Sync(vm => vm.CoreHeight,  v => _coreAperture.Height  = v));  
        AddDisposable(this.Sync(vm => vm.CoreWidth,   v => _coreAperture.Width   = v));

        _ringAperture.EventRefresh(apertureRouter);
        _coreAperture.EventRefresh(apertureRouter);
    }

    /// <summary>
    /// Emits each property value that differs from the previous one. The flag check sits before
    /// ObserveOnTaskScheduler, so it runs at the moment of the change, while DimensionsChanged
    /// still holds the flag. After the scheduler hop it could read the flag once it has been reset
    /// and echo model values back.
    /// </summary>
    private IDisposable Sync<T>(Expression<Func<ApertureSettingsViewModel, T>> vmProperty, Action<T> pushToModel)
    {
        return this.WhenAnyValue(vmProperty)
            .DistinctUntilChanged()
            .Where(_ => !_updatingDimensionsFromCore)
            .ObserveOnTaskScheduler()
            .Subscribe(pushToModel);
    }

    /// <summary>
    /// Copies the four values of whichever aperture raised the event; the two type checks are
    /// independent, so a sender implementing both interfaces refreshes all eight properties.
    /// </summary>
    private void DimensionsChanged(object sender)
    {
        _updatingDimensionsFromCore = true;

        if (sender is ICoreAperture c)
        {
            CoreCenterX = c.CenterX;
            CoreCenterY = c.CenterY;
            CoreHeight = c.Height;
            CoreWidth = c.Width;
        }

        if (sender is IRingAperture r)
        {
            RingCenterX = r.CenterX;
            RingCenterY = r.CenterY;
            RingHeight = r.Height;
            RingWidth = r.Width;
        }

        _updatingDimensionsFromCore = false;
    }

    /// <summary>
    /// Set from the auto-enabled subscription in the constructor as the inverse of AutoEnabled.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.UpdateProperty(ref _isEnabled, value);
    }

    public double RingCenterX
    {
        get => _ringCenterX;
        set
        {
            // An unchanged value returns before UpdateProperty; the same guard appears in every
            // dimension setter.
            if(_ringCenterX == value) return;
            this.UpdateProperty(ref _ringCenterX, value);
        }
    }

    public double RingCenterY
    {
        get => _ringCenterY;
        set
        {
            if(_ringCenterY == value) return;
            this.UpdateProperty(ref _ringCenterY, value);
        }
    }

    public double RingHeight
    {
        get => _ringHeight;
        set
        {
            if (_ringHeight == value) return;
            this.UpdateProperty(ref _ringHeight, value);
        }
    }

    public double RingWidth
    {
        get => _ringWidth;
        set
        {
            if(_ringWidth == value) return;
            this.UpdateProperty(ref _ringWidth, value);
        }
    }

    public double CoreCenterX
    {
        get => _coreCenterX;
        set
        {
            if (_coreCenterX == value) return;
            this.UpdateProperty(ref _coreCenterX, value);
        }
    }

    public double CoreCenterY
    {
        get => _coreCenterY;
        set
        {
            if (_coreCenterY == value) return;
            this.UpdateProperty(ref _coreCenterY, value);
        }
    }

    public double CoreHeight
    {
        get => _coreHeight;
        set
        {
            if (_coreHeight == value) return;
            this.UpdateProperty(ref _coreHeight, value);
        }
    }

    public double CoreWidth
    {
        get => _coreWidth;
        set
        {
            if (_coreWidth == value) return;
            this.UpdateProperty(ref _coreWidth, value);
        }
    }
}
