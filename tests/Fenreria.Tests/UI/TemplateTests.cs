using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Fenreria.Tests.UI
{
    /// <summary>
    /// The second program's views: each ribbon group's and workspace's template (a XAML file under a part's Templates
    /// folder), as EvsaLix.UI's shell loads it by the pack URI of its part's UITemplates class.
    /// </summary>
    public class TemplateTests
    {
        /// <summary>
        /// Each template is a resource of the assembly that its URI names, at the URI's path, and each of its
        /// DataTemplates binds to properties that its DataType has (read from the built assemblies' metadata, as the
        /// view models' WPF base classes do not load under Mono).
        /// </summary>
        [Fact]
        public void Each_template_is_a_resource_of_the_assembly_its_URI_names_and_binds_to_members_of_its_view_model()
        {
            var files = Directory.EnumerateFiles(ProgramRunner.RepositoryRoot, "*.xaml", SearchOption.AllDirectories)
                .Where(file => Path.GetFileName(Path.GetDirectoryName(file)) == "Templates" && !file.Contains(Path.DirectorySeparatorChar + "tests" + Path.DirectorySeparatorChar))
                .ToList();
            var references = Directory.GetFiles(ProgramRunner.BinFolder, "*.dll")
                .Concat(Directory.GetFiles(Path.Combine(ReferenceAssemblies, ".NETFramework", "v4.8"), "*.dll"))
                .Concat(new[] { typeof(object).Assembly.Location })
                .GroupBy(Path.GetFileName).Select(g => g.First());
            Assert.NotEmpty(files);
            var assemblyNames = files.ToDictionary(file => file, file => Path.GetFileNameWithoutExtension(Directory.GetFiles(ProjectFolder(file), "*.csproj").Single()));
            var uris = TemplateUris(assemblyNames.Values.Distinct().ToArray());
            using (var context = new MetadataLoadContext(new PathAssemblyResolver(references), "mscorlib"))
            {
                foreach (var file in files)
                {
                    var assemblyName = assemblyNames[file];
                    var path = "Templates/" + Path.GetFileName(file);
                    var assembly = context.LoadFromAssemblyName(assemblyName);
                    Assert.Contains(path.Replace(".xaml", ".baml").ToLowerInvariant(), ProgramRunner.ComponentResources(assembly));
                    Assert.Contains($"pack://application:,,,/{assemblyName};component/{path}", uris);
                    CheckBindings(XDocument.Load(file).Root, null, assembly, context, file);
                }
            }
        }

        private static string ReferenceAssemblies =>
            typeof(TemplateTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ReferenceAssemblies").Value;

        private static string ProjectFolder(string file)
        {
            var folder = Path.GetDirectoryName(file);
            while (!Directory.GetFiles(folder, "*.csproj").Any())
            {
                folder = Path.GetDirectoryName(folder);
            }

            return folder;
        }

        /// <summary>
        /// The URIs of the assemblies' UITemplates classes, as the loaders hand them to the shell (read in an application
        /// domain of their own, which loads the assemblies from bin/ and is unloaded).
        /// </summary>
        private static string[] TemplateUris(string[] assemblyNames)
        {
            var domain = AppDomain.CreateDomain(nameof(TemplateUris), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("names", assemblyNames);
                domain.DoCallBack(() =>
                {
                    ProgramRunner.RegisterPackScheme();
                    var types = ((string[])AppDomain.CurrentDomain.GetData("names")).SelectMany(name =>
                    {
                        try
                        {
                            return Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, name + ".dll")).GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            return e.Types.Where(t => t != null).ToArray();
                        }
                    });
                    AppDomain.CurrentDomain.SetData("uris", types.Where(t => t.Name.EndsWith("UITemplates"))
                        .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static))
                        .Select(p => ((global::EvsaLix.UI.Templating.UITemplate)p.GetValue(null)).Source.OriginalString).ToArray());
                });
                return (string[])domain.GetData("uris");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary> The bindings of an element and its children against the DataType of the template around them. </summary>
        private static void CheckBindings(XElement element, Type dataType, Assembly assembly, MetadataLoadContext context, string file)
        {
            if (element.Name.LocalName == "DataTemplate" && element.Attribute("DataType") is XAttribute typeName)
            {
                dataType = ResolveType(element, typeName.Value, assembly, context);
                Assert.True(dataType != null, $"{file}: {typeName.Value}");
            }

            if (dataType != null)
            {
                var paths = element.Attributes().Select(a => a.Value).Where(v => v.StartsWith("{Binding ") && !Regex.IsMatch(v, "RelativeSource|ElementName|Source="))
                    .Select(v => Regex.Match(v, @"^\{Binding (?:Path=)?([\w.]+) *[,}]").Groups[1].Value)
                    .Concat(element.Name.LocalName == "Binding" && element.Attribute("RelativeSource") == null ? new[] { (string)element.Attribute("Path") } : new string[0]);
                foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)))
                {
                    var type = dataType;
                    foreach (var member in path.Split('.'))
                    {
                        type = FindProperty(type, member)?.PropertyType;
                        Assert.True(type != null, $"{file}: {dataType.Name} has no {path}");
                    }
                }
            }

            foreach (var child in element.Elements())
            {
                CheckBindings(child, dataType, assembly, context, file);
            }
        }

        private static PropertyInfo FindProperty(Type type, string name) =>
            new[] { type }.Concat(type.GetInterfaces()).Select(t => t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)).FirstOrDefault(p => p != null);

        private static Type ResolveType(XElement element, string markup, Assembly assembly, MetadataLoadContext context)
        {
            var name = Regex.Match(markup, @"\{x:Type (\w+):(\w+)\}");
            var clr = element.GetNamespaceOfPrefix(name.Groups[1].Value).NamespaceName;
            var parts = Regex.Match(clr, @"clr-namespace:([\w.]+)(?:;assembly=([\w.]+))?");
            var owner = parts.Groups[2].Success ? context.LoadFromAssemblyName(parts.Groups[2].Value) : assembly;
            return owner.GetType(parts.Groups[1].Value + "." + name.Groups[2].Value);
        }
    }
}
