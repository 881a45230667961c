/*
 * Inspects the local network adapters. Every method works on the same filtered set from
 * GetUpInterfaces, which keeps adapters that are up and not loopback. Failures are logged and
 * produce an empty or fallback result instead of throwing. The list from GetAddressIP fits the
 * input of GetMostLikelyUsingIP, and its chosen address fits GetSSIDofIP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Diagnostics;
using log4net;

namespace Zenvitor.ZalveTec.Helper
{
    /// <summary>
    /// Local network addresses and the name of the network (Wi-Fi SSID or connection name).
    /// </summary>
    public static class NetHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(NetHelper));

        /// <summary>
        /// IPv4 addresses of the adapters that are up, loopback excluded.
        /// </summary>
        public static List<string> GetAddressIP()
        {
            var list = new List<string>();
            try
            {
                // All IPv4 addresses of every adapter are added, in enumeration order. An
                // exception partway through returns the partial list gathered so far.
                foreach (var ni in GetUpInterfaces())
                {
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(ua.Address.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            return list;
        }

        /// <summary>
        /// Prefers the address of an adapter with a default gateway that is not virtual.
        /// </summary>
        public static string GetMostLikelyUsingIP(List<string> ips)
        {
            if (ips == null || ips.Count == 0)
            {
                return string.Empty;
            }
            try
            {
                // Only adapters with an IPv4 gateway qualify. OrderBy is stable, so non-virtual
                // adapters come first and keep their enumeration order. The match compares only
                // each adapter's first IPv4 address, so a secondary address listed in ips never
                // matches.
                var ni = GetUpInterfaces()
                    .Where(o => o.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork))
                    .OrderBy(o => IsVirtual(o) ? 1 : 0)
                    .FirstOrDefault(o => ips.Contains(GetIPv4(o)));
                if (ni != null)
                {
                    return GetIPv4(ni);
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            // This fallback, the first entry of ips, is used when no adapter matches or the query
            // throws.
            return ips[0];
        }

        /// <summary>
        /// The Wi-Fi SSID of the adapter holding the address, else the adapter's connection name.
        /// </summary>
        public static string GetSSIDofIP(string ip)
        {
            try
            {
                // The match uses only each adapter's first IPv4 address, as in
                // GetMostLikelyUsingIP.
                var ni = GetUpInterfaces().FirstOrDefault(o => GetIPv4(o) == ip);
                if (ni == null)
                {
                    return string.Empty;
                }
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    var ssid = GetWlanSSID(ni.Name);
                    if (!string.IsNullOrEmpty(ssid))
                    {
                        return ssid;
                    }
                }
                // The adapter's connection name is returned for non-wireless adapters and whenever
                // the SSID lookup finds nothing.
                return ni.Name;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return string.Empty;
            }
        }

        private static IEnumerable<NetworkInterface> GetUpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(o =>
                o.OperationalStatus == OperationalStatus.Up && o.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Returns null when the adapter has no IPv4 address.
        /// </summary>
        private static string GetIPv4(NetworkInterface ni)
        {
            var ua = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
            return ua?.Address.ToString();
        }

        private static bool IsVirtual(NetworkInterface ni)
        {
            // This is a substring match on the lowercased description; any adapter whose
            // description matches none of the words counts as physical.
            var d = (ni.Description ?? string.Empty).ToLower();
            return d.Contains("virtual") || d.Contains("vmware") || d.Contains("hyper-v") || d.Contains("vpn");
        }

        /// <summary>
        /// Reads the SSID of the named wireless connection from "netsh wlan show interfaces" (the
        /// first SSID line after the line naming the connection).
        /// </summary>
        private static string GetWlanSSID(string name)
        {
            var psi = new ProcessStartInfo("netsh", "wlan show interfaces")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                // The output is read to the end before waiting, so the wait only bounds how long
                // exit may take.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(3000);
                bool inInterface = false;
                // Splitting on '\n' leaves '\r' on each line, which Trim removes.
                foreach (var raw in output.Split('\n'))
                {
                    int colon = raw.IndexOf(':');
                    if (colon < 0)
                    {
                        continue;
                    }
                    string key = raw.Substring(0, colon).Trim();
                    // The line is split at the first colon only, so a value that itself contains
                    // colons stays whole.
                    string value = raw.Substring(colon + 1).Trim();
                    // Any line whose value equals the connection name opens the section, whatever
                    // its key.
                    if (value == name)
                    {
                        inInterface = true;
                    }
                    else if (inInterface && key == "SSID")
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }
    }
}
