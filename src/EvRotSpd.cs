/*
 * Reads rotateSpeed as the float in the buffer's first 4 bytes. A null buffer gives 0, and fewer
 * bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
     internal class EvRotSpd
    {
        public float rotateSpeed;

        public static EvRotSpd ConvertBackToEvRotSpd(byte[] byteData)
        {
            EvRotSpd data = new EvRotSpd();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.rotateSpeed = br.ReadSingle();
            }
            return data;
        }
    }
}
