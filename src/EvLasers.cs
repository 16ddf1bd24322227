/*
 * Reads lasersStatus as an int from the first 4 bytes of a buffer. A null buffer gives 0, and
 * fewer bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvLasers
    {
        public int lasersStatus;

        public static EvLasers ConvertBackToEvLasers(byte[] byteData)
        {
            EvLasers data = new EvLasers();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.lasersStatus = br.ReadInt32();
            }
            return data;
        }
    }
}
