/*
 * Serializes a Movable-task command: the header, an int absolutePosition, then 32 zero chars that
 * BinaryWriter writes as 32 zero bytes, giving the 36 bytes set in DataSize.
 */
using System;
using System.Linq;
using System.IO;

namespace ZaldaLor
{
    internal class RunTbMvVt
    {
        public MessageHeader header = new MessageHeader();
        public int absolutePosition;
        public char[] unused;
        public RunTbMvVt()
        {
            header.CommandName = "RunTbMvVt";
            header.MessageNumber = TaskID.Movable;
            header.DataSize = 36;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(header.ToByteArray());
            binaryWriter.Write(this.absolutePosition);
            // Recreated on every call, so any value assigned to unused is never sent.
            unused = new char[8 * 4];
            unused.Initialize();
            binaryWriter.Write(unused);
            binaryWriter.Flush();

            return addressStream.ToArray();
        }
    }
}
