namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.IO;

    /// <summary>
    /// Warm-up command: a 16-byte type text plus two 4-byte ints, which makes up the 24-byte
    /// DataSize.
    /// </summary>
    public class RunWarmUp
    {
        public MessageHeader Header = new MessageHeader();
        public string warmupType;

        public int telravioPrivate1 = 0; //*< telravio private to prevent warmusType's that are 15 chars or less from processing junk in the warmup memory
        public int telravioPrivate2 = 0; //*< telravio private to prevent warmusType's that are 15 chars or less from processing junk in the warmup memory 

        public RunWarmUp()
        {
            Header.CommandName = "RunWarmup";
            Header.DataSize = 24;
            Header.MessageNumber = TaskID.Warmup;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);
            binaryWriter.Write(Header.ToByteArray());

            // Fixes the type text at exactly 16 chars. Throws if warmupType is null; the padding
            // changes the field itself.
            if (warmupType.Length > 16)
            {
                warmupType = warmupType.Substring(0, 16);
            }
            else
            {
                warmupType = warmupType.PadRight(16);
            }
            binaryWriter.Write(warmupType.ToCharArray().Take(16).ToArray());
            binaryWriter.Write(telravioPrivate1);
            binaryWriter.Write(telravioPrivate2);
            binaryWriter.Flush();

            return addressStream.ToArray();
        }

    }
}
