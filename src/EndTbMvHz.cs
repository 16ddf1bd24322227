/*
 * Reads two leading floats from a reply buffer, absolute position and then relative position. A
 * null buffer returns an instance with both at zero.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EndTbMvHz
    {
        public float absolutePosition;
        public float relativePosition;
        public char[] unused;
        private MessageHeader header = new MessageHeader();

        /// <summary>
        /// Only the first 8 bytes are read, and any remaining bytes and the unused field are left
        /// alone.
        /// </summary>
        public static EndTbMvHz ConvertBackToEndTbMvHz(byte[] byteData)
        {
            EndTbMvHz data = new EndTbMvHz();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.absolutePosition = br.ReadSingle();
                data.relativePosition = br.ReadSingle();
            }
            return data;
        }
    }
}
