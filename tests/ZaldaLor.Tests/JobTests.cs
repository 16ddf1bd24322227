using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using ZaldaLor;
using ZaldaLor.StandIn;

namespace ZaldaLor.Tests
{
    /// <summary>
    /// 每个任务一个测试：新的 ZaldaLorImpl 连到进程内的扫描仪替身（空闲的回环端口）
    /// </summary>
    public class JobTests
    {
        sealed class Session : IDisposable
        {
            public readonly ScannerStandIn StandIn = new ScannerStandIn();
            public readonly ZaldaLorImpl Scanner = new ZaldaLorImpl();
            private bool connected;

            public void Connect()
            {
                ushort[] ports = StandIn.Ports;
                Assert.Equal(0, Scanner.Connect("127.0.0.1", ports[0], ports[1], ports[2], ports[3], ports[4]));
                connected = true;
                Scanner.Run();
                // 两条消息通道都已被替身接受
                Assert.NotNull(StandIn.WaitFor("RunScKeepAlive"));
                Assert.NotNull(StandIn.WaitFor("RunRcKeepAlive"));
            }

            public void Disconnect()
            {
                // The flag is cleared before calling Disconnect, so if Disconnect throws, Dispose
                // does not call it again.
                connected = false;
                Scanner.Disconnect();
            }

            public void Dispose()
            {
                if (connected)
                {
                    Disconnect();
                }
                StandIn.Stop();
            }
        }

        [Fact]
        public void ConnectAndRunKeepAliveUntilDisconnectClosesEveryChannel()
        {
            using (Session s = new Session())
            {
                // Connection status changes arrive as booleans, and the first one after Connect
                // must be true.
                BlockingCollection<bool> status = new BlockingCollection<bool>();
                s.Scanner.UpdateConnectStatus(status.Add);
                s.Connect();

                Assert.True(status.Next());
                object initTask = typeof(ZaldaLorImpl).GetField("initTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Scanner);
                FieldInfo endQueryHw = initTask.GetType().GetField("endQueryHw", BindingFlags.NonPublic | BindingFlags.Instance);
                Scans.Eventually(() => endQueryHw.GetValue(initTask) != null);
                Assert.StartsWith("STANDIN-TUBE", ((EndQueryHw)endQueryHw.GetValue(initTask)).xrayTubeModel);

                s.Disconnect();
                // Drains status values until a false arrives; Next fails the test if no value
                // comes within the wait.
                while (status.Next())
                {
                }
                Scans.Eventually(() => s.StandIn.Connected == 0);
            }
        }

        [Fact]
        public void WarmupExposesHeatsTheTubeAndTermWarmupIsTerminatedOnly()
        {
            using (Session s = new Session())
            {
                BlockingCollection<string> notify = new BlockingCollection<string>(), terminated = new BlockingCollection<string>(),
                    errors = new BlockingCollection<string>();
                BlockingCollection<int> xray = new BlockingCollection<int>();
                BlockingCollection<EvHeatStorage> heat = new BlockingCollection<EvHeatStorage>();
                s.Scanner.SetStartWarmupNotify(() => notify.Add("ready"));
                s.Scanner.SetEndWarmupNotiyfy(() => notify.Add("end"));
                s.Scanner.SubscribeEvXray(x => xray.Add(x.xrayStatus));
                s.Scanner.GetEvHeatStorage(heat.Add);
                s.Scanner.SubscribeTerminatedResult(h => terminated.Add(h.CommandName.Trim()));
                s.Scanner.GetMessageHeaderInfo(h => errors.Add(h.ErrorMessage));
                s.Connect();

                // Only after the ready notification from RunWarmup is StartWarmup sent; after
                // that, x-ray status must go to 1 and then 0, heat storage must arrive, and the
                // end notification must follow.
                s.Scanner.RunWarmup();
                Assert.Equal("ready", notify.Next());
                s.Scanner.StartWarmup();
                Assert.Equal(1, xray.Next());
                Assert.Equal(0, xray.Next());
                EvHeatStorage stored = heat.Next();
                // Heat storage is checked only for being positive.
                Assert.True(stored.anodeHeatStorageRaw > 0);
                // The heat callback receives the same object that CurrentHeatStorage returns, not
                // an equal copy.
                Assert.Same(stored, s.Scanner.CurrentHeatStorage);
                Assert.Equal("end", notify.Next());

                // TermWarmup must yield one terminated result named EndWarmup, with no error
                // message from the whole run.
                s.Scanner.TermWarmup();
                Assert.Equal("EndWarmup", terminated.Next());
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void EmergencyStopNotifiesAndOnlyAnAckRequiredStopDoes()
        {
            using (Session s = new Session())
            {
                BlockingCollection<bool> notify = new BlockingCollection<bool>();
                BlockingCollection<int> lasers = new BlockingCollection<int>();
                s.Scanner.SetEvEmergencyNotify(() => notify.Add(true));
                s.Scanner.SubscribeEvLasers(lasers.Add);
                s.Connect();

                s.StandIn.PressEStop();
                Assert.True(notify.Next());
                Assert.True(s.Scanner.ConfirmEvEmergencyAck() > 0);
                Assert.NotNull(s.StandIn.WaitFor("EvEmergencyAck"));

                // 替身以 ackRequired 0 的 EvEStop 回答；之后同一通道上的回答到达时，它已被读过
                s.Scanner.RunSetLaser();
                lasers.Next();
                // No second emergency notification may exist at this point.
                Assert.Empty(notify);
            }
        }

        [Fact]
        public void TableHorizontalReportsTheRoundedPositionAndRejectsOutOfRange()
        {
            using (Session s = new Session())
            {
                BlockingCollection<float> positions = new BlockingCollection<float>();
                BlockingCollection<string> errors = new BlockingCollection<string>(), terminated = new BlockingCollection<string>();
                s.Scanner.GetTableHzPositionAction(positions.Add);
                s.Scanner.GetMessageHeaderInfo(h => errors.Add(h.ErrorMessage));
                s.Scanner.SubscribeTerminatedResult(h => terminated.Add(h.CommandName.Trim()));
                s.Connect();

                // A target of 123.46 is reported back as 123.5, both through the callback and
                // through CurrentTablePositionHz.
                s.Scanner.TableFixedPositionHz(123.46f);
                Assert.Equal(123.5f, positions.Next());
                Assert.Equal(123.5f, s.Scanner.CurrentTablePositionHz);

                // A target one past HzMax yields error 0x0002, with no position callback and no
                // termination, and the current position is left unchanged.
                s.Scanner.TableFixedPositionHz(ScannerStandIn.HzMax + 1);
                Assert.Equal("0x0002", errors.Next());
                Assert.Empty(positions);
                Assert.Empty(terminated);
                Assert.Equal(123.5f, s.Scanner.CurrentTablePositionHz);

                // StopMove must terminate as EndTbMvHz.
                s.Scanner.StopMove();
                Assert.Equal("EndTbMvHz", terminated.Next());
            }
        }

        [Fact]
        public void TableVerticalSendsThePositionAndStops()
        {
            using (Session s = new Session())
            {
                s.Connect();

                s.Scanner.TableFixedPositionVt(640);
                // The first four bytes of the recorded RunTbMvVt payload, read as an Int32, must
                // be 640.
                Assert.Equal(640, BitConverter.ToInt32(s.StandIn.WaitFor("RunTbMvVt").Payload, 0));
                s.Scanner.StopMoveVt();
                Assert.NotNull(s.StandIn.WaitFor("TermTbMvVt"));
            }
        }

        [Fact]
        public void RunSetLaserTogglesTheLasers()
        {
            using (Session s = new Session())
            {
                BlockingCollection<int> lasers = new BlockingCollection<int>();
                s.Scanner.SubscribeEvLasers(lasers.Add);
                s.Connect();

                // Each RunSetLaser flips the laser: first to 1, then to 0, and LaserState must
                // match each event.
                s.Scanner.RunSetLaser();
                Assert.Equal(1, lasers.Next());
                Assert.Equal(1, s.Scanner.LaserState);
                s.Scanner.RunSetLaser();
                Assert.Equal(0, lasers.Next());
                Assert.Equal(0, s.Scanner.LaserState);
            }
        }

        [Fact]
        public void ScanOfTopogramAndAxialMovesScansAndShowsTheImages()
        {
            using (Session s = new Session())
            {
                BlockingCollection<float> moves = new BlockingCollection<float>();
                BlockingCollection<string> ready = new BlockingCollection<string>(), images = new BlockingCollection<string>(),
                    tasks = new BlockingCollection<string>(), terminated = new BlockingCollection<string>();
                // Both SetNotify and the specific notifiers add to the moves and ready
                // collections, and two entries of each are expected below.
                s.Scanner.SetNotify(moves.Add, ready.Add);
                s.Scanner.SetMoveTableNotify((position, isOK) => moves.Add(position));
                s.Scanner.SetStartScanNotify((series, isOK) => ready.Add(series));
                // Each image is recorded as width x height, scan type and pixel data length, so a
                // single string compare checks all four.
                s.Scanner.ShowImageAction(i => images.Add(i.Width + "x" + i.Height + " type " + i.ImageHeader.scanType + ", " + i.ImagePixelData.Length));
                s.Scanner.GetCurrentTaskProcessInfo(t => tasks.Add(t.CommandName.Trim()));
                s.Scanner.SubscribeTerminatedResult(h => terminated.Add(h.CommandName.Trim()));
                s.Connect();

                // The topogram has table position 100, speed 0 and 3 acquisitions; the axial
                // cluster has 150, 360 and 2; the single recon covers acquisitions 1 to 2.
                ClusterData topo = Scans.Cluster("topo", 100f, 0f, 3);
                topo.patientId = "张三";
                topo.customerPrivateCluster = @"D:\共享\SER0001";
                // The two counts match the lengths of the two lists.
                s.Scanner.Confirm(2, 1, new ArrayList { topo, Scans.Cluster("axial", 150f, 360f, 2) }, new ArrayList { Scans.Recon(1, 2) });
                // 簇块从 8 字节的两个计数之后开始，路径在块内第 276 字节起
                Assert.Equal(@"D:\共享\SER0001", Encoding.UTF8.GetString(s.StandIn.WaitFor("RunScan").Payload, 8 + 276, 8192).Trim());
                Assert.Equal(100f, moves.Next());
                Assert.Equal(100f, moves.Next());
                s.Scanner.Move();
                Assert.Equal("SER0001", ready.Next().Trim());
                Assert.Equal("SER0001", ready.Next().Trim());
                // StartScan is sent only after both series-ready notifications.
                s.Scanner.StartScan();

                Assert.Equal("EndScan", tasks.Next());
                // The topogram is 982 wide and 3 packets of TopoRowsPerPacket rows high, with 2
                // bytes per pixel. Each axial image is 512 * 512 * 2 = 524288 bytes, and recon 1
                // to 2 yields two of them.
                int rows = 3 * ScannerStandIn.TopoRowsPerPacket;
                Assert.Equal("982x" + rows + " type 1, " + 982 * rows * 2, images.Next());
                Assert.Equal("512x512 type 2, 524288", images.Next());
                Assert.Equal("512x512 type 2, 524288", images.Next());
                Assert.NotNull(s.StandIn.WaitFor("EvTopoAccepted"));

                s.Scanner.StopScan();
                Assert.Equal("EndScan", terminated.Next());
                s.Scanner.StopRotation();
                // StopRotation sends RunRot with a speed of 0.
                Assert.Equal(0f, BitConverter.ToSingle(s.StandIn.WaitFor("RunRot").Payload, 0));
            }
        }

        [Fact]
        public void PostReconShowsTheImagesOfBothReconsAndSavesTheReport()
        {
            using (Session s = new Session())
            {
                BlockingCollection<string> images = new BlockingCollection<string>();
                s.Scanner.ShowImageAction(i => images.Add(i.Width + "x" + i.Height + " " + new string(i.ImageHeader.patientId).Trim()
                    + " " + new string(i.ImageHeader.imageSeriesId).Trim()));
                s.Connect();
                // Counts the files already present, so that a new report shows up as a larger
                // count.
                int saved = Reports().Length;

                ReconData named = Scans.Recon(3, 3);
                named.patientId = "张三";
                // Recon 1 to 2 gives two images and recon 3 to 3 gives one. The header's patient
                // id and image series id come from each recon, including the non-ASCII name.
                s.Scanner.RunPostRecon(2, new ArrayList { Scans.Recon(1, 2), named });
                Assert.Equal("512x512 P0001 IMG1", images.Next());
                Assert.Equal("512x512 P0001 IMG1", images.Next());
                Assert.Equal("512x512 张三 IMG3", images.Next());

                Assert.NotNull(s.StandIn.WaitFor("EvImagesReadyAck"));
                Assert.NotNull(s.StandIn.WaitFor("EvUiGetObjReady"));
                Scans.Eventually(() => Reports().Length > saved);

                // 图像与报告通道在包中途断开：重连之后照常送到
                s.StandIn.DropRcData();
                Scans.Eventually(() => s.StandIn.Connected == 8);
                s.Disconnect();
                s.Connect();
                saved = Reports().Length;
                // After reconnecting, one more recon must still deliver its image, the ready event
                // and a new report.
                s.Scanner.RunPostRecon(1, new ArrayList { Scans.Recon(4, 4) });
                Assert.Equal("512x512 P0001 IMG4", images.Next());
                Assert.NotNull(s.StandIn.WaitFor("EvUiGetObjReady", 2));
                Scans.Eventually(() => Reports().Length > saved);
            }
        }

        private static string[] Reports()
        {
            // Reports are the files in the relative Data directory, and a missing directory counts
            // as no reports.
            return Directory.Exists("Data") ? Directory.GetFiles("Data") : new string[0];
        }

        [Fact]
        public void AirScanReturnsEachItemAndNeedsOne()
        {
            using (Session s = new Session())
            {
                BlockingCollection<string> notify = new BlockingCollection<string>(), items = new BlockingCollection<string>(),
                    terminated = new BlockingCollection<string>();
                s.Scanner.SetStartScAirScanNotify(() => notify.Add("ready"));
                s.Scanner.SetEndAirScanNotify(() => notify.Add("end"));
                s.Scanner.SubscribeEvAirScanEnd(e => items.Add(e.ScanData.kv + "/" + e.ScanData.ma));
                s.Scanner.SubscribeTerminatedResult(h => terminated.Add(h.CommandName.Trim()));
                s.Connect();

                // An empty item list is refused with -1.
                Assert.Equal(-1, s.Scanner.RunAirScan(new ArrayList()));
                s.Scanner.RunAirScan(new ArrayList { Scans.AirScan(80, 100), Scans.AirScan(120, 200) });
                Assert.Equal("ready", notify.Next());
                Assert.Equal(1, s.StandIn.Count("RunAirScan"));
                s.Scanner.StartScAirScan();
                // Each air-scan item produces one end event in list order, recorded as kv/ma.
                Assert.Equal("80/100", items.Next());
                Assert.Equal("120/200", items.Next());
                Assert.Equal("end", notify.Next());

                s.Scanner.TermAirScan();
                Assert.Equal("EndAirScan", terminated.Next());
            }
        }

        [Fact]
        public void CommandBeforeConnectReturnsMinusOne()
        {
            // A command on a client that never connected returns -1.
            Assert.Equal(-1, new ZaldaLorImpl().RunWarmup());
        }
    }
}
