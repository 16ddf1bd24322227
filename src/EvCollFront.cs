/*
 * Decodes sensorActivated from the buffer's first four bytes as an int. Null input leaves it 0,
 * and a shorter buffer throws EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvCollFront
    {
        public int sensorActivated;

        public static EvCollFront ConvertBackToEvCollFront(byte[] byteData)
        {
            EvCollFront data = new EvCollFront();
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
