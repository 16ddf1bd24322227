/*
 * Reads tableFreeFloatStatus as the int in the buffer's first 4 bytes. A null buffer leaves it 0,
 * and a shorter buffer throws EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvTblFlt
    {
        // Must be: 0 = NotFloating and 1 = Floating
        // port中1，板端0 ，web中，1：unfloat,否则float
        // 匹配sensorActivated
        public int tableFreeFloatStatus;

        public static EvTblFlt ConvertBackToEvTblFlt(byte[] byteData)
        {
            EvTblFlt data = new EvTblFlt();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.tableFreeFloatStatus = br.ReadInt32();
            }
            return data;
        }
    }
}
