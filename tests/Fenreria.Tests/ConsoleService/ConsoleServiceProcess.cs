using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Fenreria.Tests.ConsoleService
{
    /// <summary>
    /// The console service as a user starts it here (mono Fenreria.ConsoleService.exe --nokill), from
    /// the tests' output folder, serving until it is disposed; what it prints is kept. Its environment
    /// (NAME=value), which the data servers that it starts take, may name the device stand-ins' cameras.
    /// </summary>
    public sealed class ConsoleServiceProcess : IDisposable
    {
        private readonly StringBuilder _output = new StringBuilder();
        private readonly Process _service;

        public ConsoleServiceProcess(params string[] environment)
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "Fenreria.ConsoleService.exe")}\" --nokill")
            {
                UseShellExecute = false,
                // The service serves until its input ends.
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + ProgramRunner.NewTempFolder();
            foreach (var setting in environment)
            {
                info.EnvironmentVariables[setting.Split('=')[0]] = setting.Substring(setting.IndexOf('=') + 1);
            }
            var ready = new ManualResetEventSlim();
            _service = Process.Start(info);
            DataReceivedEventHandler collect = (sender, args) =>
            {
                if (args.Data == null) return;
                lock (_output) _output.AppendLine(args.Data);
                // The service logs its channel, and its host says that it runs once the service's start returned.
                if (args.Data.Contains("Server is running with channel") || args.Data.Contains("service is now running")) ready.Set();
            };
            _service.OutputDataReceived += collect;
            _service.ErrorDataReceived += collect;
            _service.BeginOutputReadLine();
            _service.BeginErrorReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "the service did not open its channel:\n" + Output);
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary> Ends the service as end of input does at a console; returns its exit code. </summary>
        public int Stop()
        {
            _service.StandardInput.Close();
            Assert.True(_service.WaitForExit(30000), "the service did not stop:\n" + Output);
            _service.WaitForExit();
            return _service.ExitCode;
        }

        public void Dispose()
        {
            if (!_service.HasExited)
            {
                _service.Kill();
                _service.WaitForExit(10000);
            }
            _service.Dispose();
        }
    }
}
