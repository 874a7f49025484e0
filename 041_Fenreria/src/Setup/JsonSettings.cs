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
					var settings = new JsonSerializerSettings()
					{
						TypeNameHandling = TypeNameHandling.Auto,
						TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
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
				FileSystem.File.WriteAllText(_filePath, text);
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
	}
}
