/*
 * Represents a STUN message as a 20-byte header plus a list of attributes. Parsing reads the
 * header from the stream, then reads attributes until their summed sizes reach the header length.
 * Serialize sets the header length from the attributes and only then writes the header in front of
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    public class SMessage
    {
        public MessageHeader header = new MessageHeader();
        public List<SAttribute> attributes = new List<SAttribute>();

        public SMessage()
        {
            header = new MessageHeader();
        }

        public SMessage(Stream stream)
        {
            header = new MessageHeader(stream);
            // Sizes are counted with AttributeLength, which includes each attribute's 4-byte
            // header and padding. A header length of 0 reads no attributes at all.
            for (int readed = 0; readed < header.Length;)
            {
                var attribute = new SAttribute(stream, this);
                readed += attribute.AttributeLength;
                attributes.Add(attribute);
            }
        }

        public byte[] Serialize()
        {
            var attrs = attributes.Select(a => a.Serialize());
            // The header length leaves out the 20-byte header itself. For example, attributes of 8
            // and 12 bytes give a length of 20 and a 40-byte message.
            header.Length = (ushort)attrs.Sum(a => a.Length);
            byte[] data = new byte[header.Length + 20];
            int position = 20;
            foreach (var attr in attrs)
            {
                Array.Copy(attr, 0, data, position, attr.Length);
                position += attr.Length;
            }
            // The header is serialized after its Length is set, so the copied bytes carry the
            // updated value.
            Array.Copy(header.Serialize(), 0, data, 0, 20);
            return data;
        }

        public override string ToString()
        {
            return string.Format("{0}\n{1}", header, string.Join("\n", attributes.Select(a => a.ToString())));
        }
    }
}
