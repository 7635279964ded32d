/*
 * Checks STUN message encoding in both directions. One test serializes a request with a SOFTWARE
 * attribute and parses it back, and the other parses fixed response bytes and decodes an
 * XOR-MAPPED-ADDRESS.
 */
using System.IO;
using System.Linq;
using System.Net;
using pilot_agent.NetworkTests.STUN_TURN;
using Xunit;

namespace pilot_agent.Tests
{
    public class StunTests
    {
        [Fact]
        public void RequestWithSoftware_SerializesAndParsesBack()
        {
            SMessage request = new SMessage();
            // The attribute is built against its owning message and must still be added to
            // attributes to be serialized.
            SAttribute software = new SAttribute(AttributeType.SOFTWARE, request);
            software.SetSoftware("PILOT_AGENT");
            request.attributes.Add(software);

            byte[] bytes = request.Serialize();

            // Binding Request, 16 attribute bytes (11 padded to 12, plus 4), magic cookie.
            Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x10, 0x21, 0x12, 0xA4, 0x42 }, bytes.Take(8));
            // 36 bytes: the 20-byte STUN header plus the 16 attribute bytes.
            Assert.Equal(36, bytes.Length);
            SMessage parsed = new SMessage(new MemoryStream(bytes));
            // The transaction id must survive the round trip unchanged.
            Assert.Equal(request.header.TransactionId, parsed.header.TransactionId);
            SAttribute attribute = Assert.Single(parsed.attributes);
            Assert.Equal(AttributeType.SOFTWARE, attribute.Type);
            Assert.Equal("PILOT_AGENT", attribute.GetSoftware());
        }

        [Fact]
        public void XorMappedAddress_DecodesAddressAndPort()
        {
            // The length field, 0x000C, matches the 12 bytes of the attribute array appended
            // below, and bytes 1 to 12 fill the transaction id.
            byte[] header = { 0x01, 0x01, 0x00, 0x0C, 0x21, 0x12, 0xA4, 0x42, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            // 192.0.2.1:32853 XORed with the magic cookie.
            byte[] attribute = { 0x00, 0x20, 0x00, 0x08, 0x00, 0x01, 0xA1, 0x47, 0xE1, 0x12, 0xA6, 0x43 };

            SMessage response = new SMessage(new MemoryStream(header.Concat(attribute).ToArray()));

            Assert.Equal(new IPEndPoint(IPAddress.Parse("192.0.2.1"), 32853), response.attributes[0].GetXorMappedAddress());
        }
    }
}
