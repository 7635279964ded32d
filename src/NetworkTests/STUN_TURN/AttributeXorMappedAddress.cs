/*
 * Decodes an XOR-mapped address attribute by undoing the XOR with the STUN magic cookie and, for
 * IPv6, also with the owning message's transaction ID.
 */
using System;
using System.Net;
namespace pilot_agent.NetworkTests.STUN_TURN
{
    public static class AttributeXorMappedAddress
    {
        private static readonly byte[] magicCookieBytes = { 0x21, 0x12, 0xA4, 0x42 };

        public static IPEndPoint GetXorMappedAddress(this SAttribute attribute)
        {
            byte[] variable = attribute.Variable;
            // Skip zero, read family
            AddressFamily family = (AddressFamily)variable[1];
            // The port is XORed with the first two cookie bytes and read big-endian.
            ushort port = (ushort)(((variable[2] << 8) | variable[3]) ^ ((magicCookieBytes[0] << 8) | magicCookieBytes[1]));
            int addressLength = variable.Length - 4;

            byte[] address = new byte[addressLength];
            Array.Copy(variable, 4, address, 0, address.Length);
            // The first four address bytes are always XORed with the cookie. For IPv6, the bytes
            // after them are XORed with the transaction ID, which needs the attribute's Owner and
            // its header.
            for (int i = 0; i < 4; i++)
            {
                address[i] ^= magicCookieBytes[i];
            }
            if (family == AddressFamily.IPv6)
            {
                byte[] transactionId = attribute.Owner.header.TransactionId;
                for (int i = 0; i < transactionId.Length; i++)
                {
                    address[i + 4] ^= transactionId[i];
                }
            }
            return new IPEndPoint(new IPAddress(address), port);
        }
    }
}
