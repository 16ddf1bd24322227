// 示例：一个调用方的完整流程。先启动扫描仪替身（stubs/ScannerStandIn），再运行：
// MONO_IOMAP=all mono example/ZaldaLorExample/bin/Debug/net48/ZaldaLorExample.exe [ip scMsg scNonimage rcMsg rcImage rcNonimage]
using System;
using System.Collections;
using System.Threading;
using ZaldaLor;

namespace ZaldaLorExample
{
    /// <summary>
    /// Program registers console callbacks on one ZaldaLorImpl, connects with the address and five
    /// ports from the command line, then runs a fixed chain of commands. Each command waits for a
    /// callback to signal one of the handles below. The exit code is 0 only when Connect returned 0
    /// and every step and image wait succeeded.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each callback sets one of these events, and Step waits on it. Auto-reset means a Set
        /// that comes before its wait is kept and is consumed by that one wait. Two Sets before a
        /// single wait count as one.
        /// </summary>
        static readonly AutoResetEvent warmupReady = new AutoResetEvent(false), warmupEnd = new AutoResetEvent(false),
            airScanReady = new AutoResetEvent(false), airScanEnd = new AutoResetEvent(false), moveNotify = new AutoResetEvent(false),
            scanReady = new AutoResetEvent(false), scanEnd = new AutoResetEvent(false), laser = new AutoResetEvent(false),
            table = new AutoResetEvent(false);
        /// <summary>
        /// This counts images instead of flagging them. Each image callback releases once and
        /// Images(n) takes n, so images that arrive before or during the wait are not lost.
        /// </summary>
        static readonly Semaphore image = new Semaphore(0, int.MaxValue);

        public static int Main(string[] args)
        {
            // The arguments are the address, then up to five ports. When an argument is missing,
            // loopback and the default port at that position are used.
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            ushort[] ports = { 7701, 7702, 7703, 7704, 7705 };
            for (int i = 1; i < args.Length && i <= 5; i++)
            {
                ports[i - 1] = ushort.Parse(args[i]);
            }

            ZaldaLorImpl scanner = new ZaldaLorImpl();
            // Handlers that only print take no part in control. Only the ones that call Set or
            // Release can end a wait in the step chain.
            scanner.UpdateConnectStatus(connected => Console.WriteLine("== connect status: {0}", connected));
            scanner.SetNotify(position => Console.WriteLine("== move notify: {0}", position),
                series => Console.WriteLine("== scan notify: {0}", series.Trim()));
            scanner.SetMoveTableNotify((position, isOK) => { Console.WriteLine("== move table notify: {0}", position); moveNotify.Set(); });
            scanner.SetStartScanNotify((series, isOK) => { Console.WriteLine("== scan ready: {0}", series.Trim()); scanReady.Set(); });
            scanner.SetStartWarmupNotify(() => { Console.WriteLine("== warm-up ready"); warmupReady.Set(); });
            scanner.SetEndWarmupNotiyfy(() => { Console.WriteLine("== warm-up end"); warmupEnd.Set(); });
            // The ack result is printed from inside the callback. No handle is signalled, so a
            // wait that is pending at that point ends only by its timeout.
            scanner.SetEvEmergencyNotify(() => { Console.WriteLine("== emergency stop, ack: {0}", scanner.ConfirmEvEmergencyAck()); });
            scanner.SetStartScAirScanNotify(() => { Console.WriteLine("== air scan ready"); airScanReady.Set(); });
            scanner.SetEndAirScanNotify(() => { Console.WriteLine("== air scan end"); airScanEnd.Set(); });
            scanner.SubscribeEvAirScanEnd(end => Console.WriteLine("== air scan item: kv {0}, ma {1}", end.ScanData.kv, end.ScanData.ma));
            scanner.GetEvHeatStorage(heat => Console.WriteLine("== heat: raw {0}, scaled {1}%, time to cold {2}",
                heat.anodeHeatStorageRaw, heat.anodeHeatStorageScaled, heat.timeToCold));
            scanner.SubscribeEvLasers(state => { Console.WriteLine("== lasers: {0}", state); laser.Set(); });
            scanner.SubscribeEvXray(xray => Console.WriteLine("== x-ray: {0}", xray.xrayStatus));
            scanner.GetTableHzPositionAction(position => { Console.WriteLine("== table hz: {0}", position); table.Set(); });
            scanner.GetMessageHeaderInfo(header => Console.WriteLine("== error: {0} {1}", header.CommandName.Trim(), header.ErrorMessage));
            scanner.SubscribeTerminatedResult(header => Console.WriteLine("== terminated: {0}", header.CommandName.Trim()));
            // Every call of this callback sets scanEnd. Only the start-scan step waits on it, so a
            // call that comes earlier stays pending until that step consumes it.
            scanner.GetCurrentTaskProcessInfo(info => { Console.WriteLine("== task: {0}", info.CommandName.Trim()); scanEnd.Set(); });
            scanner.ShowImageAction(info =>
            {
                Console.WriteLine("== image: {0} x {1}, {2} bytes, scanType {3}", info.Width, info.Height, info.ImagePixelData.Length, info.ImageHeader.scanType);
                image.Release();
            });

            // Any non-zero result counts as failure. The process returns 1 at once, without
            // calling Run or Disconnect.
            if (scanner.Connect(ip, ports[0], ports[1], ports[2], ports[3], ports[4]) != 0)
            {
                Console.WriteLine("Connect failed");
                return 1;
            }
            scanner.Run();

            // The steps are joined with &&, so the first step or image wait that times out skips
            // all later ones, but Disconnect below still runs. Steps given a null handle (vertical
            // table, post-recon) never fail. The two laser steps and the two table-hz steps each
            // need their own callback, because each wait consumes one Set.
            bool ok = Step("warm-up", () => scanner.RunWarmup(), warmupReady)
                && Step("start warm-up", () => scanner.StartWarmup(), warmupEnd)
                && Step("laser on", () => scanner.RunSetLaser(), laser)
                && Step("laser off", () => scanner.RunSetLaser(), laser)
                && Step("table hz 300", () => scanner.TableFixedPositionHz(300f), table)
                && Step("table hz 120.25", () => scanner.TableFixedPositionHz(120.25f), table)
                && Step("table vt 500", () => scanner.TableFixedPositionVt(500), null)
                && Step("air scan", () => scanner.RunAirScan(new ArrayList { AirScan(80, 100), AirScan(120, 200) }), airScanReady)
                && Step("start air scan", () => scanner.StartScAirScan(), airScanEnd)
                && Step("confirm scan", () => scanner.Confirm(2, 1, new ArrayList { Cluster("topo", "1", 100f, 0f, 3), Cluster("axial", "2", 150f, 360f, 2) },
                    new ArrayList { Recon("2", 1, 2) }), moveNotify)
                && Step("move", () => scanner.Move(), scanReady)
                && Step("start scan", () => scanner.StartScan(), scanEnd)
                && Images(3)
                && Step("post-recon", () => scanner.RunPostRecon(2, new ArrayList { Recon("2", 1, 2), Recon("2", 2, 2) }), null)
                && Images(3);
            Console.WriteLine("Disconnect: {0}", scanner.Disconnect());
            return ok ? 0 : 1;
        }

        /// <summary>
        /// 执行一步，再等它的通知
        /// </summary>
        static bool Step(string name, Func<int> action, WaitHandle notify)
        {
            // The action runs before the wait, and its int result is only printed, never checked.
            // A command that returns an error still passes if its notification arrives within 10
            // seconds.
            Console.WriteLine("-- {0}: {1}", name, action());
            if (notify != null && !notify.WaitOne(10000))
            {
                Console.WriteLine("-- {0}: no notify", name);
                return false;
            }
            return true;
        }

        static bool Images(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each image has its own 10-second timeout, so Images(3) may block for up to 30
                // seconds. The message uses a 1-based index.
                if (!image.WaitOne(10000))
                {
                    Console.WriteLine("-- image {0} of {1} missing", i + 1, count);
                    return false;
                }
            }
            return true;
        }

        static AirScanData AirScan(uint kv, uint ma)
        {
            // Every air-scan entry uses one rotation at 360; only kv and ma differ between
            // entries.
            return new AirScanData { kv = kv, ma = ma, rotateSpeed = 360f, numberOfRotations = 1 };
        }

        static ClusterData Cluster(string scanType, string clusterId, float tablePosition, float scanSpeed, uint acquisitions)
        {
            // Every cluster shares the same patient, study, series, kv and ma, and has empty
            // recording strings. Only the scan type, cluster id, table position, speed and
            // acquisition count vary.
            return new ClusterData
            {
                scanType = scanType, patientId = "P0001", studyId = "S0001", scanSeriesId = "SER0001", clusterId = clusterId,
                kv = 120, ma = 200, scanSpeed = scanSpeed, tablePosition = tablePosition, feed = 5f, numberOfAcquisitions = acquisitions,
                prescanRecording = "", postscanRecording = "",
            };
        }

        static ReconData Recon(string clusterId, uint start, uint end)
        {
            // The image series id comes from the start number, so Recon("2", 2, 2) gives "IMG2".
            // Each recon covers acquisitions start through end of the cluster it names.
            return new ReconData
            {
                patientId = "P0001", studyId = "S0001", scanSeriesId = "SER0001", clusterId = clusterId, imageSeriesId = "IMG" + start,
                kernelName = "STANDARD", scanType = "axial", fov = 250, width = 400, level = 40,
                startingAcquisitionNumber = start, endAcquisitionNumber = end,
            };
        }
    }
}
