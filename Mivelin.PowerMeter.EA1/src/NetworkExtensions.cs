/*
 * Decides whether an IP address lies on a local subnet. IsInNetwork walks the host's interfaces
 * that are up and of the chosen types, and hands each unicast address with its IPv4 mask to
 * IsMatch, which compares the two addresses byte by byte under that mask.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Mivelin.PowerMeter.EA1
{
    /// <summary>
    /// Tools for TCP network
    /// </summary>
	public static class NetworkExtensions
	{
        /// <summary>
        /// Checks whether the address lies in the subnet of an active local network interface
        /// </summary>
        public static bool IsInNetwork(this IPAddress ipAddress, Collection<NetworkInterfaceType> _interfaceTypes = null)
        {
            // Without a list, only the Ethernet variants and Wi-Fi are searched, so loopback and
            // tunnel interfaces are skipped.
            _interfaceTypes = _interfaceTypes ??
                new Collection<NetworkInterfaceType>
                {
                     NetworkInterfaceType.Ethernet,
                     NetworkInterfaceType.FastEthernetT,
                     NetworkInterfaceType.GigabitEthernet,
                     NetworkInterfaceType.Wireless80211
                };

            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.OperationalStatus == OperationalStatus.Up &&
                    _interfaceTypes.Contains(network.NetworkInterfaceType))
                {
                    foreach (UnicastIPAddressInformation addressInfo in network.GetIPProperties().UnicastAddresses)
                    {
                        // Returns at the first matching subnet; false comes only after every
                        // selected interface has been checked.
                        if (IsMatch(ipAddress, addressInfo.Address, addressInfo.IPv4Mask))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether both addresses are equal under the mask
        /// </summary>
        public static bool IsMatch(this IPAddress address1, IPAddress address2, IPAddress mask)
        {
            if (address1 == null || address2 == null || mask == null)
                return false;

            byte[] b1 = address1.GetAddressBytes();
            byte[] b2 = address2.GetAddressBytes();
            byte[] m = mask.GetAddressBytes();
            // Addresses of different families never match, since their byte counts differ (4
            // against 16).
            if (b1.Length != b2.Length || b2.Length != m.Length)
                return false;
            
            for (int i = 0; i < m.Length; i++)
            {
                if ((b1[i] & m[i]) != (b2[i] & m[i]))
                    return false;
            }
            return true;
        }

    }
}
