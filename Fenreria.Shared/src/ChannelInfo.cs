using System;
using Fenreria.Interfaces.PowerMeter;

namespace Fenreria.Shared
{
	/// <summary>
	/// One sensor channel (head) of a power meter: its ID, name and serial, joined with "~" by
	/// ToString, which is its identity for equality. A channel without a head has an empty ID.
	/// </summary>
	[Serializable]
	public class ChannelInfo : IChannelInfo
	{
		public string IDString { get; set; } = string.Empty;
		public string NameString { get; set; } = string.Empty;
		public string SerialNumber { get; set; } = string.Empty;

		public string DisplayName =>
			(string.IsNullOrEmpty(IDString) ? NameString : IDString) +
			(string.IsNullOrEmpty(SerialNumber) ? string.Empty : " #" + SerialNumber);

		public override string ToString()
		{
			return IDString + "~" + NameString + "~" + SerialNumber;
		}

		public override bool Equals(object o)
		{
			return o is IChannelInfo && ToString() == o.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
