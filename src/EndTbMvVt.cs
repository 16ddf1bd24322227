/*
 * Reads one leading float, absolutePosition, from a reply buffer. A null buffer leaves it at zero,
 * and fewer than 4 bytes make ReadSingle throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EndTbMvVt
    {
        public float absolutePosition;
        public char[] unused;
        private MessageHeader header = new MessageHeader();

        public static EndTbMvVt ConvertBackToEndTbMvVt(byte[] byteData)
        {
            EndTbMvVt data = new EndTbMvVt();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.absolutePosition = br.ReadSingle();
            }
            return data;
        }
    }
}
