/*
 * Lets setting definitions be used through the untyped ISettingValueDefinition interface by
 * type-checking object arguments and passing matching ones to typed abstract members.
 */
using System;
using EvsaLix.Configuration;

namespace EvsaLix.Results;

public abstract class SettingValueDefinition<T> : ISettingValueDefinition<T>
{
    object ISettingValueDefinition.DefaultValue
    {
        get => DefaultValue!;
    }

    public abstract T DefaultValue { get; }

    public virtual bool AreEqual(object value1, object value2)
    {
        // Returns false unless both values are T; null never matches the type test, so two nulls
        // compare unequal here.
        if (value1 is not T typedValue1)
        {
            return false;
        }

        if (value2 is not T typedValue2)
        {
            return false;
        }

        return AreEqual(typedValue1, typedValue2);
    }

    public virtual object CoerceValue(object value)
    {
        // Values that are not T, including null, are returned unchanged without calling the typed
        // overload.
        if (value is not T typedValue)
        {
            return value;
        }

        return CoerceValue(typedValue)!;
    }

    public abstract bool AreEqual(T value1, T value2);
    public abstract T? CoerceValue(T value);
}

public class StringSettingValueDefinition(string? defaultValue = default) : SettingValueDefinition<string?>
{
    public override string? DefaultValue { get; } = defaultValue;

    public override bool AreEqual(string? value1, string? value2)
    {
        return Equals(value1, value2);
    }

    public override string? CoerceValue(string? value)
    {
        // Turns null into an empty string, but only when called directly, because the object
        // overload never passes null here.
        return value ?? string.Empty;
    }
}

public class TimeSpanValueDefinition(TimeSpan defaultValue) : SettingValueDefinition<TimeSpan>
{
    public override TimeSpan DefaultValue { get; } = defaultValue;

    public override bool AreEqual(TimeSpan value1, TimeSpan value2)
    {
        return Equals(value1, value2);
    }

    public override TimeSpan CoerceValue(TimeSpan value)
    {
        return value;
    }
}
