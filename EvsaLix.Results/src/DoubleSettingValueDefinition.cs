/*
 * Describes a double setting with a default and an inclusive Min to Max range, comparing with
 * double equality and clamping inputs into that range. The object overloads convert their
 * arguments with the invariant culture and then defer to the typed overloads.
 */
using System;
using System.Globalization;

namespace EvsaLix.Results;

public class DoubleSettingValueDefinition : SettingValueDefinition<double>
{
    public DoubleSettingValueDefinition(double defaultValue, double min, double max)
    {
        DefaultValue = defaultValue;
        Min = min;
        Max = max;
    }
    
    public double  Max { get; }
    public double Min { get; }
    public override double DefaultValue { get; }

    public override bool AreEqual(double value1, double value2)
    {
        return Equals(value1, value2);
    }

    public override bool AreEqual(object value1, object value2)
    {
        // Two nulls or the same boxed instance count as equal, while a single null is unequal.
        if (value1 == value2)
        {
            return true;
        }

        if (value1 == null)
        {
            return false;
        }

        if (value2 == null)
        {
            return false;
        }
        
        var value1Double = Convert.ToDouble(value1, CultureInfo.InvariantCulture);
        var value2Double = Convert.ToDouble(value2, CultureInfo.InvariantCulture);
        return AreEqual(value1Double, value2Double);
    }

    public override double CoerceValue(double value)
    {
        if (double.IsNaN(value))
        {
            return 0.0;  
        }

        // With Min 0 and Max 10, -3 becomes 0 and 12 becomes 10.
        if (value < Min)
        {
            return Min;
        }

        if (value > Max)
        {
            return Max;
        }

        return value;
    }

    public override object CoerceValue(object value)
    {
        var num = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        return CoerceValue(num);
    }
}
