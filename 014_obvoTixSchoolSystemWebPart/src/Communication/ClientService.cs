using System.Net.NetworkInformation;

namespace obvoTix.School.SystemWebPart.Communication
{
    internal static class ClientService
    {
        /// <summary>
        /// True when the PC answers a ping (as the computer sync of 013 checks it).
        /// </summary>
        internal static bool PingClient(string ipAdress)
        {
            try
            {
                return new Ping().Send(ipAdress).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
