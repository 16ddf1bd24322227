/*
 * Serializes a rotation command: the header followed by TargetSpeed as a four-byte float, which
 * matches DataSize 4.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.IO;

    public class RunRot
    {
        public MessageHeader header = new MessageHeader();
        public float TargetSpeed;


        public RunRot()
        {
            header.CommandName = "RunRot";
            header.DataSize = 4;
            header.MessageNumber = TaskID.RunRot;

        }

        /// <summary>
        /// The header bytes come from MessageHeader.ToByteArray, so the total is their length plus
        /// four.
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(this.header.ToByteArray());
            binaryWriter.Write(this.TargetSpeed);

            binaryWriter.Flush();

            return addressStream.ToArray();

        }

    }
}
