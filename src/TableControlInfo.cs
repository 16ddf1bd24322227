/*
 * Decodes two table-motion events from the start of a buffer. EvVtTbMv reads one float into
 * absolutePosition, and EvHzTbMv reads two floats, the absolute and then the relative table
 * horizontal position. Each returns an instance with zeroed fields when the buffer is null.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvVtTbMv
    {
        public float absolutePosition;

        public static EvVtTbMv ConvertBackToEvVtTbMv(byte[] byteData)
        {
            EvVtTbMv data = new EvVtTbMv();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.absolutePosition = br.ReadSingle();
            }
            return data;
        }
    }
    public class EvHzTbMv
    {
        public float absoluteTableHorizontalPosition;
        public float relativeTableHorizontalPosition;
        public char[] unused;

        /// <summary>
        /// The unused field is never filled, and any bytes after the first 8 are ignored.
        /// </summary>
        public static EvHzTbMv ConvertBackToEvHzTbMvInfo(byte[] byteData)
        {
            EvHzTbMv data = new EvHzTbMv();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.absoluteTableHorizontalPosition = br.ReadSingle();
                data.relativeTableHorizontalPosition = br.ReadSingle();
            }
            return data;
        }
    }
}
