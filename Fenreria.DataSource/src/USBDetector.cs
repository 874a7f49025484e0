/*
 * Watches Windows Plug and Play devices through WMI and raises DevicePluggedIn or DeviceUnplugged
 * only when the device's vendor and product ids match those given to the constructor. The
 * constructor starts one watcher for creation events and one for deletion events. Each arriving
 * event's TargetInstance is parsed by GetDeviceId into a (vendor, product) pair and compared with
 * the stored ids. Dispose stops and releases both watchers. On non-Windows platforms no watcher is
 * created and neither event is ever raised.
 */
using System;
using System.Globalization;
using System.Management;

namespace Fenreria.DataSource
{
	public sealed class USBDetector : IDisposable
	{
		const string FilterQuery = "TargetInstance ISA 'Win32_PnPEntity'";
		const string TargetInstanceEventName = "TargetInstance";
		const string PlugEventName = "__InstanceCreationEvent";
		const string UnPlugEventName = "__InstanceDeletionEvent";
		const string DeviceIdPropertyName = "DeviceId";

		private readonly int _productId;
		private readonly int _vendorId;
		private ManagementEventWatcher _plugInWatcher;
		private ManagementEventWatcher _unplugWatcher;

		public USBDetector(int vendorId, int productId)
		{
			_vendorId = vendorId;
			_productId = productId;

			// The watchers are WMI's, which is Windows': elsewhere (Mono has none) no plug event
			// comes.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}

			// The two-second span is the WQL WITHIN polling interval, so a plug or unplug may be
			// reported up to about that long after it happens.
			var plugInQuery = new WqlEventQuery(PlugEventName, TimeSpan.FromSeconds(2), FilterQuery);
			_plugInWatcher = new ManagementEventWatcher(plugInQuery);
			_plugInWatcher.EventArrived += WhenDeviceIsPluggedIn;
			_plugInWatcher.Start();

			var unplugQuery = new WqlEventQuery(UnPlugEventName, TimeSpan.FromSeconds(2), FilterQuery);
			_unplugWatcher = new ManagementEventWatcher(unplugQuery);
			_unplugWatcher.EventArrived += WhenDeviceIsUnplugged;
			_unplugWatcher.Start();
		}

		public void Dispose()
		{
			// The null-conditional calls let Dispose run twice, or after the constructor skipped
			// the watchers, without throwing.
			_plugInWatcher?.Stop();
			_plugInWatcher?.Dispose();
			_plugInWatcher = null;
			_unplugWatcher?.Stop();
			_unplugWatcher?.Dispose();
			_unplugWatcher = null;
		}

		public event EventHandler DevicePluggedIn;
		public event EventHandler DeviceUnplugged;

		/// <summary>
		/// Expects a DeviceId of exactly three backslash-separated parts, with the middle part
		/// shaped VID_xxxx&amp;PID_xxxx in hex; for example USB\VID_1234&amp;PID_ABCD\serial gives
		/// (0x1234, 0xABCD), that is (4660, 43981). A missing value, another part count, fewer than
		/// two ampersand pieces or non-hex digits all return null.
		/// </summary>
		private Tuple<int, int> GetDeviceId(ManagementBaseObject targetInstance)
		{
			foreach (var prop in targetInstance.Properties)
			{
				Console.WriteLine($"{prop.Name}: {prop.Value}");
			}

			var deviceId = targetInstance.Properties[DeviceIdPropertyName];
			var deviceIdValue = deviceId.Value as string;

			var deviceIds = deviceIdValue?.Split('\\');

			if (deviceIds != null && deviceIds.Length == 3)
			{
				var oid = deviceIds[1].Split('&');
				if (oid.Length >= 2
					&& int.TryParse(oid[0].Replace("VID_", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int vid)
					&& int.TryParse(oid[1].Replace("PID_", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int pid))
				{
					return new Tuple<int, int>(vid, pid);
				}
			}

			return null;
		}

		private void WhenDeviceIsPluggedIn(object sender, EventArrivedEventArgs e)
		{
			var targetInstance = e.NewEvent[TargetInstanceEventName] as ManagementBaseObject;
			if (targetInstance == null) return;

			var pid = GetDeviceId(targetInstance);
			// When pid is null the first comparison is false, so the && short-circuits before
			// pid.Item2 is read.
			if (pid?.Item1 == _vendorId && pid.Item2 == _productId) DevicePluggedIn?.Invoke(this, EventArgs.Empty);
		}

		private void WhenDeviceIsUnplugged(object sender, EventArrivedEventArgs e)
		{
			var targetInstance = e.NewEvent[TargetInstanceEventName] as ManagementBaseObject;
			if (targetInstance == null) return;

			var pid = GetDeviceId(targetInstance);
			if (pid?.Item1 == _vendorId && pid.Item2 == _productId) DeviceUnplugged?.Invoke(this, EventArgs.Empty);
		}
	}
}
