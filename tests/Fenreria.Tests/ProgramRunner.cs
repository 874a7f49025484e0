using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Fenreria.Tests
{
    /// <summary> Runs a built program of the suite under mono, as a user starts it here. </summary>
    public static class ProgramRunner
    {
        public static string RepositoryRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Fenreria.sln"))) dir = dir.Parent;
                return dir?.FullName ?? throw new InvalidOperationException("Fenreria.sln not found above the tests");
            }
        }

        public static string BinFolder => Path.Combine(RepositoryRoot, "bin");

        /// <summary> WPF's pack scheme, which Mono lacks, registered as WPF does. </summary>
        public static void RegisterPackScheme()
        {
            if (!UriParser.IsKnownScheme("pack"))
            {
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }
        }

        /// <summary>
        /// The names of the assembly's WPF resources (its &lt;Name&gt;.g.resources), which a pack URI
        /// (/Name;component/path) names.
        /// </summary>
        public static string[] ComponentResources(Assembly assembly)
        {
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }
        }

        public static string NewTempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "fenreria-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary> Runs exePath under mono in workingDir; returns the exit code and what it printed. </summary>
        public static (int ExitCode, string Output) Run(string exePath, string arguments, string workingDir, Action<ProcessStartInfo> configure = null, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo("mono", $"\"{exePath}\" {arguments}")
            {
                WorkingDirectory = workingDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            configure?.Invoke(info);
            using (var process = Process.Start(info))
            {
                var stderr = process.StandardError.ReadToEndAsync();
                var stdout = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException($"{exePath} did not end");
                }
                return (process.ExitCode, stdout.Result + stderr.Result);
            }
        }
    }
}
