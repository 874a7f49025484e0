/*
 * Holds the three encoded characters of a demo licence, month, year and duration, which
 * ValidateDemoDate decodes into a date window. The fields are set only through Initialize, which
 * rejects any character outside '0'-'9' and 'A'-'[' with ArgumentOutOfRangeException.
 * GetDemoPeriod relies on that throw to fall back to the parameterless form with '0' in every
 * field.
 */
using System;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Shared
{
    public class DemoPeriod : TreePattern.SingletonRefObject, IDemoPeriod
    {
        char _month;
        char _year;
        char _duration;

        public DemoPeriod(char month, char year, char duration)
        {
            Initialize(month, year, duration);
        }

        public DemoPeriod()
        {
            Initialize('0', '0', '0');
        }

        void Initialize(char month, char year, char duration)
        {
            ValidateChar(month);
            ValidateChar(year);
            ValidateChar(duration);

            _month = month;
            _year = year;
            _duration = duration;
        }

        void ValidateChar(char character)
        {
            // 'A' through '[' covers the capital letters plus '['.
            if (character >= '0' && character <= '9' || character >= 'A' && character <= '[')
                return;

            throw new ArgumentOutOfRangeException();
        }

        public char Month
        {
            get { return _month; }
        }

        public char Year
        {
            get { return _year; }
        }

        public char Duration
        {
            get { return _duration; }
        }
    }
}
