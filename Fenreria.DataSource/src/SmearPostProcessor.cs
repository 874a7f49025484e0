/*
 * Applies smear correction to frames by subtracting a row or column line fit that it looks up from
 * the data source trunk. Turning On on or off attaches this instance to the core processor or
 * detaches it, so the processor calls PostProcess only while correction is enabled. Direction
 * picks the fit: horizontal always runs, while vertical runs only on frames whose calibration is
 * done. Each frame that carries metadata is marked with whether correction was done and, if so, in
 * which direction. On and Direction are saved and restored through a two-entry state dictionary.
 */
namespace Fenreria.DataSource;

using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

/// <summary>
/// Frame post-processor that subtracts a row or column line fit; it registers itself with the core
/// processor only while on.
/// </summary>
public class SmearPostProcessor : IPostProcessor, ISmearCorrection
{
    private readonly ISupportGetInterfaceX _dsTrunk;

    private readonly IProcessor _processor;

    private readonly ServerChangeCollection<ISmearCorrectionChange> _callbacks = new ServerChangeCollection<ISmearCorrectionChange>();

    private ILineFit _lineFit;

    private bool _on;

    private SmearCorrectionDirection _direction;

    public SmearPostProcessor(ISupportGetInterfaceX dsTrunk)
    {
        _dsTrunk = dsTrunk;
        if(_dsTrunk is null)
        {
            throw new ArgumentNullException($"{nameof(dsTrunk)}");
        }

        // The processor is found by its interface name on the trunk; a missing entry or one that
        // is not an IProcessor both give null and stop construction.
        _processor = _dsTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor;
        if(_processor is null)
        {
            throw new InvalidOperationException("SmearPostProcessor was unable to find the core processor");
        }

        // Setting Direction here resolves the row fit, so a constructed instance always holds a
        // non-null _lineFit; if the fit is missing, the constructor throws.
        Direction = SmearCorrectionDirection.Horizontal;
    }

    public void PostProcess(ref IFrame f)
    {
        if(!On)
        {
            return;
        }

        // multi-frame status
        if(f is IFrameMetadata && ((IFrameMetadata)f).GetMetadata<MultiTapStatus>(FrameMetadataKeys.Multitap) ==
           MultiTapStatus.Multitap)
        {
            // Multitap frames get no fit at all; they are only marked NotDone and returned
            // unchanged.
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrected,
                                                ProcessingStatus.NotDone);
            }

            return;
        }

        // horizontal processing
        if(_direction == SmearCorrectionDirection.Horizontal)
        {
            // process
            _lineFit.ProcessFrame(f);
            // The fit runs on every frame, but the result can only be recorded on frames that also
            // implement IFrameMetadata.
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrected,
                                                ProcessingStatus.Done);
            }

            // record
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrectedDirection,
                                                SmearCorrectionDirection.Horizontal);
            }
        }
        // vertical processing
        else if(f.Ultracaled == ProcessingStatus.Done)
        {
            // process
            _lineFit.ProcessFrame(f);
            // This branch is reached only when the direction is vertical and the frame's
            // Ultracaled status is Done.
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrected,
                                                ProcessingStatus.Done);
            }

            // record
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrectedDirection,
                                                SmearCorrectionDirection.Vertical);
            }
        }
        else
        {
            // A vertical request on a frame that is not yet calibrated leaves the pixels untouched
            // and records NotDone.
            if(f is IFrameMetadata)
            {
                ((IFrameMetadata)f).SetMetadata(FrameMetadataKeys.SmearCorrected,
                                                ProcessingStatus.NotDone);
            }
        }
    }

    public bool On
    {
        get => _on;
        set
        {
            // Writing the current value does nothing, so repeated writes neither re-register with
            // the processor nor notify subscribers again.
            if(value == _on)
            {
                return;
            }

            // Hooking into or unhooking from the processor here means PostProcess is only called
            // while correction is on.
            _processor.PostProcessor = value ? this : null;
            _on = value;
            // _on is updated before notifying, so a subscriber that reads On during the callback
            // sees the new value.
            _callbacks.CallAll(cb => cb.NotifyEnabled(this, _on));
        }
    }

    public SmearCorrectionDirection Direction
    {
        get => _direction;
        set
        {
            _direction = value;
            // Vertical uses the column fit, horizontal the row fit; a missing fit throws and
            // leaves _direction already changed.
            _lineFit = _dsTrunk.GetInterfaceX(_direction == SmearCorrectionDirection.Vertical
                                                  ? DataSourceInterfaces.VERTICAL_LINE_FIT.ToString()
                                                  : DataSourceInterfaces.HORIZONTAL_LINE_FIT.ToString()) as ILineFit;
            if(_lineFit is null)
            {
                throw new InvalidOperationException("SmearPostProcessor was unable to find the line fit");
            }
        }
    }

    public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ISmearCorrectionChange);

    public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ISmearCorrectionChange);

    /// <summary>
    /// Only the enabled state is sent; subscribers get nothing about direction here.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
        if(callback is ISmearCorrectionChange cb)
        {
            cb.NotifyEnabled(this, On);
        }
    }

    // IPersistent interface implementation
    public IPersistentStateDictionary GetState()
    {
        // Builds a new dictionary on each call from the live On and Direction values.
        var map = new PersistentStateDictionary()
        {
            [SmearPostProcessorState.SMEAR_CORRECTION_ENABLED.ToString()] = On,
            [SmearPostProcessorState.SMEAR_CORRECTION_DIRECTION.ToString()] = Direction,
        };

        return map;
    }

    public void SetState(IPersistentStateDictionary nodes)
    {
        // A null state leaves the current settings as they are.
        if(nodes is null)
        {
            return;
        }

        // Enabled is applied before direction and goes through the On property, so the processor
        // hook and the subscriber notification follow the restored value.
        nodes.TryApplyValue<bool>(SmearPostProcessorState.SMEAR_CORRECTION_ENABLED.ToString(),
                                  enabled => On = enabled);
        // A missing direction entry falls back to horizontal.
        nodes.TryApplyValue<SmearCorrectionDirection>(
            SmearPostProcessorState.SMEAR_CORRECTION_DIRECTION.ToString(),
            direction => Direction = direction,
            SmearCorrectionDirection.Horizontal);
    }
}
