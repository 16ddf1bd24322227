/*
 * Reads the first 4 bytes of an event buffer as the little-endian int sensorActivated. A null
 * buffer gives 0, and fewer bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvCollBack
    {
        public int sensorActivated;

        public static EvCollBack ConvertBackToEvCollBack(byte[] byteData)
        {
            EvCollBack data = new EvCollBack();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.sensorActivated = br.ReadInt32();
            }
            return data;
        }
    }
}
