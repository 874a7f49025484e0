using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;

namespace Fenreria.Shared
{
	/// <summary>
	/// Identifies one power meter, as its driver's enumerator finds it: ToString joins maker, model,
	/// serial and driver file with "~" and is its identity for equality, so a meter restored from a
	/// setup (those four only) equals the one found again.
	/// </summary>
	[Serializable]
	public class PMInfo : IPMInfo
	{
		public PMInfo()
		{
		}

		public PMInfo(string manufacturer, string modelNumber, string serialNumber, bool externalTrigger, string fileName)
		{
			Manufacturer = manufacturer;
			ModelNumber = modelNumber;
			SerialNumber = serialNumber;
			ExternalTrigger = externalTrigger;
			FileName = fileName;
		}

		public string Manufacturer { get; set; }
		public string ModelNumber { get; set; }
		public string SerialNumber { get; set; }
		public string IPAddress { get; set; }
		public bool ExternalTrigger { get; set; }
		public string FileName { get; set; }
		public IList<IChannelInfo> ChannelInfo { get; set; } = new List<IChannelInfo>();

		public string DisplayName => ModelNumber + " #" + SerialNumber;

		public override string ToString()
		{
			return Manufacturer + "~" + ModelNumber + "~" + SerialNumber + "~" + FileName;
		}

		public override bool Equals(object o)
		{
			return o is IPMInfo && ToString() == o.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
