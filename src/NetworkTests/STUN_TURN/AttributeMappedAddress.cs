/*
 * Decodes a STUN mapped-address attribute value into an IPEndPoint.
 */
using System;
using System.Net;
namespace pilot_agent.NetworkTests.STUN_TURN
{
    public static class AttributeMappedAddress
    {
        public static IPEndPoint GetMappedAddress(this SAttribute attribute)
        {

            byte[] variable = attribute.Variable;
            // Skipzero and family
            ushort port = (ushort)((variable[2] << 8) | variable[3]);
            // The address length follows from the value size: an 8-byte value gives a 4-byte IPv4
            // address, and a 20-byte value gives a 16-byte IPv6 address.
            int addressLength = variable.Length - 4;

            byte[] address = new byte[addressLength];
            Array.Copy(variable, 4, address, 0, address.Length);
            return new IPEndPoint(new IPAddress(address), port);
        }
    }
}
