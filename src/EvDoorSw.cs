/*
 * Takes doorStatus from the first 4 bytes of the buffer as an int. A null buffer yields 0, and
 * fewer bytes throw EndOfStreamException.
 */
using System.IO;

namespace ZaldaLor
{
    internal class EvDoorSw
    {
        public int doorStatus;

        public static EvDoorSw ConvertBackToEvDoorSw(byte[] byteData)
        {
            EvDoorSw data = new EvDoorSw();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.doorStatus = br.ReadInt32();
            }
            return data;
        }
    }
}
