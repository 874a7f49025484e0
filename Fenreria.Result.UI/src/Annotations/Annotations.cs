/*
 * Declares marker attributes for code-analysis tools; none has runtime logic, and each only keeps
 * its constructor arguments in properties that outside code can read but not set, for tools or
 * reflection to read back. The only links between them are attributes applied to other attributes.
 * Some of these names also exist in the imported JetBrains.Annotations. Because C# binds a simple
 * name to a type in the enclosing namespace before looking at using directives, an unqualified
 * BaseTypeRequired here means the class below. CanBeNull and MeansImplicitUse are not declared
 * here, so they come from the import.
 */
using System;
using JetBrains.Annotations;

namespace Fenreria.Result.UI.Annotations
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// The private setter leaves the constructor as the only writer, so the value is fixed once
        /// the attribute instance is built from metadata.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }
    /// <summary>
    /// AllowMultiple lets one member carry several instances, each keeping its own Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// This form leaves ParameterName null, which is why that property is marked CanBeNull.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        [CanBeNull] public string ParameterName { get; private set; }
    }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Chaining to this(true) makes a bare use mean Required is true, so passing false is the
        /// only way to get false.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }
    /// <summary>
    /// The BaseTypeRequired applied here resolves to this same class, so the class is marked by
    /// itself, requiring classes it decorates to derive from Attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true), BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute(Type baseType)
        {
            BaseType = baseType;
        }

        public Type BaseType { get; private set; }
    }
    /// <summary>
    /// Marks types carrying PublicAPI, together with their members, as used even when no reference
    /// to them is visible.
    /// </summary>
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// The comment is stored as given; the parameterless constructor leaves Comment null.
        /// </summary>
        public PublicAPIAttribute(string comment)
        {
            Comment = comment;
        }

        [CanBeNull]
        public string Comment { get; private set; }
    }
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MustUseReturnValueAttribute : Attribute
    {
        public MustUseReturnValueAttribute()
        {
        }

        /// <summary>
        /// Justification stays null unless this constructor is used.
        /// </summary>
        public MustUseReturnValueAttribute(string justification)
        {
            Justification = justification;
        }

        [CanBeNull] public string Justification { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
    }
    /// <summary>
    /// This and the next two classes each take one format string and may appear many times on an
    /// assembly, property or field; each instance only keeps its own string in Format.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
    /// <summary>
    /// ASP.NET MVC attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
}
