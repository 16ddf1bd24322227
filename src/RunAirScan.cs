namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Collections;

    /// <summary>
    /// Air-calibration command: header, three ints, 28 zero bytes of padding, then each AirScanData
    /// block.
    /// </summary>
    internal class RunAirScan
    {
        public MessageHeader header = new MessageHeader();
        public Int32 numberOfAirScans;
        public Int32 unused;
        public Int32 deltaV;
        public char[] unused2;
        public ArrayList airScanData;
        /// <summary>
        /// Bytes of one AirScanData block. ToByteArray does not use it; ScanTask.RunAirScan sets
        /// header.DataSize to the count times this, plus 40.
        /// </summary>
        public uint dataSize = 308;

        public RunAirScan()
        {
            header.CommandName = "RunAirScan";
            header.MessageNumber = TaskID.AirCalibration;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binarywriter = new BinaryWriter(addressStream);

            //Write the message header
            binarywriter.Write(header.ToByteArray());
            binarywriter.Write(numberOfAirScans);
            binarywriter.Write(unused);
            binarywriter.Write(deltaV);

            //USED TO BE: unsigned long3; // struct align bytes
            unused2 = new char[7 * 4];
            unused2.Initialize();
            binarywriter.Write(unused2);

            //PQAirScanData
            foreach (AirScanData scanData in airScanData)
            {
                binarywriter.Write(scanData.ToByteArray());
            }

            binarywriter.Flush();

            return addressStream.ToArray();
        }

    }
}
