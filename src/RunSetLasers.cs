/*
 * Serializes a laser command as the header plus a four-byte laserState.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.IO;

    internal class RunSetLasers
    {
        public MessageHeader header = new MessageHeader();
        public Int32 laserState;
        public RunSetLasers()
        {
            header.CommandName = "RunSetLasers";
            // Uses the Movable task ID, which RunTbMvHz and RunTbMvVt also use, so the message
            // number alone does not tell these commands apart.
            header.MessageNumber = TaskID.Movable;
            header.DataSize = 4;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(header.ToByteArray());
            binaryWriter.Write(laserState);

            return addressStream.ToArray();
        }
    }
}
