/*
 * Serializes a Movable-task command that carries a single float position after the header.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.IO;

    internal class RunTbMvHz
    {
        public MessageHeader Header = new MessageHeader();
        /// <summary>
        /// A four-byte float, where RunTbMvVt sends an int position.
        /// </summary>
        public float AbsolutePosition;

        public RunTbMvHz()
        {
            this.Header.CommandName = "RunTbMvHz";
            this.Header.DataSize = 4;
            this.Header.MessageNumber = TaskID.Movable;

        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(this.Header.ToByteArray());
            binaryWriter.Write(this.AbsolutePosition);

            binaryWriter.Flush();

            return addressStream.ToArray();
        }
    }
}
