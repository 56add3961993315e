/*
 * Finds the first TCP or UDP port at or above a starting value that no local listener is using.
 * Both methods hold the same named system mutex during the search, so searches in different
 * processes run one at a time.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using Calabash.Util.Win32;


namespace Calabash.App.Common
{
    public class FreePort
    {
        //注意，这个GUID不可修改
        private const string PortReleaseGuid = "519F8A14-7EFB-4D55-A8CC-997374A57D6D";

        public static int FindNextAvailableTCPPort(int startPort)
        {
            int port = startPort;
            bool isAvailable = true;
            Mutex mutex = new Mutex(false, "global/calbash-freeport-obsplus/" + PortReleaseGuid);
            mutex.WaitOne();
            try
            {
                IPGlobalProperties ipGlobalProperties =
                    IPGlobalProperties.GetIPGlobalProperties();
                // A single snapshot of listeners taken before the scan; listeners opened during
                // the scan are not seen.
                System.Net.IPEndPoint[] tcpListeners =
                    ipGlobalProperties.GetActiveTcpListeners();

                // Walks upward one port at a time; for example, startPort 8000 with listeners on
                // 8000 and 8001 returns 8002.
                do
                {
                    if (!isAvailable)
                    {
                        port++;
                        isAvailable = true;
                    }
                    foreach (System.Net.IPEndPoint endpoint in tcpListeners)
                    {
                        if (endpoint.Port == port)
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                }
                while (!isAvailable && port < System.Net.IPEndPoint.MaxPort);


                if (!isAvailable)
                {
                    throw new ApplicationException("Not able to find a free TCP port.");
                }
                return port;
            }
            finally
            {
                // Released in finally so that an exception during the scan does not leave other
                // callers blocked.
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }

        public static int FindNextAvailableUDPPort(int startPort)
        {
            // Same scan as FindNextAvailableTCPPort, run against the active UDP listeners.
            int port = startPort;
            bool isAvailable = true;
            Mutex mutex = new Mutex(false, "global/calbash-freeport-obsplus/" + PortReleaseGuid);
            mutex.WaitOne();
            try
            {
                IPGlobalProperties ipGlobalProperties =
                    IPGlobalProperties.GetIPGlobalProperties();
                System.Net.IPEndPoint[] udpListeners =
                    ipGlobalProperties.GetActiveUdpListeners();
                do
                {
                    if (!isAvailable)
                    {
                        port++;
                        isAvailable = true;
                    }
                    foreach (System.Net.IPEndPoint endpoint in udpListeners)
                    {
                        if (endpoint.Port == port)
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                }
                while (!isAvailable && port < System.Net.IPEndPoint.MaxPort);


                if (!isAvailable)
                {
                    throw new ApplicationException("Not able to find a free TCP port.");
                }
                return port;
            }
            finally
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }

    }
}
