using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fenreria.Controls
{
    /// <summary>
    /// Edits a number: typed (taken on Enter or when the focus leaves) or stepped by Change with
    /// the buttons or the arrow keys, always within Minimum and Maximum. Each change of Value
    /// raises ValueChanged with the old and new values.
    /// </summary>
    public partial class SpinEdit : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged,
                CoerceToRange));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(SpinEdit));

        private decimal _minimum = decimal.MinValue;
        private decimal _maximum = decimal.MaxValue;
        private int _precision = -1;
        private bool _displayScientific;
        private string _shownText;

        public SpinEdit()
        {
            InitializeComponent();
            ShowValue();
        }

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The lowest value.
        /// </summary>
        public decimal Minimum
        {
            get { return _minimum; }
            set
            {
                _minimum = value;
                CoerceValue(ValueProperty);
            }
        }

        /// <summary>
        /// The highest value; while the maximum set is below the minimum, it is the minimum.
        /// </summary>
        public decimal Maximum
        {
            get { return System.Math.Max(_maximum, _minimum); }
            set
            {
                _maximum = value;
                CoerceValue(ValueProperty);
            }
        }

        /// <summary>
        /// The step of one button click or arrow key.
        /// </summary>
        public decimal Change { get; set; } = 1m;

        /// <summary>
        /// At a limit, a step on rolls over to the other limit instead of staying.
        /// </summary>
        public bool RolloverChange { get; set; }

        /// <summary>
        /// Decimal places shown (and kept from typed text); negative shows the value as it is.
        /// </summary>
        public int Precision
        {
            get { return _precision; }
            set
            {
                _precision = value;
                ShowValue();
            }
        }

        /// <summary>
        /// Shows the value as mantissa and exponent, with Precision decimals.
        /// </summary>
        public bool DisplayScientific
        {
            get { return _displayScientific; }
            set
            {
                _displayScientific = value;
                ShowValue();
            }
        }

        private static object CoerceToRange(DependencyObject d, object baseValue)
        {
            var spinEdit = (SpinEdit)d;
            return SpinEditValue.Coerce((decimal)baseValue, spinEdit.Minimum, spinEdit.Maximum);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spinEdit = (SpinEdit)d;
            spinEdit.ShowValue();
            spinEdit.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue,
                ValueChangedEvent));
        }

        private void ShowValue()
        {
            _shownText = SpinEditValue.Format(Value, _precision, _displayScientific, CultureInfo.CurrentCulture);
            _text.Text = _shownText;
        }

        private void Step(decimal change)
        {
            TakeText();
            Value = SpinEditValue.Step(Value, change, Minimum, Maximum, RolloverChange);
        }

        /// <summary>
        /// Takes the typed number as the value; text that is no number, or a value held at a
        /// limit, shows the value again. Untouched text leaves the value as it is.
        /// </summary>
        private void TakeText()
        {
            if (_text.Text == _shownText)
            {
                return;
            }
            if (SpinEditValue.TryParse(_text.Text, _precision, _displayScientific, Minimum, Maximum,
                    CultureInfo.CurrentCulture, out var typed))
            {
                Value = typed;
            }
            ShowValue();
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            Step(Change);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            Step(-Change);
        }

        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    TakeText();
                    break;
                case Key.Up:
                    Step(Change);
                    break;
                case Key.Down:
                    Step(-Change);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void Text_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TakeText();
        }
    }
}
