/*
 * Holds an immutable setting (name, display name, optional calculation text, value definition,
 * accessibility) whose identity is its name alone. Equality and hashing read only Name, so two
 * settings with the same name but different calculations count as equal in sets or dictionary
 * keys.
 */
using System;

namespace Fenreria.ResultEngine
{
    public class ProgrammableSetting : Interfaces.ResultEngine.IProgrammableSetting
    {
        public ProgrammableSetting(string name, string displayName, string calculation, Interfaces.ResultEngine.IProgrammableSettingValueDefinition valueDefinition) : this(name, displayName, calculation, valueDefinition, Interfaces.ResultEngine.ProgrammableSettingAccessibility.ReadWrite)
        {
        }

        public ProgrammableSetting(string name, string displayName, string calculation, Interfaces.ResultEngine.IProgrammableSettingValueDefinition valueDefinition, Interfaces.ResultEngine.ProgrammableSettingAccessibility accessibility = Interfaces.ResultEngine.ProgrammableSettingAccessibility.ReadWrite) 
        {
            this.Name = name;
            this.DisplayName = displayName;
            // Blank or whitespace-only calculation text is stored as null, so "" and "  " both
            // read back as no calculation.
            this.Calculation = string.IsNullOrWhiteSpace(calculation) ? null : calculation;
            this.ValueDefinition = valueDefinition;
            this.Accessibility = accessibility;
        }


        public string Name { get; }
        public string DisplayName { get; }
        public string Calculation { get; }
        public Interfaces.ResultEngine.ProgrammableSettingAccessibility Accessibility { get; }
        public Interfaces.ResultEngine.IProgrammableSettingValueDefinition ValueDefinition { get; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so a subclass instance never equals a base
            // instance, even with the same name.
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((ProgrammableSetting)obj);
        }

        public override int GetHashCode()
        {
            // A null name hashes to zero, which agrees with string.Equals treating two null names
            // as equal.
            return this.Name == null ? 0 : this.Name.GetHashCode();
        }

        protected bool Equals(ProgrammableSetting other)
        {
            return string.Equals(this.Name, other.Name);
        }
    }
}
