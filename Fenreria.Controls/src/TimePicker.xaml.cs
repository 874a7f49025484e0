using System;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Controls
{
    /// <summary>
    /// Picks a span of time as days, hours, minutes and seconds, never below MinTime. Each change
    /// of the selected time raises SelectedTimeChanged.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedTimeChanged", RoutingStrategy.Bubble, typeof(EventHandler<TimeSelectedChangedRoutedEventArgs>),
            typeof(TimePicker));

        private TimeSpan _selectedTime;
        private TimeSpan _minTime;
        /// <summary>
        /// True while the parts are set from the selected time, so their changes are not taken back.
        /// </summary>
        private bool _showing;

        public TimePicker()
        {
            InitializeComponent();
            ShowTime();
        }

        public event EventHandler<TimeSelectedChangedRoutedEventArgs> SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                var time = value < _minTime ? _minTime : value;
                var changed = time != _selectedTime;
                _selectedTime = time;
                ShowTime();
                if (changed)
                {
                    RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent));
                }
            }
        }

        /// <summary>
        /// The shortest time that can be selected; a shorter selected time is raised to it.
        /// </summary>
        public TimeSpan MinTime
        {
            get { return _minTime; }
            set
            {
                _minTime = value;
                SelectedTime = _selectedTime;
            }
        }

        public int SelectedDay
        {
            get { return _selectedTime.Days; }
            set { SelectedTime = new TimeSpan(value, SelectedHour, SelectedMinute, SelectedSecond); }
        }

        public int SelectedHour
        {
            get { return _selectedTime.Hours; }
            set { SelectedTime = new TimeSpan(SelectedDay, value, SelectedMinute, SelectedSecond); }
        }

        public int SelectedMinute
        {
            get { return _selectedTime.Minutes; }
            set { SelectedTime = new TimeSpan(SelectedDay, SelectedHour, value, SelectedSecond); }
        }

        public int SelectedSecond
        {
            get { return _selectedTime.Seconds; }
            set { SelectedTime = new TimeSpan(SelectedDay, SelectedHour, SelectedMinute, value); }
        }

        private void ShowTime()
        {
            _showing = true;
            _days.Value = _selectedTime.Days;
            _hours.Value = _selectedTime.Hours;
            _minutes.Value = _selectedTime.Minutes;
            _seconds.Value = _selectedTime.Seconds;
            _showing = false;
        }

        private void Part_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // The parts' changes end here; the picker raises its own event.
            e.Handled = true;
            if (!_showing)
            {
                SelectedTime = new TimeSpan((int)_days.Value, (int)_hours.Value, (int)_minutes.Value,
                    (int)_seconds.Value);
            }
        }
    }
}
