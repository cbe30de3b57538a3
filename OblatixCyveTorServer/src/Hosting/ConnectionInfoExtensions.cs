/*
 * Decides whether a connection is local: when both addresses are known they must be equal;
 * otherwise a missing or loopback remote address counts as local.
 */
using Microsoft.AspNetCore.Http;
using System.Net;

namespace Oblatix.CyveTor.Server.Hosting
{
    public static class ConnectionInfoExtensions
    {
        public static bool IsLocal(this ConnectionInfo connection)
        {
            if(connection.RemoteIpAddress != null && connection.LocalIpAddress != null)
            {
                return connection.RemoteIpAddress.Equals(connection.LocalIpAddress);
            }
            return connection.RemoteIpAddress == null || IPAddress.IsLoopback(connection.RemoteIpAddress);
        }
    }
}
