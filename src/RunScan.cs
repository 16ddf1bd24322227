/*
 * Serializes a scan request: header, cluster count and prospective recon count, then every
 * ClusterData and every ReconData in list order.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.IO;

    internal class RunScan
    {
        public MessageHeader Header = new MessageHeader();
        /// <summary>
        /// Both counts are written as given, not counted from the lists, so set them to match
        /// ClusterDatas and ReconData.
        /// </summary>
        public Int32 NumberOfClusters;
        public Int32 numProspectiveRecons;
        public ArrayList ClusterDatas;
        public ArrayList ReconData;

        public RunScan()
        {
            this.Header.CommandName = "RunScan";
            // DataSize is fixed at 14006 whatever the lists hold.
            this.Header.DataSize = 14006;
            this.Header.MessageNumber = TaskID.Scan;
        }
        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(Header.ToByteArray());
            binaryWriter.Write(NumberOfClusters);
            binaryWriter.Write(numProspectiveRecons);
            foreach (ClusterData clusterData in ClusterDatas)
            {
                binaryWriter.Write(clusterData.ToByteArray());
            }
            // Each ReconData adds its own fixed record. Both lists must be non-null before
            // ToByteArray.
            foreach (ReconData reconData in ReconData)
            {
                binaryWriter.Write(reconData.ToByteArray());
            }

            return addressStream.ToArray();
        }
    }
}
