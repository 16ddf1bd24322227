using System;

namespace ZaldaLor
{
    /// <summary>
    /// 图像数据协议
    /// </summary>
    public class DataPacket
    {
        /// <summary>
        /// Header for the image payload.
        /// </summary>
        public PacketHeader Header;//图像数据包头结构
        public byte[] Buffer;//图像数据存储
    }
}
