/*
 * Holds one discovered EA-1: its network addresses, the PMInfo built from the discovery reply, and
 * the time it was last heard from, which the enumerator refreshes and uses to age the device out.
 */
using Fenreria.Shared;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Mivelin.PowerMeter.EA1
{
	public class EA1Info
	{
		public PhysicalAddress MACAddress { get; private set; }
		public IPAddress IPAddress { get; private set; }

		public PMInfo PMInfo;
		public DateTime LastCommunication;

		public string SerialNumber => PMInfo?.SerialNumber;
		public string ModelNumber => PMInfo?.ModelNumber;
		public string Name => PMInfo?.DisplayName;

		public bool IsAutoReconnecting { get; set; } = false;

		public EA1Info(string manufacturer, string modelNumber, string serialNumber, bool externalTrigger, string fileName, IPAddress address, PhysicalAddress macAddress)
		{
			PMInfo = new PMInfo(manufacturer, modelNumber, serialNumber, externalTrigger, fileName);
			PMInfo.IPAddress = address.ToString();
			IPAddress = address;
			MACAddress = macAddress;
			LastCommunication = DateTime.Now;
		}

		/// <summary>
		/// True when channel 0's ID string, which the enumerator fills from the reported model,
		/// ends with "(BUSY)"; it requires at least one channel to have been set.
		/// </summary>
		public bool IsInUse => PMInfo.ChannelInfo[0].IDString.EndsWith("(BUSY)");
	}
}
