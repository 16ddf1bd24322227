/*
 * Reads only a 2-byte unsigned value from the start of the buffer into the int xrayStatus, so its
 * range is 0 to 65535. A null buffer gives 0.
 */
using System.IO;

namespace ZaldaLor
{
    public class EvXray
    {
        public int xrayStatus;
        public static EvXray ConvertBackToEvXray(byte[] byteData)
        {
            EvXray data = new EvXray();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.xrayStatus = br.ReadUInt16();
            }
            return data;
        }
    }
}
