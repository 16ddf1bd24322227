using System.IO;

namespace ZaldaLor
{
    /// <summary>
    /// Cluster-end report. The header and unused fields are not filled by the parser.
    /// </summary>
    public class EvClusterEnd
    {
        public char[] scanSeriesID;//64
        public char[] clusterID;
        public float averageKv; // Average kV during cluster
        public float mAsTotal; // Total mAs during cluster
        public float xrayOnPos; // Table position [mm]when Xray was on
        public float xrayOffPos; // Table position [mm]when Xray was off

        public long irradiationDuration; // Total irradiation duration, in ms

        // Valid only for Dual Energy scans:
        public float averageKvDE; // Average kV during cluster
        public float mAsTotalDE; // Total mAs during cluster
        public long irradiationDurationDE; // Total irradiation duration, in ms

        public char[] unused;
        private MessageHeader header = new MessageHeader();

        /// <summary>
        /// Unlike the other event parsers, this one returns null for a null buffer, so callers must
        /// check the result. The expected payload is 64+4 chars followed by 40 bytes of numbers.
        /// </summary>
        public static EvClusterEnd ConvertToEvClusterEnd(byte[] buffer)
        {
            EvClusterEnd data = null;
            if (buffer != null)
            {
                data = new EvClusterEnd();
                MemoryStream fs = new MemoryStream(buffer);
                BinaryReader br = new BinaryReader(fs);
                // ReadChars uses UTF-8, so 64 chars match 64 bytes only if the text is
                // single-byte.
                data.scanSeriesID = br.ReadChars(64);
                data.clusterID = br.ReadChars(4);
                data.averageKv = br.ReadSingle();
                data.mAsTotal = br.ReadSingle();
                data.xrayOnPos = br.ReadSingle();
                data.xrayOffPos = br.ReadSingle();
                // 64-bit value, so the offsets after it shift by 8 bytes, not 4.
                data.irradiationDuration = br.ReadInt64();
                data.averageKvDE = br.ReadSingle();
                data.mAsTotalDE = br.ReadSingle();
                data.irradiationDurationDE = br.ReadInt64();
            }
            return data;
        }
    }
}
