using System;
using System.Collections.Concurrent;
using System.Linq;
using EvsaLix.Diagnostics;
using EvsaLix.Results.Apertures;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;

namespace EvsaLix.Results
{
    /// <summary>
    /// The MessagePack options that result values are written with: the result value formatters
    /// first, then the standard resolver.
    /// </summary>
    internal static class MessagePackIntegration
    {
        public static readonly MessagePackSerializerOptions DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(
            CompositeResolver.Create(ResultValueFormatterResolver.Instance, StandardResolver.Instance));

        /// <summary>
        /// Where failures to read a value are logged; none by default.
        /// </summary>
        public static IAppLogger Logger { get; set; }
    }

    /// <summary>
    /// A type whose values are written with their type name, so the reader can make the same type
    /// again.
    /// </summary>
    public interface IDiscriminatedType
    {
    }

    internal static class EnumTypeHelper
    {
        private static readonly ConcurrentDictionary<string, Type> EnumTypes = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Finds a loaded enum type by its full name; null when none is loaded.
        /// </summary>
        public static Type GetEnumType(string fullName) => EnumTypes.GetOrAdd(fullName, FindType);

        internal static Type FindType(string fullName) =>
            Type.GetType(fullName) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(fullName, false))
                .FirstOrDefault(type => type != null);
    }

    /// <summary>
    /// Writes a result value of a discriminated type as [type full name, value]; the value is
    /// written by the resolver of the options in use.
    /// </summary>
    internal sealed class DiscriminatedTypesMessagePackFormatterResolver : IFormatterResolver
    {
        public static readonly DiscriminatedTypesMessagePackFormatterResolver Instance = new DiscriminatedTypesMessagePackFormatterResolver();

        private static readonly IMessagePackFormatter<IResultValue> Formatter = new DiscriminatedResultValueFormatter();

        public IMessagePackFormatter<T> GetFormatter<T>() => typeof(T) == typeof(IResultValue) ? (IMessagePackFormatter<T>)Formatter : null;

        private sealed class DiscriminatedResultValueFormatter : IMessagePackFormatter<IResultValue>
        {
            public void Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options)
            {
                var type = value.GetType();
                writer.WriteArrayHeader(2);
                writer.Write(type.FullName);
                MessagePackSerializer.Serialize(type, ref writer, value, options);
            }

            public IResultValue Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
            {
                var count = reader.ReadArrayHeader();
                var type = EnumTypeHelper.FindType(reader.ReadString());
                IResultValue value = null;
                if (type == null)
                {
                    reader.Skip();
                }
                else
                {
                    value = (IResultValue)MessagePackSerializer.Deserialize(type, ref reader, options);
                }

                for (var index = 2; index < count; index++)
                {
                    reader.Skip();
                }

                return value;
            }
        }
    }

    /// <summary>
    /// Gives the formatters of the result value types. Each formatter also formats IResultValue, so
    /// the collection's formatter can use it through that interface.
    /// </summary>
    internal sealed class ResultValueFormatterResolver : IFormatterResolver
    {
        public static readonly ResultValueFormatterResolver Instance = new ResultValueFormatterResolver();

        public IMessagePackFormatter<T> GetFormatter<T>() => Cache<T>.Formatter;

        private static class Cache<T>
        {
            public static readonly IMessagePackFormatter<T> Formatter = (IMessagePackFormatter<T>)Create(typeof(T));
        }

        private static object Create(Type type)
        {
            if (type == typeof(NumericResultValue)) return new NumericResultValueFormatter();
            if (type == typeof(StringResultValue)) return new StringResultValueFormatter();
            if (type == typeof(BooleanResultValue)) return new BooleanResultValueFormatter();
            if (type == typeof(DateTimeResultValue)) return new DateTimeResultValueFormatter();
            if (type == typeof(ErrorResultValue)) return new ErrorResultValueFormatter();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(EnumResultValue<>))
            {
                return Activator.CreateInstance(typeof(EnumResultValueFormatter<>).MakeGenericType(type.GetGenericArguments()));
            }

            return null;
        }
    }

    /// <summary>
    /// The formatters below also format IResultValue; C# cannot declare both interfaces on this
    /// generic base, so each formatter declares the second one itself.
    /// A result value is written as [result, aperture, statistic or nil, value…].
    /// </summary>
    internal abstract class ResultValueFormatter<T> : IMessagePackFormatter<T>
        where T : class, IResultValue
    {
        public void Serialize(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var identifier = value.ResultValueIdentifier;
            writer.WriteArrayHeader(3 + ValueCount);
            writer.Write(identifier.ResultIdentifier.Name);
            writer.Write(identifier.ApertureName.Value);
            if (identifier is StatisticValueIdentifier statisticValueIdentifier)
            {
                writer.Write(statisticValueIdentifier.StatisticIdentifier.Name);
            }
            else
            {
                writer.WriteNil();
            }

            WriteValue(ref writer, value, options);
        }

        public T Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            var count = reader.ReadArrayHeader();
            var result = new ResultIdentifier(reader.ReadString());
            var aperture = new ApertureName(reader.ReadString());
            var identifier = reader.TryReadNil()
                ? new ResultValueIdentifier(result, aperture)
                : new StatisticValueIdentifier(result, aperture, new StatisticIdentifier(reader.ReadString()));

            T value;
            try
            {
                value = ReadValue(ref reader, identifier, options);
            }
            catch (Exception exception) when (!(exception is ResultValueMessagePackException))
            {
                throw new ResultValueMessagePackException("The value of " + identifier + " could not be read.", identifier, exception);
            }

            for (var index = 3 + ValueCount; index < count; index++)
            {
                reader.Skip();
            }

            return value;
        }

        protected virtual int ValueCount => 1;

        protected abstract void WriteValue(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options);

        protected abstract T ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options);
    }

    internal sealed class NumericResultValueFormatter : ResultValueFormatter<NumericResultValue>, IMessagePackFormatter<IResultValue>
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (NumericResultValue)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override void WriteValue(ref MessagePackWriter writer, NumericResultValue value, MessagePackSerializerOptions options)
        {
            if (value.Value == null)
            {
                writer.WriteNil();
            }
            else
            {
                writer.Write(value.Value.Value);
            }
        }

        protected override NumericResultValue ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new NumericResultValue(identifier, reader.TryReadNil() ? (double?)null : reader.ReadDouble());
    }

    internal sealed class StringResultValueFormatter : ResultValueFormatter<StringResultValue>, IMessagePackFormatter<IResultValue>
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (StringResultValue)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override void WriteValue(ref MessagePackWriter writer, StringResultValue value, MessagePackSerializerOptions options) =>
            writer.Write(value.Value);

        protected override StringResultValue ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new StringResultValue(identifier, reader.ReadString());
    }

    internal sealed class BooleanResultValueFormatter : ResultValueFormatter<BooleanResultValue>, IMessagePackFormatter<IResultValue>
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (BooleanResultValue)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override void WriteValue(ref MessagePackWriter writer, BooleanResultValue value, MessagePackSerializerOptions options) =>
            writer.Write(value.Value);

        protected override BooleanResultValue ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new BooleanResultValue(identifier, reader.ReadBoolean());
    }

    internal sealed class DateTimeResultValueFormatter : ResultValueFormatter<DateTimeResultValue>, IMessagePackFormatter<IResultValue>
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (DateTimeResultValue)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override void WriteValue(ref MessagePackWriter writer, DateTimeResultValue value, MessagePackSerializerOptions options) =>
            writer.Write(value.Value.ToBinary());

        protected override DateTimeResultValue ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new DateTimeResultValue(identifier, DateTime.FromBinary(reader.ReadInt64()));
    }

    internal sealed class EnumResultValueFormatter<TEnum> : ResultValueFormatter<EnumResultValue<TEnum>>, IMessagePackFormatter<IResultValue>
        where TEnum : struct, Enum
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (EnumResultValue<TEnum>)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override void WriteValue(ref MessagePackWriter writer, EnumResultValue<TEnum> value, MessagePackSerializerOptions options) =>
            writer.Write(Convert.ToInt64(value.Value));

        protected override EnumResultValue<TEnum> ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new EnumResultValue<TEnum>(identifier, (TEnum)Enum.ToObject(typeof(TEnum), reader.ReadInt64()));
    }

    internal sealed class ErrorResultValueFormatter : ResultValueFormatter<ErrorResultValue>, IMessagePackFormatter<IResultValue>
    {
        void IMessagePackFormatter<IResultValue>.Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options) =>
            Serialize(ref writer, (ErrorResultValue)value, options);

        IResultValue IMessagePackFormatter<IResultValue>.Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) =>
            Deserialize(ref reader, options);

        protected override int ValueCount => 2;

        protected override void WriteValue(ref MessagePackWriter writer, ErrorResultValue value, MessagePackSerializerOptions options)
        {
            writer.Write(value.Message);
            writer.Write(value.Details);
        }

        protected override ErrorResultValue ReadValue(ref MessagePackReader reader, ResultValueIdentifier identifier, MessagePackSerializerOptions options) =>
            new ErrorResultValue(identifier, reader.ReadString(), reader.ReadString());
    }
}
