/*
 * Converts result value collections to and from MessagePack, and to JSON, through a custom
 * resolver that routes IResultValue and ResultValueCollection to the two formatters below and
 * every other type to MessagePackIntegration's default resolver. A collection is written as an
 * array of values. Each value is a two-element array holding a one-byte type code and the payload
 * from the concrete type's own formatter, with enum and discriminated values adding their own
 * framing. Reading goes back through the same options: the collection formatter asks the resolver
 * for the value formatter, which in turn asks it for the concrete formatters. A failure while
 * reading a single value is logged, and the value is dropped or replaced by an error value, so the
 * remaining values are still read.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using MessagePack;
using MessagePack.Formatters;

namespace EvsaLix.Results;

public static class ResultValueCollectionSerializer
{
    /// <summary>
    /// Every public method uses these options, so all reads and writes go through the custom
    /// resolver below.
    /// </summary>
    private static readonly MessagePackSerializerOptions SerializerOptions =
        MessagePackSerializerOptions.Standard.WithResolver(ResultValueCollectionMessagePackFormatterResolver
            .Instance);

    public static ResultValueCollection Deserialize(Stream stream)
    {
        return MessagePackSerializer.Deserialize<ResultValueCollection>(stream, SerializerOptions);
    }

    public static ResultValueCollection Deserialize(ReadOnlyMemory<byte> bytes)
    {
        return MessagePackSerializer.Deserialize<ResultValueCollection>(bytes, SerializerOptions);
    }

    public static ResultValueCollection Deserialize(byte[] bytes)
    {
        // Wraps the array in a single-segment ReadOnlySequence so the ref-sequence overload can
        // read it.
        var sequence = new ReadOnlySequence<byte>(bytes);
        return MessagePackSerializer.Deserialize<ResultValueCollection>(ref sequence, SerializerOptions);
    }

    public static void Serialize(this ResultValueCollection resultValueCollection, Stream stream)
    {
        MessagePackSerializer.Serialize(stream, resultValueCollection, SerializerOptions);
    }

    /// <summary>
    /// Returns JSON text, not MessagePack: SerializeToJson writes the value with the same options
    /// and renders it as JSON, so each value shows up as a plain array such as [0, ...] for a
    /// numeric value.
    /// </summary>
    public static string Serialize(this ResultValueCollection resultValueCollection)
    {
        return MessagePackSerializer.SerializeToJson(resultValueCollection, SerializerOptions);
    }

    /// <summary>
    /// Shared with MessagePackIntegration; the formatters below log warnings and errors through it
    /// and skip logging when it is null.
    /// </summary>
    public static IAppLogger? Logger
    {
        get => MessagePackIntegration.Logger;
    }

    /// <summary>
    /// Has a private constructor, so its single instance is reached only through Instance and
    /// SerializerOptions.
    /// </summary>
    private class ResultValueCollectionMessagePackFormatterResolver : IFormatterResolver
    {
        public static readonly IFormatterResolver Instance = new ResultValueCollectionMessagePackFormatterResolver();

        private static readonly Type ResultValueType = typeof(IResultValue);
        private static readonly Type ResultValueCollectionType = typeof(ResultValueCollection);

        /// <summary>
        /// Fallback chain consulted for every type other than the two handled here; a type that
        /// none of them knows gets a null formatter.
        /// </summary>
        private static readonly IFormatterResolver[] Resolvers =
            [MessagePackIntegration.DefaultOptions.Resolver];

        private ResultValueCollectionMessagePackFormatterResolver()
        {
        }

        public IMessagePackFormatter<T>? GetFormatter<T>()
        {
            // Returns the value computed once per T by Cache<T>, so every lookup after the first
            // is a static field read.
            return Cache<T>.Formatter;
        }

        private static class Cache<T>
        {
            public static readonly IMessagePackFormatter<T>? Formatter;

            /// <summary>
            /// Runs once per closed T on first use, and the runtime finishes it before Formatter is
            /// read, so no locking is needed. Matches are exact, so a concrete type such as
            /// NumericResultValue is not IResultValue and falls through to the inner resolvers.
            /// </summary>
            static Cache()
            {
                var type = typeof(T);

                if (type == ResultValueType)
                {
                    // The as cast cannot fail here because T is exactly IResultValue.
                    Formatter = new GenericResultValueMessagePackFormatter() as IMessagePackFormatter<T>;
                    return;
                }

                if (type == ResultValueCollectionType)
                {
                    Formatter = new ResultValueCollectionMessagePackFormatter() as IMessagePackFormatter<T>;
                    return;
                }

                // The first inner resolver that returns a formatter wins; if none does, Formatter
                // stays null.
                foreach (var innerResolver in Resolvers)
                {
                    var formatter = innerResolver.GetFormatter<T>();
                    if (formatter != null)
                    {
                        Formatter = formatter;
                        return;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Writes a collection as a MessagePack array with one element per value, or as nil when it has no
/// values, and reads it back into a dictionary keyed by each value's identifier.
/// </summary>
internal sealed class ResultValueCollectionMessagePackFormatter : IMessagePackFormatter<ResultValueCollection>
{
    public void Serialize(ref MessagePackWriter writer, ResultValueCollection value, MessagePackSerializerOptions options)
    {
        // Null and empty collections both become nil, and Deserialize turns nil into an empty
        // collection, so a null collection does not round-trip as null.
        if (value == null || value.Count == 0)
        {
            writer.WriteNil();
            return;
        }
        
        writer.WriteArrayHeader(value.Count);
        // Resolved through options, so the per-value formatter comes from whatever resolver the
        // caller's options carry; with SerializerOptions this is
        // GenericResultValueMessagePackFormatter.
        var resultValueTypeFormatter = options.Resolver.GetFormatter<IResultValue>() !;
        foreach (var resultValue in value)
        {
            resultValueTypeFormatter.Serialize(ref writer, resultValue, options);
        }
    }

    public ResultValueCollection Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        if (reader.TryReadNil())
        {
            return new ResultValueCollection();
        }

        var numberOfValues = reader.ReadArrayHeader();
        var resultValueTypeFormatter = options.Resolver.GetFormatter<IResultValue>() !;
        // Capacity comes from the header count, but values that read as null are left out, so the
        // final count can be smaller: a header of 3 with one unreadable value gives 2 entries.
        var dictionary = new Dictionary<ResultValueIdentifier, IResultValue>(numberOfValues);
        // Counts one nesting level against the options' depth limit; the finally block restores it
        // even when a value throws.
        options.Security.DepthStep(ref reader);

        try
        {
            for (var index = 0; index < numberOfValues; index++)
            {
                var resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                if (resultValue != null)
                {
                    // Dictionary.Add throws ArgumentException when two values share an identifier,
                    // and that exception propagates out of the whole collection read.
                    dictionary.Add(resultValue.ResultValueIdentifier, resultValue);
                }
            }
        }
        finally
        {
            // This decrement undoes the DepthStep taken above.
            reader.Depth--;
        }

        return new ResultValueCollection(dictionary);
    }
}

/// <summary>
/// Writes each result value as [type code, payload] and reads it back by dispatching on the code to
/// the formatter for the concrete type. Enum formatters are looked up reflectively for each closed
/// EnumResultValue type and cached in two immutable dictionaries.
/// </summary>
internal sealed class GenericResultValueMessagePackFormatter : IMessagePackFormatter<IResultValue>
{
    /// <summary>
    /// Taken only by writers of the two caches; readers skip the lock and use whichever immutable
    /// snapshot the field holds at that moment.
    /// </summary>
    private static readonly object EnumFormattersLock = new();

    /// <summary>
    /// Keyed by closed EnumResultValue&lt;&gt; type, holding the enum type argument and the
    /// resolved formatter, which may be null; used on the write path.
    /// </summary>
    private static ImmutableDictionary<Type, (
            Type EnumType,
            IMessagePackFormatter<IResultValue>? Formatter)>
        EnumFormattersByResultValueType = ImmutableDictionary<Type, (
            Type EnumType,
            IMessagePackFormatter<IResultValue>? Formatter)>.Empty;

    /// <summary>
    /// Keyed by enum type; used on the read path, where only the enum's full name is available from
    /// the data.
    /// </summary>
    private static ImmutableDictionary<Type, IMessagePackFormatter<IResultValue>?> EnumFormattersByEnumType =
        ImmutableDictionary<Type, IMessagePackFormatter<IResultValue>?>.Empty;

    private static readonly Type EnumOpenGenericType = typeof(EnumResultValue<>);
    private static readonly Type ResultValueSerializedTypeCodeType = typeof(ResultValueSerializedTypeCode);

    public void Serialize(ref MessagePackWriter writer, IResultValue value, MessagePackSerializerOptions options)
    {
        if (value == null)
        {
            // A null value is written as nil instead of a pair, and Deserialize maps that nil back
            // to null.
            writer.WriteNil();
            return;
        }
        
        // Every non-null value, including the error fallback, is written as exactly two elements:
        // the code byte and the payload.
        writer.WriteArrayHeader(2);

        switch (value)
        {
            // Type patterns are tried in order, so any value deriving from one of these four types
            // matches that case and is written with the base type's formatter; a
            // NumericResultValue becomes [0, payload].
            case NumericResultValue resultValue:
                writer.Write((byte)ResultValueSerializedTypeCode.Numeric);
                options.Resolver.GetFormatter<NumericResultValue>()!.Serialize(ref writer, resultValue, options);
                break;
            case StringResultValue resultValue:
                writer.Write((byte)ResultValueSerializedTypeCode.String);
                options.Resolver.GetFormatter<StringResultValue>()!.Serialize(ref writer, resultValue, options);
                break;
            case BooleanResultValue resultValue:
                writer.Write((byte)ResultValueSerializedTypeCode.Boolean);
                options.Resolver.GetFormatter<BooleanResultValue>()!.Serialize(ref writer, resultValue, options);
                break;
            case DateTimeResultValue resultValue:
                writer.Write((byte)ResultValueSerializedTypeCode.DateTime);
                options.Resolver.GetFormatter<DateTimeResultValue>()!.Serialize(ref writer, resultValue, options);
                break;
            default:
                var type = value.GetType();
                // The enum check comes before the discriminated check, so a type that is both is
                // written as an enum.
                if (IsEnumResultValue(type))
                {
                    (var enumType, var enumFormatter) = GetEnumFormatterFromEnumResultValueType(type, options);
                    writer.Write((byte)ResultValueSerializedTypeCode.Enum);
                    // The payload is a nested pair so the reader can find the enum type by name
                    // before reading the value, for example [4, ["Some.Namespace.Color",
                    // payload]].
                    writer.WriteArrayHeader(2);
                    // FullName rather than an assembly-qualified name is written, so the reading
                    // side must resolve it through EnumTypeHelper.GetEnumType.
                    writer.Write(enumType.FullName);
                    enumFormatter!.Serialize(ref writer, value, options);
                }
                else if (IsDiscriminatedType(type))
                {
                    writer.Write((byte)ResultValueSerializedTypeCode.Discriminated);

                    // The discriminated resolver writes its own payload layout; this code only
                    // puts the type code in front of it.
                    DiscriminatedTypesMessagePackFormatterResolver
                        .Instance
                        .GetFormatter<IResultValue>()!
                        .Serialize(ref writer, value, options);
                }
                else
                {
                    // The exception is built only for its text and never thrown; the value is
                    // replaced by an ErrorResultValue with the same identifier, so one unsupported
                    // type does not stop the collection from being written.
                    var thrown = new ResultValueMessagePackException($"The type {type.FullName} cannot be serialized.");
                    var errorResultValue = new ErrorResultValue(value.ResultValueIdentifier,
                        "Value is not serializable",
                        thrown.ToString());

                    writer.Write((byte)ResultValueSerializedTypeCode.Error);
                    options.Resolver.GetFormatter<ErrorResultValue>()!.Serialize(ref writer, errorResultValue, options);
                }

                break;
        }
    }

    public IResultValue? Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        // Nil is consumed and returned as null before the depth step, so it needs no depth
        // bookkeeping; the collection formatter then leaves it out.
        if (reader.TryReadNil())
        {
            return null;
        }

        options.Security.DepthStep(ref reader);
        // MessagePackReader is a struct, so this copies the position at the start of the value
        // array; the catch-all handler rewinds to it.
        var valueStart = reader;
        
        ResultValueSerializedTypeCode? resultValueSerializedTypeCode = null;
        IMessagePackFormatter<IResultValue>? resultValueTypeFormatter = null;
        IResultValue? resultValue = null;

        try
        {
            // Elements are read by position, so any elements past the pair are skipped, and a
            // shorter array leaves resultValue null.
            var numberOfProperties = reader.ReadArrayHeader();
            for (var index = 0; index < numberOfProperties; index++)
            {
                switch (index)
                {
                    case 0:
                        // Enum.ToObject accepts any byte, including one with no named code; such a
                        // code reaches the default case of the inner switch, and its payload is
                        // skipped.
                        resultValueSerializedTypeCode = (ResultValueSerializedTypeCode)Enum.ToObject(
                            ResultValueSerializedTypeCodeType,
                            reader.ReadByte());
                        break;
                    case 1:
                        // A nil payload is consumed here and yields no value, which the warning
                        // below then reports.
                        if (reader.TryReadNil() || resultValueSerializedTypeCode == null)
                        {
                            continue;
                        }
                    
                        switch (resultValueSerializedTypeCode)
                        {
                            case ResultValueSerializedTypeCode.Numeric:
                                // The as cast yields null unless the resolved formatter also
                                // implements IMessagePackFormatter<IResultValue>, because that
                                // interface's type argument is not covariant; the payload is then
                                // skipped so the reader stays aligned.
                                resultValueTypeFormatter =
                                    options.Resolver.GetFormatter<NumericResultValue>() as
                                        IMessagePackFormatter<IResultValue>;

                                if (resultValueTypeFormatter == null)
                                {
                                    reader.Skip();
                                    break;
                                }

                                resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                break;
                            case ResultValueSerializedTypeCode.DateTime:
                                resultValueTypeFormatter =
                                    options.Resolver.GetFormatter<DateTimeResultValue>() as
                                        IMessagePackFormatter<IResultValue>;
                                
                                if (resultValueTypeFormatter == null)
                                {
                                    reader.Skip();
                                    break;
                                }

                                resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                break;
                            case ResultValueSerializedTypeCode.String:
                                resultValueTypeFormatter =
                                    options.Resolver.GetFormatter<StringResultValue>() as IMessagePackFormatter<
                                        IResultValue>;

                                if (resultValueTypeFormatter == null)
                                {
                                    reader.Skip();
                                    break;
                                }

                                resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                break;
                            case ResultValueSerializedTypeCode.Boolean:
                                resultValueTypeFormatter =
                                    options.Resolver.GetFormatter<BooleanResultValue>() as
                                        IMessagePackFormatter<IResultValue>;

                                if (resultValueTypeFormatter == null)
                                {
                                    reader.Skip();
                                    break;
                                }
                                
                                resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                break;
                            case ResultValueSerializedTypeCode.Error:
                                resultValueTypeFormatter =
                                    options.Resolver.GetFormatter<ErrorResultValue>() as
                                        IMessagePackFormatter<IResultValue>;

                                if (resultValueTypeFormatter == null)
                                {
                                    reader.Skip();
                                    break;
                                }

                                resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                break;
                            case ResultValueSerializedTypeCode.Enum:
                                // Reads the nested [enum full name, value] pair written by
                                // Serialize.
                                var typeArrayLength = reader.ReadArrayHeader();
                                string? enumTypeFullName = null;
                                for (var typeIndex = 0; typeIndex < typeArrayLength; typeIndex++)
                                {
                                    switch (typeIndex)
                                    {
                                        case 0:
                                            enumTypeFullName = reader.ReadString();
                                            break;
                                        case 1:
                                            if (string.IsNullOrEmpty(enumTypeFullName))
                                            {
                                                break;
                                            }

                                            // An unknown name or a missing formatter leaves
                                            // resultValueTypeFormatter null, and the value is then
                                            // skipped.
                                            var type = EnumTypeHelper.GetEnumType(enumTypeFullName);
                                            if (type != null)
                                            {
                                                resultValueTypeFormatter = GetEnumFormatterFromEnumType(type, options);
                                            }

                                            if (resultValueTypeFormatter == null)
                                            {
                                                reader.Skip();
                                                break;
                                            }

                                            resultValue = resultValueTypeFormatter.Deserialize(ref reader, options);
                                            break;
                                        default:
                                            // Elements of the enum pair after the first two are
                                            // skipped.
                                            reader.Skip();
                                            break;
                                    }
                                }

                                break;
                            case ResultValueSerializedTypeCode.Discriminated:
                                // The discriminated resolver reads its own layout, and its result
                                // is used as is, so a null from it triggers the warning below.
                                resultValue = DiscriminatedTypesMessagePackFormatterResolver
                                    .Instance
                                    .GetFormatter<IResultValue>()!
                                    .Deserialize(ref reader, options);
                                break;
                            default:
                                // An unknown type code has its payload skipped, leaving the value
                                // null.
                                reader.Skip();
                                break;
                        }

                        break;
                    default:
                        // Array elements after the code and the payload are skipped.
                        reader.Skip();
                        break;
                }
            }

            // Every path that ends without a value, such as a nil payload, an unknown code or a
            // missing formatter, is only logged; the null is returned and the collection drops it.
            if (resultValue == null)
            {
                ResultValueCollectionSerializer.Logger?.Warning(
                    $"Failed to deserialize result value with type code {resultValueSerializedTypeCode?.ToString() ?? "Unknown"};");
            }
        }
        catch (ResultValueMessagePackException msgPackEx) when (msgPackEx.ResultValueIdentifier != null)
        {
            // A failure that carries an identifier becomes an ErrorResultValue under that
            // identifier, so the collection keeps an entry for it.
            resultValue = new ErrorResultValue(msgPackEx.ResultValueIdentifier,
                string.Format("An error occurred while deserializing result value with identifier {0}",
                    msgPackEx.ResultValueIdentifier),
                msgPackEx.ToString());
        }
        catch (Exception ex)
        {
            // Any other failure, including a ResultValueMessagePackException without an
            // identifier, is logged, and the value is dropped.
            ResultValueCollectionSerializer.Logger?.Error(ex,
                $"Failed to deserialize result value with type code {resultValueSerializedTypeCode?.ToString() ?? "Unknown"}");
            // The whole value is skipped from its start, so the next value is read from its own
            // start.
            reader = valueStart;
            reader.Skip();
        }
        finally
        {
            // Balances the DepthStep above on every path, including both catch blocks.
            reader.Depth--;
        }

        return resultValue;
    }

    /// <summary>
    /// Maps a closed EnumResultValue&lt;&gt; type to its enum type argument and formatter for
    /// writing, caching both.
    /// </summary>
    private static (Type EnumType, IMessagePackFormatter<IResultValue>? Formatter) GetEnumFormatterFromEnumResultValueType(Type type,
        MessagePackSerializerOptions options)
    {
        // Lock-free lookup against the current snapshot; a hit avoids the reflection below.
        if (EnumFormattersByResultValueType.ContainsKey(type))
        {
            return EnumFormattersByResultValueType[type];
        }

        // Callers pass only types accepted by IsEnumResultValue, so the first generic argument is
        // the enum type.
        var enumType = type.GetGenericArguments()[0];
        // Resolved outside the lock, so two threads that miss at once may both resolve a
        // formatter; only the first is stored, but each returns its own.
        var typeFormatter = options.Resolver.GetFormatterDynamic(type) as IMessagePackFormatter<IResultValue>;
        lock (EnumFormattersLock)
        {
            // Rechecked under the lock because ImmutableDictionary.Add throws on a duplicate key,
            // and another thread may have added the entry since the check above.
            if (!EnumFormattersByResultValueType.ContainsKey(type))
            {
                EnumFormattersByResultValueType =
                    EnumFormattersByResultValueType.Add(type, (enumType, typeFormatter));
            }
        }

        return (enumType, typeFormatter);
    }

    /// <summary>
    /// Read-side counterpart: builds EnumResultValue&lt;enumType&gt; from the enum type found by
    /// name, then resolves and caches its formatter the same way.
    /// </summary>
    private static IMessagePackFormatter<IResultValue>? GetEnumFormatterFromEnumType(Type enumType,
        MessagePackSerializerOptions options)
    {
        if (EnumFormattersByEnumType.ContainsKey(enumType))
        {
            return EnumFormattersByEnumType[enumType];
        }

        var type = EnumOpenGenericType.MakeGenericType(enumType);
        var typeFormatter = options.Resolver.GetFormatterDynamic(type) as IMessagePackFormatter<IResultValue>;
        lock (EnumFormattersLock)
        {
            if (!EnumFormattersByEnumType.ContainsKey(enumType))
            {
                EnumFormattersByEnumType = EnumFormattersByEnumType.Add(enumType, typeFormatter);
            }
        }

        return typeFormatter;
    }

    private static bool IsDiscriminatedType(Type type)
    {
        // Decided through the ImplementsInterface extension with IDiscriminatedType.
        return type.ImplementsInterface<IDiscriminatedType>();
    }

    private static bool IsEnumResultValue(Type type)
    {
        // A cached entry skips the reflection check; otherwise the type must be a closed
        // EnumResultValue<>.
        if (EnumFormattersByResultValueType.ContainsKey(type))
        {
            return true;
        }

        return type.IsGenericType && type.GetGenericTypeDefinition() == EnumOpenGenericType;
    }

    /// <summary>
    /// Written as a single byte whose values follow declaration order, Numeric 0 through Error 6;
    /// reordering or inserting members changes how existing data is read, so new codes belong at
    /// the end.
    /// </summary>
    private enum ResultValueSerializedTypeCode : byte
    {
        Numeric,
        DateTime,
        String,
        Boolean,
        Enum,
        Discriminated,
        Error
    }
}
