/*
 * Stores the settings tree as an indented JSON file reached through an IFileSystem. A missing or
 * empty file reads as no stored settings. Type names go into the JSON only where needed and are
 * checked by a nested binder that accepts only certain types. Errors raised while reading are
 * marked handled, and write failures caused by IO or access errors are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenreria.Setup
{
	public sealed class JsonSettings : AppSettings
	{
		private readonly string _filePath;
		public JsonSettings(IFileSystem fileSystem, string filePath)
		{
			FileSystem = fileSystem;
			_filePath = filePath;
			// Loads the file once at construction, so values are available before the first read.
			Refresh();
		}

		public IFileSystem FileSystem { get; }


		protected override Dictionary<string, object> GetPersistedContainer()
		{
			if (FileSystem.File.Exists(_filePath))
			{
				var container = FileSystem.File.ReadAllText(_filePath);
				if (!String.IsNullOrEmpty(container))
				{
					// Reading uses SettingsTypeBinder to limit which types named in the JSON can
					// be created.
					var settings = new JsonSerializerSettings()
					{
						TypeNameHandling = TypeNameHandling.Auto,
						TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
						SerializationBinder = new SettingsTypeBinder(),
						Error = (sender, args) =>
						{
							args.ErrorContext.Handled = true;
						}
					};
					return JsonConvert.DeserializeObject<Dictionary<string, object>>(container, settings);
				}
			}
			return null;
		}

		protected override void PersistContainer(Dictionary<string, object> container)
		{
			try
			{
				var settings = new JsonSerializerSettings()
				{
					TypeNameHandling = TypeNameHandling.Auto,
					TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
				};
				var text = JsonConvert.SerializeObject(container, Formatting.Indented, settings);
				// The IO and access catches below keep a failed write from propagating out of
				// Persist.
				FileSystem.File.WriteAllText(_filePath, text);
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}

		private sealed class SettingsTypeBinder : DefaultSerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = base.BindToType(assemblyName, typeName);
				if (!IsAllowed(type))
					throw new JsonSerializationException("Type not permitted in settings: " + typeName);
				return type;
			}

			private static bool IsAllowed(Type type)
			{
				// Arrays are judged by their element type, so int[] is accepted and an array of
				// any refused type is not.
				if (type.IsArray)
					return IsAllowed(type.GetElementType());
				if (type.IsGenericType)
				{
					var definition = type.GetGenericTypeDefinition();
					// A generic type needs its definition to be a System.Collections.Generic type,
					// Nullable<> or an app type, and every type argument to be accepted in turn.
					if (definition.Namespace != "System.Collections.Generic" && definition != typeof(Nullable<>) && !IsAppType(definition))
						return false;
					foreach (var argument in type.GetGenericArguments())
						if (!IsAllowed(argument))
							return false;
					return true;
				}
				// Non-generic types are limited to object, primitives, enums, a few common value
				// types, and types from this assembly or the AppSettings assembly.
				return type == typeof(object) || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
					|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
					|| type == typeof(Guid) || IsAppType(type);
			}

			private static bool IsAppType(Type type)
			{
				return type.Assembly == typeof(JsonSettings).Assembly || type.Assembly == typeof(AppSettings).Assembly;
			}
		}
	}
}
