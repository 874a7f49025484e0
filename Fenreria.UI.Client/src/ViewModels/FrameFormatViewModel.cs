/*
 * Presents the frame formats and bit depths a controller supports as selectable options, and keeps
 * the selection in step with the controller in both directions. The option lists are built once in
 * the constructor, and controller change events update the selected items. User changes to a
 * selection are debounced and sent back to the controller unless they already match its current
 * values. Format names are comma-separated strings, parsed both to match the controller's current
 * format and to build display names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Fenreria.Interfaces;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.UI.ViewModels;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;

namespace Fenreria.UI.Client.ViewModels;

public class FrameFormatViewModel : ViewModelBase
{
    private readonly IFrameFormatController _controller;
    /// <summary>
    /// Source for _frameFormatItems; it is cleared and refilled in UpdateSupportedFormats.
    /// </summary>
    private readonly SourceList<FrameFormatItemViewModel> _frameFormats = new();
    private readonly ReadOnlyObservableCollection<FrameFormatItemViewModel> _frameFormatItems;
    private OptionDescriptor<string> _selectedFormat;
    private OptionDescriptor<int> _selectedBitsPerPixel;

    public FrameFormatViewModel(IFrameFormatController controller)
    {
        _controller = controller ?? throw new ArgumentNullException(nameof(controller));

        // The binding is set up before UpdateSupportedFormats fills the source list, so
        // _frameFormatItems already holds the items when UpdateCurrentFormat searches it.
        _frameFormats.Connect()
            .Bind(out _frameFormatItems)
            .Subscribe()
            .DisposeWith(this);

        // Formats and bit depths are loaded before the subscriptions below, so the first values
        // pushed by StartWith find populated option lists.
        UpdateSupportedFormats();
        UpdateSupportedBitDepth();

        _controller.FormatChange
            .StartWith(_controller.CurrentFormat)
            .Subscribe(_ => UpdateCurrentFormat())
            .DisposeWith(this);

        // First has no fallback, so the controller's bit depth must be one of
        // SupportedBitsPerPixel or this throws.
        _controller.BitsPerPixelChange.StartWith(_controller.CurrentBitsPerPixel).Subscribe(bpp =>
        {
            SelectedBitsPerPixel = SupportedBitsPerPixel.First(x => x.Option == bpp);
            NotifyOfPropertyChange(() => SelectedBitsPerPixel);
        }).DisposeWith(this);

        // Forwards a user's format choice to the controller. The second Where drops a choice whose
        // name equals the seven-field name of the controller's current format, so a selection made
        // to mirror the controller is not sent back when its name has that form.
        this.WhenAnyValue(x => x.SelectedFormat)
            .Where(format => format != null)
            .DebounceUserInput()
            .Where(format => format.Option != GetCurrentFormatName(_controller.CurrentFormat))
            .ObserveOnTaskScheduler()
            .Subscribe(async format => await _controller.SetFrameFormat(format.Option))
            .DisposeWith(this);

        // Same round trip for bit depth, compared directly as integers, so a value set from
        // BitsPerPixelChange is not resent.
        this.WhenAnyValue(x => x.SelectedBitsPerPixel)
            .DebounceUserInput()
            .Where(bpp => bpp.Option != _controller.CurrentBitsPerPixel)
            .ObserveOnTaskScheduler()
            .Subscribe(async bpp => await _controller.SetBitsPerPixel(bpp.Option))
            .DisposeWith(this);
    }

    public IReadOnlyList<OptionDescriptor<string>> SupportedFormats { get; private set; }
    public IList<OptionDescriptor<int>>            SupportedBitsPerPixel { get; private set; }

    public OptionDescriptor<string> SelectedFormat
    {
        get => _selectedFormat;
        set => UpdateProperty(ref _selectedFormat, value);
    }

    public OptionDescriptor<int> SelectedBitsPerPixel
    {
        get => _selectedBitsPerPixel;
        set => UpdateProperty(ref _selectedBitsPerPixel, value);
    }

    private void UpdateSupportedBitDepth()
    {
        var supported = _controller.SupportedBitsPerPixel;

        // Each depth becomes an option labelled with its own number, so 12 is shown as "12".
        SupportedBitsPerPixel = new List<OptionDescriptor<int>>(
            supported.Select(l => new OptionDescriptor<int>(l, l.ToString())));
    }

    private void UpdateSupportedFormats()
    {
        var supported = _controller.SupportedFormats;
        // Each supported name is wrapped with its detailed display name. The same items feed both
        // SupportedFormats and the bound collection, so the two lists keep the same order.
        var formatItems = supported.Select(f => 
            new FrameFormatItemViewModel(f, GetDetailedDisplayName(f))).ToList();
        
        SupportedFormats = new List<OptionDescriptor<string>>(
            formatItems.Select(l => new OptionDescriptor<string>(l.FormatName, l.DisplayName)));

        _frameFormats.Edit(list =>
        {
            list.Clear();
            list.AddRange(formatItems);
        });

        // Reselects the current format, since the lists were just replaced.
        UpdateCurrentFormat();
    }


    private void UpdateCurrentFormat()
    {
        var supportedFormat = _controller.CurrentFormat;

        if (supportedFormat == null)
        {
            return;
        }

        // Matching parses each item name rather than comparing strings, so a name and the
        // controller's format need not have the same number of fields.
        var matchingItem = _frameFormatItems.FirstOrDefault(f => FrameFormatsEqual(f.FormatName, _controller.CurrentFormat));

        if (matchingItem != null)
        {
            SelectedFormat = SupportedFormats.FirstOrDefault(x => x.Option == matchingItem.FormatName);
        }
        else if (SelectedFormat == null && SupportedFormats != null)
        {
            // With no matching item and nothing selected yet, the first supported format is
            // chosen; an existing selection is left alone.
            SelectedFormat = SupportedFormats[0];
        }
    }


    private bool FrameFormatsEqual(string format, IRawFrameFormat rawFormat)
    {
        if (string.IsNullOrEmpty(format) || rawFormat == null)
            return false;

        // The first five fields are compared (width, height, offsets, X binning), plus Y binning
        // and binning type when the name has them (a sixth field that is no number, as in
        // "2064,1544,0,0,1,Binning", is a binning type and is not compared).
        var parts = format.Split(',');
        // Fewer than five fields can never match, so "2064,1544" returns false.
        if (parts.Length < 5)
            return false;

        if (!int.TryParse(parts[0], out var width) || width != rawFormat.Width)
            return false;
        if (!int.TryParse(parts[1], out var height) || height != rawFormat.Height)
            return false;
        if (!int.TryParse(parts[2], out var offsetX) || offsetX != rawFormat.OffsetX)
            return false;
        if (!int.TryParse(parts[3], out var offsetY) || offsetY != rawFormat.OffsetY)
            return false;
        if (!int.TryParse(parts[4], out var binningX) || binningX != rawFormat.BinningX)
            return false;
        // A non-numeric sixth field skips the Y binning check instead of failing it.
        if (parts.Length > 5 && int.TryParse(parts[5], out var binningY) && binningY != rawFormat.BinningY)
            return false;
        // The seventh field is compared as text with BinningType's string form.
        if (parts.Length > 6 && parts[6] != $"{rawFormat.BinningType}")
            return false;

        return true;
    }

    // this is used for finding current format, so we don't want to show the detailed display name
    private string GetCurrentFormatName(IRawFrameFormat format)
    {
        if (format == null)
        {
            return string.Empty;
        }

        // Produces seven comma-separated fields, such as 2064,1544,0,0,2,2 followed by the binning
        // type's text.
        return $"{format.Width},{format.Height},{format.OffsetX},{format.OffsetY},{format.BinningX},{format.BinningY},{format.BinningType}";
    }

    private string GetSimpleDisplayName(IRawFrameFormat format)
    {
        return $"{format.Width} x {format.Height}";
    }

    private string GetDetailedDisplayName(string formatName)
    {
        // Names with fewer than two fields are shown unchanged.
        var parts = formatName.Split(',');
        if (parts.Length < 2)
            return formatName;

        var width = parts[0];
        var height = parts[1];

        if (parts.Length >= 6)
        {
            var binningX = parts[4];
            var binningY = parts[5];

            // Binning is shown only when the X binning text contains no '1'. For example,
            // "2064,1544,0,0,2,2" gives "2064 x 1544 2x2", while "2064,1544,0,0,1,1", or any name
            // with fewer than six fields, gets the plain "2064 x 1544" form.
            if (!binningX.Contains("1"))
            {
                var binning = $"{binningX}x{binningY}";
                return $"{width} x {height} {binning}";
            }
        }
        
        return $"{width} x {height}";
    }
}
