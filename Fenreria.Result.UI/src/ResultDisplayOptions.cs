using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// Told when a result's display options change; the sender is the options.
    /// </summary>
    public interface IResultDisplayOptionsChange : IServerChange, IUniqueKey
    {
        void DigitsChanged(object sender);

        void FontSizeChanged(object sender);

        void FontColorChanged(object sender);

        void FormatChanged(object sender);

        void ScientificNotationChanged(object sender);
    }

    /// <summary>
    /// How a result is shown (the results window's, each result's and each floating result's
    /// options): its digits, notation and format, its font's size and colour. The format follows
    /// the digits and notation (N3, E3, or P3 for a percentage), unless it is set itself, as a
    /// translated result hands its own on.
    /// </summary>
    public class ResultDisplayOptions : IResultDisplayOptions, ISupportServerChange, IPersistent, INotifyPropertyChanged
    {
        /// <summary>
        /// The member names are the keys of the persisted state, so renaming one leaves that option
        /// unread in state saved before.
        /// </summary>
        private enum ResultDisplayOptionsStateNames
        {
            Digits,
            ScientificNotation,
            FontSize,
            FontColor,
            Format,
            FormatType,
            DateTimeFormat
        }

        private readonly ServerChangeCollection<IResultDisplayOptionsChange> _callbacks = new ServerChangeCollection<IResultDisplayOptionsChange>();
        private int _digits = 3;
        private bool _scientificNotation;
        private int _fontSize = 12;
        private Color _fontColor = Colors.Black;
        /// <summary>
        /// Null until it is set, or until digits, notation or format type change; readers supply
        /// their own fallback.
        /// </summary>
        private string _format;
        private DisplayFormatType _formatType;

        public string DateTimeFormat { get; set; } = "G";

        public bool IsFormatOptionsVisible { get; set; } = true;

        public int Digits
        {
            get => _digits;
            set
            {
                if (Set(ref _digits, value))
                {
                    _callbacks.CallAll(cb => cb.DigitsChanged(this));
                    // Listeners hear of the new digits before Format is derived again;
                    // FormatChanged follows only if the derived string differs from the current
                    // one.
                    Format = FormatOf(_digits, _scientificNotation, _formatType);
                }
            }
        }

        public bool ScientificNotation
        {
            get => _scientificNotation;
            set
            {
                if (Set(ref _scientificNotation, value))
                {
                    _callbacks.CallAll(cb => cb.ScientificNotationChanged(this));
                    Format = FormatOf(_digits, _scientificNotation, _formatType);
                }
            }
        }

        public DisplayFormatType FormatType
        {
            get => _formatType;
            set
            {
                if (Set(ref _formatType, value))
                {
                    // FormatType has no callback of its own; listeners hear of it only through
                    // FormatChanged.
                    Format = FormatOf(_digits, _scientificNotation, _formatType);
                }
            }
        }

        public int FontSize
        {
            get => _fontSize;
            set
            {
                if (Set(ref _fontSize, value))
                {
                    _callbacks.CallAll(cb => cb.FontSizeChanged(this));
                }
            }
        }

        public Color FontColor
        {
            get => _fontColor;
            set
            {
                if (Set(ref _fontColor, value))
                {
                    _callbacks.CallAll(cb => cb.FontColorChanged(this));
                }
            }
        }

        public string Format
        {
            get => _format;
            set
            {
                if (Set(ref _format, value))
                {
                    _callbacks.CallAll(cb => cb.FormatChanged(this));
                }
            }
        }

        /// <summary>
        /// Percent wins over notation: 4 digits with scientific notation gives "E4", and "P4" once
        /// the type is percent.
        /// </summary>
        private static string FormatOf(int digits, bool scientificNotation, DisplayFormatType formatType) =>
            (formatType == DisplayFormatType.percent ? "P" : scientificNotation ? "E" : "N") + digits;

        /// <summary>
        /// Digits, notation and type each derive Format again, so Format is copied last to end with
        /// the source's own. DateTimeFormat and IsFormatOptionsVisible raise no callback.
        /// </summary>
        public void CopyFrom(IResultDisplayOptions displayOptions)
        {
            DateTimeFormat = displayOptions.DateTimeFormat;
            IsFormatOptionsVisible = displayOptions.IsFormatOptionsVisible;
            Digits = displayOptions.Digits;
            ScientificNotation = displayOptions.ScientificNotation;
            FormatType = displayOptions.FormatType;
            FontSize = displayOptions.FontSize;
            FontColor = displayOptions.FontColor;
            Format = displayOptions.Format;
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IResultDisplayOptionsChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IResultDisplayOptionsChange);

        /// <summary>
        /// Replays every notification, so a listener added late catches up at once; FormatType is
        /// covered by FormatChanged.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IResultDisplayOptionsChange cb)
            {
                cb.DigitsChanged(this);
                cb.ScientificNotationChanged(this);
                cb.FontSizeChanged(this);
                cb.FontColorChanged(this);
                cb.FormatChanged(this);
            }
        }

        /// <summary>
        /// The colour is stored as its string and read back through ColorConverter.
        /// IsFormatOptionsVisible is not part of the state.
        /// </summary>
        public IPersistentStateDictionary GetState() => new PersistentStateDictionary
        {
            { ResultDisplayOptionsStateNames.Digits.ToString(), _digits },
            { ResultDisplayOptionsStateNames.ScientificNotation.ToString(), _scientificNotation },
            { ResultDisplayOptionsStateNames.FontSize.ToString(), _fontSize },
            { ResultDisplayOptionsStateNames.FontColor.ToString(), _fontColor.ToString() },
            { ResultDisplayOptionsStateNames.Format.ToString(), _format },
            { ResultDisplayOptionsStateNames.FormatType.ToString(), _formatType },
            { ResultDisplayOptionsStateNames.DateTimeFormat.ToString(), DateTimeFormat },
        };

        /// <summary>
        /// Entries that are missing or of another type leave their option as it is.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // Digits, notation and type each derive Format, so the saved Format is applied after
            // them and wins.
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.Digits.ToString(), out int digits)) Digits = digits;
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.ScientificNotation.ToString(), out bool scientific)) ScientificNotation = scientific;
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.FormatType.ToString(), out DisplayFormatType formatType)) FormatType = formatType;
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.FontSize.ToString(), out int fontSize)) FontSize = fontSize;
            // A string that ColorConverter cannot read throws rather than being skipped.
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.FontColor.ToString(), out string fontColor)) FontColor = (Color)ColorConverter.ConvertFromString(fontColor);
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.Format.ToString(), out string format)) Format = format;
            if (nodes.TryGetValue(ResultDisplayOptionsStateNames.DateTimeFormat.ToString(), out string dateTimeFormat)) DateTimeFormat = dateTimeFormat;
        }

        /// <summary>
        /// Assigns and raises PropertyChanged only on a real change and reports whether there was
        /// one, so setting an equal value calls no callback.
        /// </summary>
        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
