using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// The 20-byte STUN header: 2 type bytes, 2 length bytes, the magic cookie and a 12-byte
    /// transaction id, all big-endian.
    /// </summary>
    public class MessageHeader
    {
        private static readonly byte[] MagicCookie = { 0x21, 0x12, 0xA4, 0x42 };

        private ushort type;

        /// <summary>
        /// Attribute bytes that follow the header.
        /// </summary>
        public ushort Length { get; set; }

        public byte[] TransactionId { get; private set; }

        /// <summary>
        /// A Binding Request with a random transaction id.
        /// </summary>
        public MessageHeader()
        {
            type = EncodeType(MessageClass.Request, MessageMethod.Binding);
            TransactionId = new byte[12];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(TransactionId);
            }
        }

        /// <summary>
        /// Reads the 20 header bytes from the stream.
        /// </summary>
        public MessageHeader(Stream stream)
        {
            byte[] data = new byte[20];
            int read = 0;
            while (read < data.Length)
            {
                int count = stream.Read(data, read, data.Length - read);
                if (count <= 0)
                    throw new EndOfStreamException("STUN header is incomplete");
                read += count;
            }
            type = (ushort)((data[0] << 8) | data[1]);
            Length = (ushort)((data[2] << 8) | data[3]);
            TransactionId = new byte[12];
            Array.Copy(data, 8, TransactionId, 0, 12);
        }

        private MessageClass Class
        {
            get { return (MessageClass)(((type >> 4) & 0x1) | ((type >> 7) & 0x2)); }
        }

        private MessageMethod Method
        {
            get { return (MessageMethod)((type & 0x000F) | ((type >> 1) & 0x0070) | ((type >> 2) & 0x0F80)); }
        }

        /// <summary>
        /// The class bits sit at positions 4 and 8, between the method bits.
        /// </summary>
        private static ushort EncodeType(MessageClass cls, MessageMethod method)
        {
            int m = (int)method;
            int c = (int)cls;
            return (ushort)((m & 0x000F) | ((m & 0x0070) << 1) | ((m & 0x0F80) << 2) | ((c & 0x1) << 4) | ((c & 0x2) << 7));
        }

        public byte[] Serialize()
        {
            byte[] data = new byte[20];
            data[0] = (byte)(type >> 8);
            data[1] = (byte)type;
            data[2] = (byte)(Length >> 8);
            data[3] = (byte)Length;
            Array.Copy(MagicCookie, 0, data, 4, 4);
            Array.Copy(TransactionId, 0, data, 8, 12);
            return data;
        }

        public override string ToString()
        {
            return $"{Method} {Class} {Length} bytes, transaction {string.Join("", TransactionId.Select(b => b.ToString("X2")))}";
        }
    }
}
