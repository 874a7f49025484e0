/*
 * Boolean setting value definition with a fixed default set at construction. Coercion accepts
 * every value unchanged, and equality is plain value equality.
 */
namespace EvsaLix.Results
{
    public class BooleanSettingValueDefinition : SettingValueDefinition<bool>
    {
        public BooleanSettingValueDefinition(bool defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public override bool DefaultValue { get; }

        public override bool CoerceValue(bool value)
        {
            return value;
        }

        public override bool AreEqual(bool value1, bool value2)
        {
            return Equals(value1, value2);
        }
    }
}
