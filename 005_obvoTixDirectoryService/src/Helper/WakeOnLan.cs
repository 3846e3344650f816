/*
 * Sends a Wake-on-LAN magic packet over UDP to the computer with the given MAC address.
 * ClientWakeOnLan first normalizes the address through PrepareMacAdress, parses its twelve hex
 * digits into six bytes, then sends six 0xFF bytes followed by sixteen copies of those bytes,
 * reporting success as a bool instead of throwing.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace obvoTix.DirectoryService.Helper
{
    /// <summary>
    /// WakeOnLan
    /// </summary>
    internal class WakeOnLan
    {
        /// <summary>
        /// Send WOL broadcast to computer
        /// </summary>
        /// <param name="macAddress">MACAddress string</param>
        /// <returns>Success bool</returns>
        public static bool ClientWakeOnLan(string macAddress)
        {
            try
            {
                // A null address makes Replace throw, and the catch below turns that into false.
                macAddress = PrepareMacAdress(macAddress);
                if (String.IsNullOrEmpty(macAddress))
                {
                    return false;
                }

                //    header: 6 times 0xFF.
                //    body: 16 times MAC address.
                var macBytes = new byte[6];
                // Two hex digits per byte: "001A2B3C4D5E" gives 0x00, 0x1A, 0x2B, 0x3C, 0x4D,
                // 0x5E; a non-hex pair throws and yields false.
                for (var i = 0; i < 6; i++)
                    macBytes[i] = byte.Parse(macAddress.Substring(i*2, 2), NumberStyles.HexNumber);

                var udpClient = new UdpClient();
                // The broadcast address, unless the appSetting WakeOnLanAddress names another one.
                string address = System.Configuration.ConfigurationManager.AppSettings["WakeOnLanAddress"];
                udpClient.Connect(address == null ? IPAddress.Broadcast : IPAddress.Parse(address), 40000);

                // 102 bytes: the 6-byte header plus 16 copies of 6 bytes; copy i fills offsets i*6
                // to i*6+5, so copy 16 ends at offset 101.
                var packet = new byte[17*6];

                for (var i = 0; i < 6; i++)
                    packet[i] = 0xFF;

                for (var i = 1; i <= 16; i++)
                    for (var j = 0; j < 6; j++)
                        packet[i*6 + j] = macBytes[j];

                udpClient.Send(packet, packet.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string PrepareMacAdress(string macAddress)
        {
            macAddress = macAddress.Replace("-", String.Empty);
            macAddress = macAddress.Replace(":", String.Empty);
            macAddress = macAddress.Replace(".", String.Empty);
            macAddress = macAddress.Replace("_", String.Empty);
            macAddress = macAddress.Replace(" ", String.Empty);
            macAddress = macAddress.Replace(",", String.Empty);
            macAddress = macAddress.Replace(";", String.Empty);

            // Only the length is checked here, e.g. "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E";
            // hex validity is left to byte.Parse.
            if (macAddress.Length != 12)
                return String.Empty;
            return macAddress;
        }
    }
}
