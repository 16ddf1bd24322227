namespace ZaldaLor
{
    using System;
    using System.IO;

    /// <summary>
    /// 数据包头类，包含数据类型、数据长度等信息
    /// </summary>
    public class PacketHeader
    {
        /// <summary>
        /// Wire layout, little-endian: 8 + 4 + 4 + 4 + 8 + 8 + 4 = 40 bytes, which matches size().
        /// </summary>
        public long packetLength; //!< Length of the data packet in bytes.
        public Int32 Type; //!< Determines the meaning of the byte data.
        public uint packetHeaderLength; //!< Determines the meaning of struct data.
        public uint Version; //!< Versioning flag for packet header.
        public long objectByteOffset; //!< The byte offset of accessor of collection.
        public long objectLength; //!< Byte size of file.
        public uint transferTaskId; //!< Scan manager task id, corresponds to command.

        /// <summary>
        /// 数据包头类构造函数
        /// </summary>
        /// <param name="buffer">接收到的数据包中的headerbuf</param>
        public PacketHeader(byte[] buffer)
        {
            // The buffer must hold at least 40 bytes, or ReadInt64/ReadUInt32 throw
            // EndOfStreamException.
            BinaryReader binaryReader = new BinaryReader(new MemoryStream(buffer));
            this.packetLength = binaryReader.ReadInt64();
            this.Type = binaryReader.ReadInt32();
            this.packetHeaderLength = binaryReader.ReadUInt32();
            this.Version = binaryReader.ReadUInt32();
            this.objectByteOffset = binaryReader.ReadInt64();
            this.objectLength = binaryReader.ReadInt64();
            this.transferTaskId = binaryReader.ReadUInt32();

        }

        public PacketHeader()
        {
        }

        /// <summary>
        /// 获取包头的长度
        /// </summary>
        /// <returns>包头的长度</returns>
        public static Int32 size()
        {
            // Must stay equal to the number of bytes the constructor reads.
            return 40;
        }

        /// <summary>
        /// 将数据流转为包头数据
        /// </summary>
        /// <param name="buffer">需要转换的数据流</param>
        /// <returns> 转换后的包头数据 </returns>
        public static PacketHeader Parse(byte[] buffer)
        {
            return new PacketHeader(buffer);
        }
    }
}
