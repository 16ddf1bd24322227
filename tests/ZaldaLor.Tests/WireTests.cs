/*
 * Checks the fixed wire layout. A header written with ToByteArray and read back through the byte
 * constructor keeps its 76 bytes, its space-padded text fields and its defaults. Cluster, recon
 * and air-scan blocks, and a whole RunScan message, have fixed sizes.
 */
using System.Collections;
using Xunit;
using ZaldaLor;

namespace ZaldaLor.Tests
{
    public class WireTests
    {
        [Fact]
        public void MessageHeaderReadsBackItsSeventySixBytesPaddedBySpaces()
        {
            MessageHeader sent = new MessageHeader
            {
                CommandName = "RunScan", ErrorCode = 7, Timestamp = "12:00:00:000", Datestamp = "12132026", DataSize = 14006, MessageNumber = 10,
            };
            byte[] bytes = sent.ToByteArray();
            MessageHeader read = new MessageHeader(bytes);

            Assert.Equal(76, bytes.Length);
            // Text fields come back padded with spaces to their width: 16 for command and
            // timestamp, 4 for version and origin, and 8 for model. The fields left unset keep
            // their defaults.
            Assert.Equal("RunScan         ", read.CommandName);
            Assert.Equal("5.0 ", read.InterfaceVersion);
            Assert.Equal("UI  ", read.Origin);
            Assert.Equal(7u, read.ErrorCode);
            Assert.Equal("12:00:00:000    ", read.Timestamp);
            Assert.Equal("12132026", read.Datestamp);
            Assert.Equal(14006u, read.DataSize);
            Assert.Equal(10u, read.MessageNumber);
            Assert.Equal("1685SV  ", read.ScannerModel);
        }

        [Fact]
        public void BlocksHaveTheFixedSizesThatScReads()
        {
            RunScan runScan = new RunScan
            {
                NumberOfClusters = 1, numProspectiveRecons = 1,
                ClusterDatas = new ArrayList { Scans.Cluster("axial", 100f, 360f, 1) }, ReconData = new ArrayList { Scans.Recon(1, 1) },
            };

            Assert.Equal(12462, Scans.Cluster("axial", 100f, 360f, 1).ToByteArray().Length);
            Assert.Equal(1536, Scans.Recon(1, 1).ToByteArray().Length);
            Assert.Equal(308, Scans.AirScan(120, 200).ToByteArray().Length);
            // DataSize is 8 + 12462 + 1536 = 14006: two counts, then one cluster block and one
            // recon block.
            Assert.Equal(14006u, runScan.Header.DataSize);
            // The whole message is the 76-byte header followed by those 14006 bytes.
            Assert.Equal(76 + 14006, runScan.ToByteArray().Length);
        }
    }
}
