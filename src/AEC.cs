/*
 * Builds the fixed-size AEC block that ClusterData embeds. Each of the 240 entries writes its own
 * bytes, the table adds 450 zero bytes after them, and the total is checked against 2850.
 */
using System;
using System.IO;

namespace ZaldaLor
{
    public class AECEntry
    {
        public int ValidEntry = 0;
        public UInt16 F0 = 0;
        public UInt16 F90 = 0;
        public UInt16 Phase = 0;//调制曲线应用阶段
        /// <summary>
        /// Produces 10 bytes in this order: the 4-byte int ValidEntry, then F0, F90 and Phase as
        /// 2-byte values.
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream fs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(ValidEntry);
            bw.Write(F0);
            bw.Write(F90);
            bw.Write(Phase);
            bw.Flush();
            return fs.ToArray();
        }
    }
    public class AECData
    {
        public AECEntry[] AECEntrys;
        public AECData()
        {
            // The entry count fixes the block length at 240 × 10 = 2400 bytes before padding.
            AECEntrys = new AECEntry[240];
            for (int i = 0; i < AECEntrys.Length; i++)
            {
                AECEntrys[i] = new AECEntry();
            }
        }
     
        public static int size()
        {
            return 2850;
        }
        public byte[] ToByteArray()
        {
            MemoryStream fs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(fs);
            foreach (AECEntry entry in AECEntrys)
            {
                bw.Write(entry.ToByteArray());
            }
            string padUnusedstr = string.Empty;
            // The writer's default UTF-8 encoding turns each '\0' into one byte, so 2400 + 450 =
            // 2850.
            padUnusedstr = padUnusedstr.PadRight(450, '\0');
            bw.Write(padUnusedstr.ToCharArray(), 0, 450);
            bw.Flush();
            // A wrong length is only printed to the console, and the bytes are returned anyway.
            if (fs.Length != AECData.size())
            {
                Console.WriteLine("AECData长度不符合要求");
            }
            return fs.ToArray();
        }
    }
}
