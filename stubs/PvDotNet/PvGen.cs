// Stand-in for PvDotNet's GenICam parameters (the SDK is not served): a parameter array that finds a
// parameter by name and type, and the integer, float, string, boolean, command, enumeration and register
// parameters, which hold their values as set and refuse a value outside their range.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PvDotNet
{
    public sealed class PvGenParameterArray : IDisposable
    {
        private readonly PvGenParameter[] _parameters;

        internal PvGenParameterArray(params PvGenParameter[] parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Each getter gives null for a name that the array lacks or that is of another type. A name may stand
        /// for one parameter of each type, as cameras of two makers give TriggerDelay two types.
        /// </summary>
        public PvGenInteger GetInteger(string name) => Get<PvGenInteger>(name);

        public PvGenFloat GetFloat(string name) => Get<PvGenFloat>(name);

        public PvGenString GetString(string name) => Get<PvGenString>(name);

        public PvGenBoolean GetBoolean(string name) => Get<PvGenBoolean>(name);

        public PvGenCommand GetCommand(string name) => Get<PvGenCommand>(name);

        public PvGenEnum GetEnum(string name) => Get<PvGenEnum>(name);

        public PvGenRegister GetRegister(string name) => Get<PvGenRegister>(name);

        /// <summary> The parameters belong to the device and keep their values after the array is let go. </summary>
        public void Dispose()
        {
        }

        private T Get<T>(string name) where T : PvGenParameter
        {
            return _parameters.OfType<T>().FirstOrDefault(p => p.Name == name);
        }
    }

    public abstract class PvGenParameter
    {
        internal PvGenParameter(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal PvException OutOfRange(object value)
        {
            return new PvException(PvResultCode.INVALID_PARAMETER, $"{value} is not a valid value of {Name}");
        }
    }

    public sealed class PvGenInteger : PvGenParameter
    {
        private long _value;

        internal PvGenInteger(string name, long value, long min, long max, long increment)
            : base(name)
        {
            _value = value;
            Min = min;
            Max = max;
            Increment = increment;
        }

        public long Min { get; }

        public long Max { get; }

        public long Increment { get; }

        /// <summary> A value below Min, above Max or off the Increment's steps from Min is refused. </summary>
        public long Value
        {
            get => _value;
            set
            {
                if (value < Min || value > Max || (value - Min) % Increment != 0)
                {
                    throw OutOfRange(value);
                }

                _value = value;
            }
        }
    }

    public sealed class PvGenFloat : PvGenParameter
    {
        private double _value;

        internal PvGenFloat(string name, double value, double min, double max)
            : base(name)
        {
            _value = value;
            Min = min;
            Max = max;
        }

        public double Min { get; }

        public double Max { get; }

        public double Value
        {
            get => _value;
            set
            {
                if (value < Min || value > Max)
                {
                    throw OutOfRange(value);
                }

                _value = value;
            }
        }
    }

    public sealed class PvGenString : PvGenParameter
    {
        internal PvGenString(string name, string value)
            : base(name)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    public sealed class PvGenBoolean : PvGenParameter
    {
        private readonly bool _selfClearing;
        private bool _value;

        /// <summary> A self-clearing flag starts what it names when set, which here is done at once, and reads false. </summary>
        internal PvGenBoolean(string name, bool value, bool selfClearing = false)
            : base(name)
        {
            _value = value;
            _selfClearing = selfClearing;
        }

        public bool Value
        {
            get => _value;
            set => _value = value && !_selfClearing;
        }
    }

    public sealed class PvGenCommand : PvGenParameter
    {
        private readonly Action _action;

        internal PvGenCommand(string name, Action action)
            : base(name)
        {
            _action = action;
        }

        public void Execute() => _action();
    }

    public sealed class PvGenEnumEntry
    {
        internal PvGenEnumEntry(string name, long value)
        {
            DisplayName = name;
            ValueString = name;
            ValueInt = value;
        }

        public string DisplayName { get; }

        public string ValueString { get; }

        public long ValueInt { get; }
    }

    public sealed class PvGenEnum : PvGenParameter
    {
        private readonly PvGenEnumEntry[] _entries;
        private long _value;

        internal PvGenEnum(string name, long value, params PvGenEnumEntry[] entries)
            : base(name)
        {
            _value = value;
            _entries = entries;
        }

        public long EntriesCount => _entries.Length;

        /// <summary> Only the value of one of its entries is taken. </summary>
        public long ValueInt
        {
            get => _value;
            set
            {
                if (_entries.All(e => e.ValueInt != value))
                {
                    throw OutOfRange(value);
                }

                _value = value;
            }
        }

        public PvGenEnumEntry GetEntryByIndex(long index)
        {
            if (index < 0 || index >= _entries.Length)
            {
                throw OutOfRange(index);
            }

            return _entries[index];
        }
    }

    public sealed unsafe class PvGenRegister : PvGenParameter
    {
        private readonly byte[] _bytes;

        internal PvGenRegister(string name, int length)
            : base(name)
        {
            _bytes = new byte[length];
        }

        public long Length => _bytes.Length;

        public void Get(byte* data, long length)
        {
            for (var i = 0; i < Math.Min(length, _bytes.Length); i++)
            {
                data[i] = _bytes[i];
            }
        }

        public void Set(byte* data, long length)
        {
            if (length > _bytes.Length)
            {
                throw OutOfRange(length + " bytes");
            }

            for (var i = 0; i < length; i++)
            {
                _bytes[i] = data[i];
            }
        }
    }
}
