/*
 * Draws random ports from 10000 upward until one has no active TCP listener, and reports whether a
 * given port has a listener.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace AnalyzeUI.Engine.Helpers;

public static class PortHelper
{
    public static int RandomPort()
    {
        int port;
        do
        {
            port = LUE.Helpers.RandomRNG.Next(10000, 65535);
        }
        while (IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(p => p.Port == port));
        return port;
    }

    public static bool IsUsing(int port)
    {
        return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(a => a.Port == port);
    }
}
