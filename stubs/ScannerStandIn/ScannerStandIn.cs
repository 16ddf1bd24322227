// 替身（stand-in）：CT 扫描仪的扫描控制（SC）与重建控制（RC）服务器的简单替身，不是扫描仪本身。
// 真正的服务器驱动设备，这里无法获得；替身只监听 127.0.0.1，让 ZaldaLor 库的代码能跑通每个任务。
// 每个回答都由库发来的内容算出（床位、扫描簇、重建、热容量），没有固定的答案。
// 启动：mono ScannerStandIn.exe [scMsg scNonimage rcMsg rcImage rcNonimage]
// 标准输入：estop 按下急停，quit 退出。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZaldaLor.StandIn
{
    /// <summary>
    /// 替身收到的一条消息
    /// </summary>
    public class Received
    {
        public string Port;
        public string Command;
        public uint MessageNumber;
        public uint DataSize;
        public byte[] Payload;
    }

    public class ScannerStandIn
    {
        public static readonly ushort[] DefaultPorts = { 7701, 7702, 7703, 7704, 7705 };

        // 床的行程（替身自定）
        public const float HzMin = 0f, HzMax = 2000f;
        public const int VtMin = 300, VtMax = 1000;
        // 热容量（kV·mA·s），scaled 为其百分比；每秒冷却 CoolingPerSecond
        public const long HeatCapacity = 2000000, CoolingPerSecond = 1000;
        // 找不到已准备扫描时 EndScan 的错误码（替身自定）
        public const uint NoScanPrepared = 3;
        public const int TopoWidth = 982, TopoRowsPerPacket = 20, SliceSize = 512, HeaderLength = 11776;
        const int ClusterSize = 12462, ReconSize = 1536, AirScanSize = 308;

        class Port
        {
            public string Name;
            public TcpListener Listener;
            public List<Socket> Connections = new List<Socket>();
        }

        class Cluster
        {
            public string ScanType, PatientId, StudyId, ScanSeriesId, ClusterId;
            public uint Kv, Ma, Acquisitions;
            public float ScanSpeed, TablePosition, Feed;
        }

        class Recon
        {
            public string PatientId, StudyId, ScanSeriesId, ClusterId, ImageSeriesId, ScanType;
            public int Fov, Level;
            public uint Start, End;
        }

        private readonly Port scMsg, scNonimage, rcMsg, rcImage, rcNonimage;
        private readonly List<Received> received = new List<Received>();
        private readonly object state = new object();

        private float tableHz, tableVt = VtMin;
        private long heat;
        private DateTime cooled = DateTime.Now;
        private List<Cluster> scan;
        private bool scanReady;
        private List<Cluster> lastScan = new List<Cluster>();
        private List<byte[]> airScans = new List<byte[]>();

        public ScannerStandIn(params ushort[] ports)
        {
            if (ports == null || ports.Length != 5)
            {
                ports = new ushort[5];
            }
            scMsg = Listen("SC msg", ports[0]);
            scNonimage = Listen("SC nonimage", ports[1]);
            rcMsg = Listen("RC msg", ports[2]);
            rcImage = Listen("RC image", ports[3]);
            rcNonimage = Listen("RC nonimage", ports[4]);
        }

        /// <summary>
        /// 实际监听的端口：scMsg, scNonimage, rcMsg, rcImage, rcNonimage
        /// </summary>
        public ushort[] Ports
        {
            get
            {
                return new[] { scMsg, scNonimage, rcMsg, rcImage, rcNonimage }
                    .Select(p => (ushort)((IPEndPoint)p.Listener.LocalEndpoint).Port).ToArray();
            }
        }

        /// <summary>
        /// 所有端口上仍打开的连接数
        /// </summary>
        public int Connected
        {
            get
            {
                return new[] { scMsg, scNonimage, rcMsg, rcImage, rcNonimage }.Sum(p => { lock (p.Connections) { return p.Connections.Count; } });
            }
        }

        public void Stop()
        {
            foreach (Port port in new[] { scMsg, scNonimage, rcMsg, rcImage, rcNonimage })
            {
                port.Listener.Stop();
                lock (port.Connections)
                {
                    port.Connections.ForEach(s => s.Close());
                    port.Connections.Clear();
                }
            }
        }

        /// <summary>
        /// 按下急停：要求确认
        /// </summary>
        public void PressEStop()
        {
            Send(scMsg, null, "EvEStop", 0, EStopPayload(1, 1));
        }

        /// <summary>
        /// RC 的图像与非图像通道在送出半个包后断开
        /// </summary>
        public void DropRcData()
        {
            byte[] image = ImagePacket("", "", "", "", "", 2, 0, 0, 1, 1, SliceSize * SliceSize, 0, SliceSize);
            foreach (var half in new[] { Tuple.Create(rcImage, image), Tuple.Create(rcNonimage, ReportPacket()) })
            {
                SendData(half.Item1, half.Item2.Take(half.Item2.Length / 2).ToArray());
                lock (half.Item1.Connections)
                {
                    half.Item1.Connections.ForEach(c => c.Close());
                    half.Item1.Connections.Clear();
                }
            }
        }

        /// <summary>
        /// 等到收到第 nth 条 command，最多 timeoutMs 毫秒；超时返回 null
        /// </summary>
        public Received WaitFor(string command, int nth = 1, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (true)
                {
                    Received found = received.Where(r => r.Command == command).Skip(nth - 1).FirstOrDefault();
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (found != null || left <= 0)
                    {
                        return found;
                    }
                    Monitor.Wait(received, left);
                }
            }
        }

        public int Count(string command)
        {
            lock (received)
            {
                return received.Count(r => r.Command == command);
            }
        }

        private Port Listen(string name, ushort portNumber)
        {
            Port port = new Port { Name = name, Listener = new TcpListener(IPAddress.Loopback, portNumber) };
            port.Listener.Start();
            Thread accept = new Thread(() => AcceptLoop(port)) { IsBackground = true };
            accept.Start();
            return port;
        }

        private void AcceptLoop(Port port)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = port.Listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                lock (port.Connections)
                {
                    port.Connections.Add(socket);
                }
                Console.WriteLine("{0}: connection from {1}", port.Name, socket.RemoteEndPoint);
                if (port == scMsg)
                {
                    Send(port, socket, "EvScReady", 0, null);
                }
                if (port == rcMsg)
                {
                    Send(port, socket, "EvRcReady", 0, null);
                }
                Thread reader = new Thread(() => ReadLoop(port, socket)) { IsBackground = true };
                reader.Start();
            }
        }

        private void ReadLoop(Port port, Socket socket)
        {
            try
            {
                while (true)
                {
                    if (port != scMsg && port != rcMsg)
                    {
                        // 数据端口只送不收：读到对方关闭为止
                        if (socket.Receive(new byte[1024]) == 0)
                        {
                            break;
                        }
                        continue;
                    }
                    byte[] headerBytes = ReadExactly(socket, 76);
                    if (headerBytes == null)
                    {
                        break;
                    }
                    MessageHeader header = new MessageHeader(headerBytes);
                    string command = header.CommandName.Trim();
                    byte[] payload;
                    if (command == "RunScan")
                    {
                        // 头中的 DataSize 固定为 14006，不可用：按两个计数读
                        byte[] counts = ReadExactly(socket, 8);
                        payload = counts.Concat(ReadExactly(socket,
                            BitConverter.ToInt32(counts, 0) * ClusterSize + BitConverter.ToInt32(counts, 4) * ReconSize)).ToArray();
                    }
                    else if (command == "RunPostRecon")
                    {
                        // 头中的 DataSize 固定为 1540：按计数读
                        byte[] count = ReadExactly(socket, 4);
                        payload = count.Concat(ReadExactly(socket, BitConverter.ToInt32(count, 0) * ReconSize)).ToArray();
                    }
                    else
                    {
                        payload = ReadExactly(socket, (int)header.DataSize);
                    }
                    if (payload == null)
                    {
                        break;
                    }
                    Console.WriteLine("{0} < {1} [{2}] {3} bytes", port.Name, command, header.MessageNumber, payload.Length);
                    Received message = new Received { Port = port.Name, Command = command, MessageNumber = header.MessageNumber, DataSize = header.DataSize, Payload = payload };
                    lock (state)
                    {
                        lock (received)
                        {
                            received.Add(message);
                            Monitor.PulseAll(received);
                        }
                        if (port == scMsg)
                        {
                            HandleSc(socket, command, payload);
                        }
                        else
                        {
                            HandleRc(socket, command);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is SocketException || ex is ObjectDisposedException))
                {
                    Console.WriteLine("{0}: {1}", port.Name, ex);
                }
            }
            lock (port.Connections)
            {
                port.Connections.Remove(socket);
            }
            socket.Close();
        }

        private static byte[] ReadExactly(Socket socket, int size)
        {
            byte[] buffer = new byte[size];
            int read = 0;
            while (read < size)
            {
                int n = socket.Receive(buffer, read, size - read, SocketFlags.None);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private void HandleSc(Socket from, string command, byte[] payload)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(payload));
            switch (command)
            {
                case "RunQueryHw":
                    Send(scMsg, from, "EndQueryHw", 1, QueryHwPayload());
                    break;
                case "RunScKeepAlive":
                    Send(scMsg, from, "EndScKeepAlive", 0, null);
                    break;
                case "RunWarmup":
                    Send(scMsg, from, "EvWarmupReady", 16, null);
                    break;
                case "StartWarmup":
                    Expose(16, 120, 100, 5);
                    Send(scMsg, from, "EndWarmup", 16, null);
                    break;
                case "TermWarmup":
                    Send(scMsg, from, "EndWarmup", 16, null, 1);
                    break;
                case "RunTbMvHz":
                    MoveHz(from, reader.ReadSingle());
                    break;
                case "TermTbMvHz":
                    Send(scMsg, from, "EndTbMvHz", 13, Floats(tableHz, 0f), 1);
                    break;
                case "RunTbMvVt":
                    MoveVt(from, reader.ReadInt32());
                    break;
                case "TermTbMvVt":
                    Send(scMsg, from, "EndTbMvVt", 13, Floats(tableVt), 1);
                    break;
                case "RunSetLasers":
                    Send(scMsg, null, "EvLasers", 13, BitConverter.GetBytes(reader.ReadInt32()));
                    break;
                case "RunRot":
                    Send(scMsg, from, "EndRot", 21, Floats(reader.ReadSingle()));
                    break;
                case "RunScan":
                    PrepareScan(from, reader);
                    break;
                case "StartScScan":
                    RunScan(from);
                    break;
                case "TermScan":
                    scan = null;
                    Send(scMsg, from, "EndScan", 10, null, 1);
                    break;
                case "RunPostRecon":
                    PostRecon(from, reader);
                    break;
                case "RunAirScan":
                    int numberOfAirScans = reader.ReadInt32();
                    reader.ReadBytes(8 + 28);
                    airScans = Enumerable.Range(0, numberOfAirScans).Select(i => reader.ReadBytes(AirScanSize)).ToList();
                    Send(scMsg, from, "EvAirScanReady", 22, null);
                    break;
                case "StartScAirScan":
                    airScans.ForEach(data => Send(scMsg, from, "EvAirScanEnd", 22, data));
                    airScans.Clear();
                    Send(scMsg, from, "EndAirScan", 22, null);
                    break;
                case "TermAirScan":
                    airScans.Clear();
                    Send(scMsg, from, "EndAirScan", 22, null, 1);
                    break;
                case "EvEmergencyAck":
                    Send(scMsg, null, "EvEStop", 0, EStopPayload(0, 0));
                    break;
            }
        }

        private void HandleRc(Socket from, string command)
        {
            switch (command)
            {
                case "RunRcKeepAlive":
                    Send(rcMsg, from, "EndRcKeepAlive", 0, null);
                    break;
                case "EvImagesReadyAck":
                    Send(rcMsg, from, "EvDownloadObjs", 2, null);
                    break;
                case "EvUiGetObjReady":
                    SendData(rcNonimage, ReportPacket());
                    break;
            }
        }

        private void MoveHz(Socket from, float target)
        {
            if (target < HzMin || target > HzMax)
            {
                Send(scMsg, from, "EndTbMvHz", 13, Floats(tableHz, 0f), 2);
                return;
            }
            float relative = target - tableHz;
            tableHz = target;
            Send(scMsg, null, "EvHzTbMv", 13, Floats(tableHz, relative));
            Send(scMsg, from, "EndTbMvHz", 13, Floats(tableHz, relative));
            if (scan != null && !scanReady && Math.Abs(tableHz - scan[0].TablePosition) < 0.05f)
            {
                scanReady = true;
                Send(scMsg, from, "EvScanReady", 10, Chars(scan[0].ScanSeriesId, 64));
            }
        }

        private void MoveVt(Socket from, int target)
        {
            if (target < VtMin || target > VtMax)
            {
                Send(scMsg, from, "EndTbMvVt", 13, Floats(tableVt), 2);
                return;
            }
            tableVt = target;
            Send(scMsg, null, "EvVtTbMv", 13, Floats(tableVt));
            Send(scMsg, from, "EndTbMvVt", 13, Floats(tableVt));
        }

        private void PrepareScan(Socket from, BinaryReader reader)
        {
            int clusters = reader.ReadInt32();
            reader.ReadInt32();
            scan = Enumerable.Range(0, clusters).Select(i => ReadCluster(reader.ReadBytes(ClusterSize))).ToList();
            scanReady = false;
            if (scan.Count == 0)
            {
                scan = null;
                return;
            }
            Send(scMsg, from, "EvSetHzScanPos", 10, Floats(scan[0].TablePosition));
        }

        private void RunScan(Socket from)
        {
            if (scan == null || !scanReady)
            {
                Send(scMsg, from, "EndScan", 10, null, NoScanPrepared);
                return;
            }
            foreach (Cluster cluster in scan)
            {
                Send(scMsg, null, "EvXray", 10, BitConverter.GetBytes((ushort)1));
                SendClusterImages(cluster);
                Send(scMsg, null, "EvXray", 10, BitConverter.GetBytes((ushort)0));
                AddHeat((long)cluster.Kv * cluster.Ma * ExposureSeconds(cluster));
                Send(scMsg, from, "EvClusterEnd", 10, ClusterEndPayload(cluster));
            }
            lastScan = scan;
            scan = null;
            Send(scMsg, null, "EvHeatStorage", 19, HeatPayload());
            Send(scMsg, from, "EndScan", 10, null);
            Send(rcMsg, null, "EvImagesReady", 0, null);
        }

        private void PostRecon(Socket from, BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Recon recon = ReadRecon(reader.ReadBytes(ReconSize));
                Cluster source = lastScan.FirstOrDefault(c => c.ClusterId.Trim() == recon.ClusterId.Trim());
                uint images = recon.End >= recon.Start ? recon.End - recon.Start + 1 : 1;
                for (uint n = 1; n <= images; n++)
                {
                    SendData(rcImage, ImagePacket(recon.PatientId, recon.StudyId, recon.ScanSeriesId, recon.ImageSeriesId, recon.ClusterId,
                        ScanTypeOf(recon.ScanType), source == null ? 0 : source.Kv, source == null ? 0 : source.Ma, n, images,
                        SliceSize * SliceSize, recon.Fov + recon.Level + (int)n, SliceSize));
                }
            }
            Send(scMsg, from, "EndPostRecon", 14, null);
            Send(rcMsg, null, "EvImagesReady", 0, null);
        }

        /// <summary>
        /// 一次曝光：EvXray 1，EvXray 0，累加热量并发 EvHeatStorage
        /// </summary>
        private void Expose(uint number, uint kv, uint ma, long seconds)
        {
            Send(scMsg, null, "EvXray", number, BitConverter.GetBytes((ushort)1));
            Send(scMsg, null, "EvXray", number, BitConverter.GetBytes((ushort)0));
            AddHeat((long)kv * ma * seconds);
            Send(scMsg, null, "EvHeatStorage", 19, HeatPayload());
        }

        /// <summary>
        /// 先按经过的时间冷却，再加上这次曝光的热量
        /// </summary>
        private void AddHeat(long exposure)
        {
            DateTime now = DateTime.Now;
            heat = Math.Max(0, heat - (long)((now - cooled).TotalSeconds * CoolingPerSecond)) + exposure;
            cooled = now;
        }

        /// <summary>
        /// 定位像：每次采集一个包（20 行，宽 982），最后一个只有头的包结束；轴扫/螺旋：每次采集一层 512 × 512
        /// </summary>
        private void SendClusterImages(Cluster c)
        {
            uint scanType = ScanTypeOf(c.ScanType);
            uint images = Math.Max(1, c.Acquisitions);
            int width = scanType == 1 ? TopoWidth : SliceSize;
            int pixels = scanType == 1 ? TopoWidth * TopoRowsPerPacket : SliceSize * SliceSize;
            for (uint n = 1; n <= images; n++)
            {
                SendData(rcImage, ImagePacket(c.PatientId, c.StudyId, c.ScanSeriesId, c.ScanSeriesId, c.ClusterId, scanType, c.Kv, c.Ma,
                    n, images, pixels, (int)(c.Kv + c.Ma + n), width));
            }
            if (scanType == 1)
            {
                SendData(rcImage, ImagePacket(c.PatientId, c.StudyId, c.ScanSeriesId, c.ScanSeriesId, c.ClusterId, scanType, c.Kv, c.Ma,
                    images, images, 0, 0, width));
            }
        }

        /// <summary>
        /// 扫描类型规则：以 topo 开头为定位像（1），以 heli 开头为螺旋（3），其余为轴扫（2）
        /// </summary>
        private static uint ScanTypeOf(string scanType)
        {
            string type = scanType.Trim().ToLowerInvariant();
            return type.StartsWith("topo") ? 1u : type.StartsWith("heli") ? 3u : 2u;
        }

        /// <summary>
        /// 曝光时间：每次采集转一圈，scanSpeed 为度/秒；scanSpeed 为 0 时每次采集 1 秒
        /// </summary>
        private static long ExposureSeconds(Cluster c)
        {
            float perAcquisition = c.ScanSpeed > 0 ? 360f / c.ScanSpeed : 1f;
            return (long)Math.Ceiling(Math.Max(1, c.Acquisitions) * perAcquisition);
        }

        /// <summary>
        /// 图像包：Int64 总长，然后按 SCRCUtilities.GetImageHeaderInfo 的顺序和宽度写头（共 11768 字节），然后 16 位像素
        /// </summary>
        private static byte[] ImagePacket(string patientId, string studyId, string scanSeriesId, string imageSeriesId, string clusterId,
            uint scanType, uint kv, uint ma, uint imageNumber, uint expectedImages, int pixels, int seed, int width)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((long)HeaderLength + pixels * 2);
            writer.Write(0);                      // type
            writer.Write((uint)HeaderLength);     // dataHeaderLength
            writer.Write(new byte[8]);            // version, objectType
            writer.Write(Chars(patientId, 64));
            writer.Write(Chars(studyId, 64));
            writer.Write(Chars(scanSeriesId, 64));
            writer.Write(Chars(imageSeriesId, 64));
            writer.Write(scanType);
            writer.Write(new byte[80]);           // kernelId 至 gridVoltage2
            writer.Write(kv);
            writer.Write(ma);
            writer.Write(new byte[352]);          // maMin 至 detectorList
            writer.Write(0u);                     // acquisitionNumber
            writer.Write(imageNumber);
            writer.Write(expectedImages);
            writer.Write(Chars("", 4));           // categorization
            writer.Write(Chars(clusterId, 4));
            writer.Write(new byte[HeaderLength - stream.Position]);
            for (int i = 0; i < pixels; i++)
            {
                writer.Write((ushort)(seed + i % width));
            }
            writer.Flush();
            return stream.ToArray();
        }

        private static Cluster ReadCluster(byte[] block)
        {
            return new Cluster
            {
                ScanType = Text(block, 0, 8),
                PatientId = Text(block, 8, 64),
                StudyId = Text(block, 72, 64),
                ScanSeriesId = Text(block, 136, 64),
                ClusterId = Text(block, 200, 4),
                Kv = BitConverter.ToUInt32(block, 204),
                Ma = BitConverter.ToUInt32(block, 208),
                ScanSpeed = BitConverter.ToSingle(block, 228),
                TablePosition = BitConverter.ToSingle(block, 232),
                Feed = BitConverter.ToSingle(block, 240),
                Acquisitions = BitConverter.ToUInt32(block, 244),
            };
        }

        private static Recon ReadRecon(byte[] block)
        {
            return new Recon
            {
                PatientId = Text(block, 0, 64),
                StudyId = Text(block, 64, 64),
                ScanSeriesId = Text(block, 128, 64),
                ClusterId = Text(block, 192, 4),
                ImageSeriesId = Text(block, 196, 64),
                Fov = BitConverter.ToInt32(block, 292),
                Start = BitConverter.ToUInt32(block, 320),
                End = BitConverter.ToUInt32(block, 324),
                Level = BitConverter.ToInt32(block, 348),
                ScanType = Text(block, 864, 8),
            };
        }

        private byte[] ClusterEndPayload(Cluster c)
        {
            long seconds = ExposureSeconds(c);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Chars(c.ScanSeriesId, 64));
            writer.Write(Chars(c.ClusterId, 4));
            writer.Write((float)c.Kv);
            writer.Write((float)(c.Ma * seconds));
            writer.Write(c.TablePosition);
            writer.Write(c.TablePosition + c.Feed * Math.Max(1, c.Acquisitions));
            writer.Write(seconds * 1000);
            writer.Write(0f);
            writer.Write(0f);
            writer.Write(0L);
            return stream.ToArray();
        }

        private byte[] HeatPayload()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((int)heat);
            writer.Write((int)(heat * 100 / HeatCapacity));
            writer.Write((uint)(heat / CoolingPerSecond));
            writer.Write("");
            return stream.ToArray();
        }

        private static byte[] EStopPayload(int status, int ackRequired)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(status);
            writer.Write(ackRequired);
            writer.Write("");
            return stream.ToArray();
        }

        private static byte[] QueryHwPayload()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Chars("STANDIN-TUBE", 16));
            writer.Write(Chars("SN-0001", 16));
            writer.Write(40f);                   // xrayTubeColdThreshold
            writer.Write(100);                   // tableAccelDistance
            writer.Write(50);                    // tableAccelDistanceTopo
            writer.Write(0);                     // lisaEnabled
            writer.Write(Chars("DMS-0001", 16));
            writer.Write(Chars("SYS-0001", 16));
            writer.Write(0);                     // gantryControlBoxConnected
            writer.Write(1);                     // powerSource
            writer.Write(HzMax / 2);             // isoCenter
            writer.Write((ushort)HzMax);         // tableTranslate
            writer.Write(new byte[12]);
            return stream.ToArray();
        }

        /// <summary>
        /// 报告包：Int64 总长，然后 UTF-8 文本
        /// </summary>
        private byte[] ReportPacket()
        {
            byte[] report = Encoding.UTF8.GetBytes(Report());
            return BitConverter.GetBytes((long)report.Length + 8).Concat(report).ToArray();
        }

        private string Report()
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine("Scan report: " + lastScan.Count + " clusters");
            foreach (Cluster c in lastScan)
            {
                report.AppendFormat("series {0} cluster {1} type {2} kV {3} mAs {4} on {5} off {6} images {7}\n",
                    c.ScanSeriesId.Trim(), c.ClusterId.Trim(), ScanTypeOf(c.ScanType), c.Kv, c.Ma * ExposureSeconds(c),
                    c.TablePosition, c.TablePosition + c.Feed * Math.Max(1, c.Acquisitions), Math.Max(1, c.Acquisitions));
            }
            report.AppendFormat("heat {0} ({1}%)\n", heat, heat * 100 / HeatCapacity);
            return report.ToString();
        }

        private static byte[] Floats(params float[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// UTF-8，用空格补足宽度，截到 width 字节
        /// </summary>
        private static byte[] Chars(string text, int width)
        {
            return Encoding.UTF8.GetBytes(text.PadRight(width)).Take(width).ToArray();
        }

        private static string Text(byte[] block, int offset, int width)
        {
            return Encoding.UTF8.GetString(block, offset, width);
        }

        /// <summary>
        /// 发消息：to 为 null 时发给该端口的每个连接（设备事件）
        /// </summary>
        private void Send(Port port, Socket to, string command, uint number, byte[] payload, uint errorCode = 0)
        {
            payload = payload ?? new byte[0];
            MessageHeader header = new MessageHeader
            {
                CommandName = command,
                Origin = port == scMsg ? "SC" : "RC",
                ErrorCode = errorCode,
                DataSize = (uint)payload.Length,
                MessageNumber = number,
            };
            Console.WriteLine("{0} > {1} [{2}] error {3}, {4} bytes", port.Name, command, number, errorCode, payload.Length);
            Write(port, to, header.ToByteArray().Concat(payload).ToArray());
        }

        private void SendData(Port port, byte[] data)
        {
            Console.WriteLine("{0} > {1} bytes", port.Name, data.Length);
            Write(port, null, data);
        }

        private static void Write(Port port, Socket to, byte[] data)
        {
            List<Socket> targets;
            lock (port.Connections)
            {
                targets = to == null ? port.Connections.ToList() : new List<Socket> { to };
            }
            foreach (Socket socket in targets)
            {
                try
                {
                    lock (socket)
                    {
                        socket.Send(data);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: send failed: {1}", port.Name, ex.Message);
                }
            }
        }

        public static void Main(string[] args)
        {
            ushort[] ports = args.Length == 5 ? args.Select(ushort.Parse).ToArray() : DefaultPorts;
            ScannerStandIn standIn = new ScannerStandIn(ports);
            Console.WriteLine("Scanner stand-in on 127.0.0.1, ports (SC msg, SC nonimage, RC msg, RC image, RC nonimage): {0}",
                string.Join(" ", standIn.Ports));
            Console.WriteLine("Type estop to press the emergency stop, quit to end.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "estop")
                {
                    standIn.PressEStop();
                }
                else if (line.Trim() == "quit")
                {
                    standIn.Stop();
                    return;
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
