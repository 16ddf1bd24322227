/*
 * Builds the fixed scan, recon and air-scan parameters that the tests send. It also provides
 * bounded waits, so a missing callback or an unmet condition fails the test after Wait
 * milliseconds instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;
using ZaldaLor;

namespace ZaldaLor.Tests
{
    /// <summary>
    /// 测试用的扫描参数与有界等待
    /// </summary>
    static class Scans
    {
        /// <summary>
        /// Limit in milliseconds shared by Next and Eventually.
        /// </summary>
        public const int Wait = 5000;

        public static ClusterData Cluster(string scanType, float tablePosition, float scanSpeed, uint acquisitions)
        {
            // Only the scan type, table position, speed and acquisition count vary between calls;
            // the patient, study, series and cluster ids are the same ones Recon uses.
            return new ClusterData
            {
                scanType = scanType, patientId = "P0001", studyId = "S0001", scanSeriesId = "SER0001", clusterId = "1",
                kv = 120, ma = 200, scanSpeed = scanSpeed, tablePosition = tablePosition, feed = 5f, numberOfAcquisitions = acquisitions,
                prescanRecording = "", postscanRecording = "",
            };
        }

        public static ReconData Recon(uint start, uint end)
        {
            // The image series id is IMG plus the start number, so Recon(3, 3) yields IMG3.
            return new ReconData
            {
                patientId = "P0001", studyId = "S0001", scanSeriesId = "SER0001", clusterId = "1", imageSeriesId = "IMG" + start,
                kernelName = "STANDARD", scanType = "axial", fov = 250, width = 400, level = 40,
                startingAcquisitionNumber = start, endAcquisitionNumber = end,
            };
        }

        public static AirScanData AirScan(uint kv, uint ma)
        {
            return new AirScanData { kv = kv, ma = ma, rotateSpeed = 360f, numberOfRotations = 1 };
        }

        /// <summary>
        /// 下一个回调的值，最多等 Wait 毫秒
        /// </summary>
        public static T Next<T>(this BlockingCollection<T> items)
        {
            T item;
            // TryTake returns false on timeout, which fails the assertion with the message.
            Assert.True(items.TryTake(out item, Wait), "no callback within " + Wait + " ms");
            return item;
        }

        public static void Eventually(Func<bool> condition)
        {
            // Polls every 20 ms. The deadline is checked only after a failed check, so a condition
            // that is already true passes at once.
            DateTime end = DateTime.Now.AddMilliseconds(Wait);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "condition not met within " + Wait + " ms");
                Thread.Sleep(20);
            }
        }
    }
}
