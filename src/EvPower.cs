/*
 * Reads powerSource as the buffer's leading int and never fills unused. A null buffer returns 0,
 * and fewer than 4 bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvPower
    {
        public int powerSource;
        public char[] unused;
        
        public static EvPower ConvertBackToEvPower(byte[] byteData)
        {
            EvPower data = new EvPower();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.powerSource = br.ReadInt32();
            }
            return data;
        }
    }
}
