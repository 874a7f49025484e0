/*
 * Describes an enum setting whose default is the given value or the enum's zero value.
 */
using System;

namespace EvsaLix.Results;

public class EnumSettingValueDefinition<T> : SettingValueDefinition<T>
    where T : Enum
{
    public EnumSettingValueDefinition(T defaultValue = default)
    {
        DefaultValue = defaultValue;
    }
    
    public override T DefaultValue { get; }
    
    public override bool AreEqual(T value1, T value2)
    {
        return Equals(value1, value2);
    }

    public override T CoerceValue(T value)
    {
        // Any value, including an undefined enum number, passes through unchanged.
        return value;
    }
}
