/*
 * Holds one STUN attribute as its raw wire bytes: a 4-byte header with a big-endian type and value
 * length, followed by the value padded to a multiple of four. An attribute is either read from a
 * stream, header first and then the padded value, or created empty from a type and filled through
 * Variable. Type, Length and Variable all read and write the same buffer, and Serialize returns
 * that buffer itself rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    public class SAttribute
    {
        public SMessage Owner { get; private set; }
        /// <summary>
        /// Starts as the bare 4-byte header. The stream constructor and the Variable setter resize
        /// it to 4 plus the value length rounded up to a multiple of four.
        /// </summary>
        byte[] data = new byte[4];
        static readonly Dictionary<AttributeType, Type> handlers = new Dictionary<AttributeType, Type>
        {
            {AttributeType.SOFTWARE,typeof(AttributeSoftware) },
        };
        public SAttribute(Stream stream, SMessage owner)
        {
            // Read header
            stream.Read(data, 0, 4);
            var len = this.Length;
            // Padding example: a length of 5 gives (4 - 1) % 4 = 3 extra bytes, so 8 are read
            // after the header. A length of 8 gives (4 - 0) % 4 = 0.
            int excess = (4 - len % 4) % 4;
            var messageLength = len + excess;
            Array.Resize(ref data, messageLength + 4);
            stream.Read(data, 4, messageLength);
            Owner = owner;
        }

        public SAttribute(AttributeType type, SMessage owner)
        {
            // Only the type bytes are written, so Length stays 0 until Variable is assigned.
            this.Type = type; Owner = owner;
        }

        public AttributeType Type
        {
            get
            {
                return (AttributeType)((data[0] << 8) | data[1]);
            }
            protected set
            {

                data[0] = (byte)(((ushort)value >> 8) & 0xFF);
                data[1] = (byte)((ushort)value & 0xFF);
            }

        }
        /// <summary>
        /// The unpadded value length as stored in the header. AttributeLength is the whole buffer,
        /// header and padding included.
        /// </summary>
        public ushort Length
        {
            get
            {
                return (ushort)((data[2] << 8) | data[3]);
            }
            private set
            {
                data[2] = (byte)((value >> 8) & 0xFF);
                data[3] = (byte)(value & 0xFF);
            }
        }
        public ushort AttributeLength
        {
            get
            {
                return (ushort)data.Length;
            }
        }
        public byte[] Variable
        {
            get
            {
                // Returns a copy of the unpadded value, so changing the result does not alter the
                // stored bytes.
                byte[] value = new byte[Length];
                Array.Copy(data, 4, value, 0, value.Length);
                return value;
            }
            set
            {
                // Length is written before the resize, and the resize keeps the header bytes. For
                // example, a 6-byte value gets 2 padding bytes and a 12-byte buffer.
                this.Length = (ushort)value.Length;
                int excess = (4 - Length % 4) % 4;
                Array.Resize(ref data, this.Length + excess + 4);
                Array.Copy(value, 0, data, 4, value.Length);
            }
        }

        public byte[] Serialize()
        {
            return data;
        }
        public override string ToString()
        {
            return $"{this.Type} {this.Length} bytes: {string.Join(",", this.Variable.Select(v => v.ToString("X2")))}";
        }


    }

}
