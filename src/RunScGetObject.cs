/*
 * Serializes an object request: the header followed by dataType and numberOfFiles at four bytes
 * each, which makes up the 8 bytes given in DataSize.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;

    using System.IO;

    internal class RunScGetObject
    {
        //scmanager_server
        public MessageHeader Header;
        public Int32 dataType;
        public UInt32 numberOfFiles;

        public RunScGetObject()
        {
            // Header is created here rather than at its declaration; dataType and numberOfFiles
            // default to zero.
            Header = new MessageHeader();

            Header.CommandName = "RunScGetObject";
            Header.DataSize = 8;
            Header.MessageNumber = TaskID.ScGetObject;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(Header.ToByteArray());
            binaryWriter.Write(this.dataType);
            binaryWriter.Write(this.numberOfFiles);
            binaryWriter.Flush();

            return addressStream.ToArray();
        }

    }
}
