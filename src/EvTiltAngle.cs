/*
 * Reads tiltAngle as the little-endian float at the start of the buffer. A null buffer gives 0,
 * and fewer than 4 bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvTiltAngle
    {
        public float tiltAngle;
        
        public static EvTiltAngle ConvertBackToEvTiltAngle(byte[] byteData)
        {
            EvTiltAngle data = new EvTiltAngle();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.tiltAngle = br.ReadSingle();
            }
            return data;
        }
    }
}
