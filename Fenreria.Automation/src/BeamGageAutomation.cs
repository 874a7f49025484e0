/*
 * Finds or launches application instances for automation clients over remoting. GetV5Instance(id)
 * asks the app manager for a registered instance, checks that it still answers, and deletes stale
 * entries. The launching overload returns a live instance if one exists. Otherwise it starts the
 * product executable, waits on _appReady until the app manager calls InstanceAdded with the same
 * id, then looks the instance up again. The two-argument overload tries BSTONE before BGP_.
 */
using System;
using Fenreria.Remoting;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.TreePattern;
using System.Runtime.Remoting;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Fenreria.Interfaces;

namespace Fenreria.Automation
{
	public sealed class BeamGageAutomation : SingletonRefObject, IAutomationAppServer, Fenreria.Interfaces.ConsoleService.IAutomationClient, IDisposable
	{
		/// <summary>
		/// WaitOne reads this as milliseconds, so 100,000 gives 100 seconds.
		/// </summary>
		private const int _appTimeout = 100000; // ~ 2 mins

		private IConsoleChannel _consoleChannel;
		private IRemotingChannel _channel;
		/// <summary>
		/// InstanceAdded signals this event; being auto-reset, it releases one wait and then clears
		/// itself.
		/// </summary>
		private readonly AutoResetEvent _appReady = new AutoResetEvent(false);
		/// <summary>
		/// Id of the instance being launched; InstanceAdded ignores registrations for any other id.
		/// </summary>
		private string _startingApp = string.Empty;

		public BeamGageAutomation()
			: this(ConsoleChannel.Default, ChannelBuilder.Default)
		{
		}

		public BeamGageAutomation(IConsoleChannel consoleChannel, IChannelBuilder channelBuilder)
		{
			this.CommonConstructor(consoleChannel, channelBuilder);
		}

		private void CommonConstructor(IConsoleChannel consoleChannel, IChannelBuilder channelBuilder)
		{
			if (channelBuilder == null) throw new ArgumentNullException("channelBuilder");

			this._consoleChannel = consoleChannel;
			this._channel = channelBuilder.BuildChannel("BGAutomation");
		}

		public IAutomationCLT GetV5Instance(string id, ServerTypes appType, bool showGui)
		{
			// Rejects null, empty or spaced ids, because the id is appended to the command line,
			// where a space would split it into separate arguments.
			if (string.IsNullOrEmpty(id) || id.Contains(" "))
			{
				throw new V5AppServerException("Application ID must not contain white space!");
			}

			IAutomationCLT runningInstance = this.GetV5Instance(id);

			if (runningInstance != null) return runningInstance;

			string exe = this.GetExe(appType);
			// Returns null rather than throwing when no install root or executable is found, which
			// lets the two-argument overload fall through to BGP_.
			if (string.IsNullOrEmpty(exe) || !File.Exists(exe))
			{
				return null;
			}

			// The callback is registered before the process starts, so an InstanceAdded call that
			// arrives early is not lost.
			this.AppManager.AddCallback(this);
			string arguments = "-yes_gui ";
			if (!showGui)
			{
				arguments = "-no_gui ";
			}

			Process process = new Process();
			process.StartInfo.FileName = exe;
			// With showGui false and id cam1, the arguments are -no_gui cam1.
			process.StartInfo.Arguments = arguments + id;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.Verb = "runas";
			this._startingApp = id;
			process.Start();

			if (!this._appReady.WaitOne(_appTimeout))
			{
				try
				{
					// Could fail if other app crashed and remoting lost.
					this.AppManager.RemoveCallback(this);
				}
				catch (System.Runtime.Remoting.RemotingException)
				{
					// OK. nothing to do.
				}
				catch (System.Net.Sockets.SocketException)
				{
					// OK. nothing more to do.
				}

				throw new V5AppServerException("Application failed to start");
			}

			this.AppManager.RemoveCallback(this);

			// The instance is looked up again through the app manager so that the liveness check
			// applies to the newly started instance.
			return this.GetV5Instance(id);
		}

		public IAutomationCLT GetV5Instance(string id, bool showGui)
		{
			// BSTONE is tried first. BGP is used only when no BSTONE instance could be found
			// or started.
			IAutomationCLT ret = this.GetV5Instance(id, ServerTypes.BSTONE, showGui);
			if (ret != null)
			{
				return ret;
			}

			return this.GetV5Instance(id, ServerTypes.BGP_, showGui);
		}

		/// <summary>
		/// Searches for the spciefied BeamGage instance.
		/// </summary>
		/// <param name="id">BeamGage instance name.</param>
		/// <returns>Returns the interface to the specified BeamGage instance.</returns>
		public IAutomationCLT GetV5Instance(string id)
		{
			IAutomationCLT instance = this.AppManager.GetV5Instance(id) as IAutomationCLT;

			if (instance != null)
			{
				if (this.IsAlive(instance))
				{
					return instance;
				}

				// An instance that no longer answers is removed from the app manager before null
				// is returned.
				this.AppManager.DeleteV5Instance(id);
			}

			return null;
		}

		/// <summary>
		/// Gets a list of all running BeamGage instances.
		/// </summary>
		/// <returns>Returns a string array of running BeamGage instances.</returns>
		public string[] GetV5Instances()
		{
			return this.AppManager.GetV5Instances();
		}

		private string GetExe(ServerTypes appType)
		{
			string root = ConsoleRegistryHelper.TryFindProductRoot(appType.ToString(), null);
			if (root == null)
			{
				return null;
			}

			return Path.Combine(root, "Fenreria.Version5.exe");
		}

		public void InstanceAdded(string id)
		{
			if (this._startingApp == id)
			{
				this._appReady.Set();
			}
		}

		private IAutomationAppManager AppManager
		{
			get { return this._consoleChannel.GetAutomationAppManager(); }
		}

		public void Dispose()
		{
			if (this._appReady != null) this._appReady.Dispose();
			this._channel.Dispose();
		}

		private bool IsAlive(IAutomationCLT remotingInterface)
		{
			try
			{
				// Any exception, such as a lost remoting connection, counts as not alive.
				return (remotingInterface.GetInterfaceX("AUTOMATION_INSTANCE")) != null;
			}
			catch
			{
				return false;
			}
		}
	}
}
