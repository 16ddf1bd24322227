/*
 * Manages a session with two remote endpoints through SCModule and RCModule. Connect pings the
 * host, opens the SC link, then the RC link and both callback channels, and sends a hardware
 * query. The two message handlers match command names, pass decoded events to subscriber delegates
 * and answer some events directly. A ready counter shared by both handlers starts a one-second
 * keep-alive timer once both sides report ready, and sends one more hardware query after two
 * keep-alive replies. RetrievePacket reassembles chunked objects and writes them to files, and
 * MessageHeader and NonImageHeader define the fixed binary headers.
 */
using NovelLogManagement;
using ZaldaLor.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;

namespace ZaldaLor
{
    /// <summary>
    /// Drives the two modules passed in. ZaldaLorImpl registers RetrieveSCMessage and
    /// RetrieveRCMessage in TaskDistribution's routing tables.
    /// </summary>
    class InitTask
    {
        private SCModule sCModule;
        private RCModule rCModule;
        /// <summary>
        /// Holds the latest EndQueryHw reply parsed in RetrieveSCMessage, and each new reply
        /// replaces it.
        /// </summary>
        private EndQueryHw endQueryHw;
        /// <summary>
        /// Chunks of the object being received, keyed by byte offset, and cleared when a
        /// terminating packet starts assembly.
        /// </summary>
        private Dictionary<long, DataPacket> dataPackets;
        private System.Timers.Timer timer;

        /// <summary>
        /// A multicast delegate, because SetEvEmergencyAck combines each new handler with the ones
        /// already stored.
        /// </summary>
        private StartEvEmergencyAck startEvEmergencyAck;
        private StartWarmupNotify startWarmupNotify;
        public Action<float> GetTableHzPosition;
        private Action<float> EvVtTbMvPositonAction;

        public Action<int> GetDoorStatusAction;
        public Action<int> EvLasersAction;
        public Action<EvHeatStorage> GetEvHeatStorageAction;
        public Action<EvXray> EvXrayAction;


        /// <summary>
        /// Handshake counter shared by the SC and RC handlers. Each EvScReady or EvRcReady adds
        /// one, and reaching 2 starts the keep-alive. While it is at least 2, each keep-alive reply
        /// adds one, and reaching 4 sends RunQueryHw and resets it to 0. Trace: EvScReady 1,
        /// EvRcReady 2 (keep-alive starts), EndScKeepAlive 3, EndRcKeepAlive 4 (query sent, back to
        /// 0). Later keep-alive replies find it below 2 and leave it alone. It does not record
        /// which side sent an event.
        /// </summary>
        private int ready = 0;

        public InitTask(SCModule sCModule, RCModule rCModule)
        {
            this.sCModule = sCModule;
            this.rCModule = rCModule;
            this.dataPackets = new Dictionary<long, DataPacket>();
            // Fires every 1000 ms and repeats (AutoReset). It stays disabled until StartKeepAlive
            // enables it, and Disconnect disables it again.
            this.timer = new System.Timers.Timer(1000);
            this.timer.Elapsed += this.timeout;
            this.timer.AutoReset = true;
            this.timer.Enabled = false;//禁用
        }

        /// <summary>
        /// Runs on each timer tick and sends one keep-alive to SC and one to RC; the send results
        /// are only printed.
        /// </summary>
        private void timeout(object sender, ElapsedEventArgs e)
        {
            this.RunSCKeepAlive();
            this.RunRCKeepAlive();
        }

        /// <summary>
        /// Returns -1 when the ping fails, the SC connect result when that is non-zero, and
        /// otherwise the RC connect result. RC is only tried after SC returns 0.
        /// </summary>
        public int Connect(string IP, ushort scMsgPort, ushort scNonimagePort,
            ushort rcMsgPort, ushort rcImagePort, ushort rcNonimagePort)
        {
            int ret = -1;

            if (SCRCUtilities.PingIpDomainName(IP))
            {
                ret = this.sCModule.Connect(IP, scMsgPort, scNonimagePort);
                Console.WriteLine("sCModule Connect:{0}", ret);

                if (ret == 0)
                {
                    ret = this.rCModule.Connect(IP, rcMsgPort, rcNonimagePort, rcImagePort);
                    // The callback channels for both sides are opened, and the hardware query goes
                    // out over SC, whatever the RC connect returned.
                    this.sCModule.ConnectCallbackChannels(IP, scMsgPort, scNonimagePort);
                    this.rCModule.ConnectCallbackChannels(IP, rcMsgPort, rcNonimagePort, rcImagePort);
                    this.StartRunQueryHw();
                    Console.WriteLine("rCModule Connect:{0}", ret);
                }
            }
            else
            {
                Debug.WriteLine("网络异常");
                NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", "ZaldaLor", "TCPConnect to server:{0}.", " 网络异常");
            }

           


            return ret;
        }

        public void Run()
        {
            this.sCModule.Run();
            this.rCModule.Run();
        }

        /// <summary>
        /// Stops the keep-alive timer before closing the links, RC first. The result is -1 if the
        /// SC disconnect is non-zero, else the RC result. For example, RC 0 and SC 2 give -1, while
        /// RC 3 and SC 0 give 3.
        /// </summary>
        public int Disconnect()
        {
            int ret = 0;
            this.timer.Enabled = false;
            ret = this.rCModule.Disconnect();
            ret = this.sCModule.Disconnect() != 0 ? -1 : ret;
            return ret;
        }

        public void StartRunQueryHw()
        {
            this.StartQueryHW();
        }

        private void OnGetTableHzPosition(Action<float> action)
        {
            this.GetTableHzPosition += action;
        }

        public void OnEvVtTbMvPositonAction(Action<float> action)
        {
            this.EvVtTbMvPositonAction += action;
        }

        private void GetDoorStatus(Action<int> action) { }

        internal int SetEvEmergencyAck(StartEvEmergencyAck startEvEmergency)
        {
            // Combines with any stored delegate, so each call adds another handler that runs when
            // EvEStop asks for an acknowledgement. Nothing here removes them, and the method
            // always returns 0.
            this.startEvEmergencyAck = this.startEvEmergencyAck + startEvEmergency;
            return 0;
        }

        internal void SetStartWarmup(StartWarmupNotify startWarmup)
        {
            // Replaces any earlier handler; an EvWarmupReady message invokes it.
            this.startWarmupNotify = startWarmup;
        }


        /// <summary>
        /// Requests one object of data type 69 from SC through a RunScGetObject message, which
        /// serializes these two fields.
        /// </summary>
        private void startGetZBackupTable()
        {
            RunScGetObject runScGetObject = new RunScGetObject();
            runScGetObject.dataType = 69;
            runScGetObject.numberOfFiles = 1;
            byte[] RunScGetObjectData = runScGetObject.ToByteArray();
            this.sCModule.SendMsg(ref RunScGetObjectData);
        }

        /// <summary>
        /// Sends a header with no payload. Its message number TaskID.QueryHw lets TaskDistribution
        /// route the EndQueryHw reply back to RetrieveSCMessage, as registered in ZaldaLorImpl.
        /// </summary>
        private void StartQueryHW()
        {
            MessageHeader query = new MessageHeader();
            query.CommandName = "RunQueryHw";
            query.MessageNumber = TaskID.QueryHw;
            byte[] query_buffer = query.ToByteArray();
            this.sCModule.SendMsg(ref query_buffer);
        }

        /// <summary>
        /// Compares the trimmed command name with each known event in separate if blocks. Every
        /// message except EndScKeepAlive is printed with its message number.
        /// </summary>
        public void RetrieveSCMessage(MessageHeader header, byte[] buffer)
        {
            if (header.CommandName.Trim().CompareTo("EndScKeepAlive") == 0)
            {

                // Keep-alive replies count toward the handshake only after both ready events have
                // arrived; see the ready field.
                if (this.ready >= 2)
                {
                    this.ready++;
                    if (this.ready == 4)
                    {
                        this.StartQueryHW();
                        this.ready = 0;
                    }
                }
            }
            else
            {
                Console.WriteLine(header.CommandName + ":SC:" + header.MessageNumber);
            }

            // Counts SC readiness; the second ready event from either side starts the keep-alive.
            if (header.CommandName.Trim().CompareTo("EvScReady") == 0)
            {
                this.ready++;
                if (this.ready == 2)
                {
                    this.StartKeepAlive();
                }
            }

            if (header.CommandName.Trim().CompareTo("EndQueryHw") == 0)
            {
                this.endQueryHw = new EndQueryHw(buffer);
            }
            if (header.CommandName.Trim().CompareTo("EvScError") == 0)
            {
                Console.WriteLine(Encoding.UTF8.GetString(buffer));
            }

            if (header.CommandName.Trim().CompareTo("EvHzTbMv") == 0)
            {
                // Forwards only the absolute horizontal position; the subscriber that ZaldaLorImpl
                // installs rounds it to one decimal.
                float positon = EvHzTbMv.ConvertBackToEvHzTbMvInfo(buffer).absoluteTableHorizontalPosition;
                GetTableHzPosition?.Invoke(positon);
                Console.Write(header.CommandName + ":");
                Console.WriteLine(positon);
            }

            if (header.CommandName.Trim().CompareTo("EvVtTbMv") == 0)
            {
                EvVtTbMv evVtTbMv = EvVtTbMv.ConvertBackToEvVtTbMv(buffer);
                EvVtTbMvPositonAction?.Invoke(evVtTbMv.absolutePosition);
            }

            if (header.CommandName.Trim().CompareTo("EndTbMvHz") == 0)
            {
                EndTbMvHz evEndTbMvHz = EndTbMvHz.ConvertBackToEndTbMvHz(buffer);

                Debug.WriteLine("TbEndPosition:{0}", evEndTbMvHz.absolutePosition);
            }

            if (header.CommandName.Trim().CompareTo("EvEStop") == 0)
            {
                EvEStop evEStop = new EvEStop();

                // The payload is two little-endian 32-bit ints (status, then acknowledgement flag)
                // followed by a length-prefixed string, as BinaryReader.ReadString expects.
                MemoryStream memoryStream = new MemoryStream(buffer);
                BinaryReader binaryReader = new BinaryReader(memoryStream);

                evEStop.emergencyStopStatus = binaryReader.ReadInt32();
                evEStop.ackRequired = binaryReader.ReadInt32();
                evEStop.unused = binaryReader.ReadString();

                // Only a flag of exactly 1 fires the acknowledgement handlers; any other value is
                // just logged.
                if (evEStop.ackRequired.Equals(1))
                {
                    this.startEvEmergencyAck?.Invoke();
                }

                Debug.WriteLine("EvEStopStatus:{0}", evEStop.emergencyStopStatus);
                NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", this.GetType().Name, "EvEStop-->:{0}", evEStop.emergencyStopStatus);
                Debug.WriteLine("EvEStopAckRequired:{0}", evEStop.ackRequired);
                NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", this.GetType().Name, "EvEStopAckRequired-->:{0}", evEStop.ackRequired);

            }
            if (header.CommandName.Trim().CompareTo(@"EvDoorSw") == 0)
            {
                MemoryStream memoryStream = new MemoryStream(buffer);
                BinaryReader binaryReader = new BinaryReader(memoryStream);
                // The first four bytes of the payload are the door status passed to the
                // subscriber.
                int doorStatus = binaryReader.ReadInt32();
                this.GetDoorStatusAction?.Invoke(doorStatus);
            }

            if (header.CommandName.Trim().CompareTo("EvLasers") == 0)
            {
                EvLasers evLasers = EvLasers.ConvertBackToEvLasers(buffer);
                this.EvLasersAction?.Invoke(evLasers.lasersStatus);
            }

            if (header.CommandName.Trim().CompareTo("EvXray") == 0)
            {
                EvXray evXray = EvXray.ConvertBackToEvXray(buffer);
                this.EvXrayAction?.Invoke(evXray);
            }

            if (header.CommandName.Trim().CompareTo("EvHeatStorage") == 0)
            {
                EvHeatStorage evHeatStorage = new EvHeatStorage();

                MemoryStream memoryStream = new MemoryStream(buffer);
                BinaryReader binaryReader = new BinaryReader(memoryStream);

                // Layout: raw heat int, scaled heat int, unsigned time-to-cold, then a
                // length-prefixed string. ZaldaLorImpl caches the result before forwarding it.
                evHeatStorage.anodeHeatStorageRaw = binaryReader.ReadInt32();
                evHeatStorage.anodeHeatStorageScaled = binaryReader.ReadInt32();
                evHeatStorage.timeToCold = binaryReader.ReadUInt32();
                evHeatStorage.unused = binaryReader.ReadString();
                this.GetEvHeatStorageAction?.Invoke(evHeatStorage);
            }


            if (header.CommandName.Trim().CompareTo("EvWarmupReady") == 0)
            {
                this.startWarmupNotify?.Invoke();
            }
        }

        /// <summary>
        /// Unlike the SC handler, this one compares untrimmed names with 16-character space-padded
        /// literals, which match the fixed 16-character field that MessageHeader reads. For
        /// example, EndRcKeepAlive is 14 letters plus two spaces.
        /// </summary>
        public void RetrieveRCMessage(MessageHeader header, byte[] buffer)
        {
            // Shares the ready counter with the SC side, so the SC and RC keep-alive replies
            // together supply the two steps from 2 to 4.
            if (header.CommandName.CompareTo("EndRcKeepAlive  ") == 0)
            {

                if (this.ready >= 2)
                {
                    this.ready++;
                    if (this.ready == 4)
                    {
                        this.StartQueryHW();
                        this.ready = 0;
                    }
                }
            }
            else
            {
                Console.WriteLine(header.CommandName + ":RC:" + header.MessageNumber);
            }

            if (header.CommandName.CompareTo("EvRcReady       ") == 0)
            {
                this.ready++;
                if (this.ready == 2)
                {
                    this.StartKeepAlive();
                }
            }

            if (header.CommandName.CompareTo("EvDownloadObjs  ") == 0)
            {
                // Replies with EvUiGetObjReady carrying the same message number, which ties the
                // reply to the download that RC announced.
                this.StartEvUiGetObjReady(header.MessageNumber);
            }
            if (header.CommandName.CompareTo("EvRcError       ") == 0)
            {
                Console.WriteLine(Encoding.UTF8.GetString(buffer));
            }

            if (header.CommandName.CompareTo("EvImagesReady   ") == 0)
            {
                // Acknowledges on the RC message channel with sendImages set to 0.
                EvImagesReadyAck evImagesReadyAck = new EvImagesReadyAck();
                evImagesReadyAck.sendImages = 0;
                byte[] evImagesReadyAckByte = evImagesReadyAck.ToByteArray();
                this.rCModule.SendMsg(ref evImagesReadyAckByte);
            }
        }

        /// <summary>
        /// The parameter shadows the TaskID type inside this method. The command literal is already
        /// 16 characters, including one trailing space.
        /// </summary>
        private void StartEvUiGetObjReady(uint TaskID)
        {
            MessageHeader evUiGetObjReady = new MessageHeader();
            evUiGetObjReady.CommandName = "EvUiGetObjReady ";
            evUiGetObjReady.MessageNumber = TaskID;
            byte[] evUiGetObjReady_buffer = evUiGetObjReady.ToByteArray();
            this.rCModule.SendMsg(ref evUiGetObjReady_buffer);
        }

        /// <summary>
        /// Enables the timer and also sends both keep-alives at once, so the first replies do not
        /// wait for the first one-second tick.
        /// </summary>
        private void StartKeepAlive()
        {
            this.timer.Enabled = true;
            this.RunSCKeepAlive();
            this.RunRCKeepAlive();
        }

        /// <summary>
        /// A header-only message with the default message number 0; the send result is printed, not
        /// checked.
        /// </summary>
        private void RunRCKeepAlive()
        {
            MessageHeader keepALive = new MessageHeader();
            keepALive.CommandName = "RunRcKeepAlive";
            byte[] KeepAlive_buffer = keepALive.ToByteArray();
            int result = this.rCModule.SendMsg(ref KeepAlive_buffer);
            Console.WriteLine("RunRCKeepAlive:{0}", result);
        }

        private void RunSCKeepAlive()
        {
            MessageHeader keepALive = new MessageHeader();
            keepALive.CommandName = "RunScKeepAlive";
            byte[] KeepAlive_buffer = keepALive.ToByteArray();
            int result = this.sCModule.SendMsg(ref KeepAlive_buffer);
            Console.WriteLine("RunScKeepAlive:{0}", result);
        }

        /// <summary>
        /// Reassembles one object sent in chunks. Chunks are buffered by byte offset until a packet
        /// arrives whose packetHeaderLength equals its packetLength. That packet triggers assembly,
        /// and its own buffer is not appended.
        /// </summary>
        public void RetrievePacket(PacketHeader header, byte[] buffer)
        {

            if (header.packetHeaderLength == header.packetLength)
            {
                // Orders chunks by offset, so chunks arriving at 4096, 0 and 8192 are written as
                // 0, 4096, 8192. Gaps or overlaps between offsets are not checked.
                Dictionary<long, DataPacket> orderedPackets = dataPackets.OrderBy(o => o.Key)
                    .ToDictionary(p => p.Key, p => p.Value);
                // Clearing before assembly leaves the buffer empty for the next object, even if
                // the parsing below throws.
                dataPackets.Clear();
                using (MemoryStream memoryStream = new MemoryStream())
                using (BinaryWriter dataWriter = new BinaryWriter(memoryStream, System.Text.Encoding.UTF8))
                {
                    foreach (KeyValuePair<long, DataPacket> kvpData in orderedPackets)
                    {
                        DataPacket packetData = kvpData.Value;
                        // BinaryWriter writes byte arrays with no length prefix, so the stream is
                        // the plain concatenation of the chunk payloads.
                        dataWriter.Write(packetData.Buffer);
                        dataWriter.Flush();
                    }

                    byte[] fileData = memoryStream.ToArray();
                    // Parses the header from the start of the assembled bytes, then rewinds the
                    // stream to read the body.
                    NonImageHeader nonImageHeader = new NonImageHeader(fileData);

                    memoryStream.Seek(0, SeekOrigin.Begin);
                    BinaryReader binReader = new BinaryReader(memoryStream, Encoding.UTF8);
                    // Skips a fixed 512 bytes, of which NonImageHeader parses the first 184.
                    binReader.ReadBytes(NonImageHeader.size());
                    // The body length is TotalLength minus DataHeaderLength; for example, 10512
                    // and 512 give 10000 bytes, read right after the skip. If the stream holds
                    // fewer bytes, Read returns fewer and the rest of the array stays zero.
                    long fileLength = nonImageHeader.TotalLength - nonImageHeader.DataHeaderLength;
                    byte[] nonImageData = new byte[fileLength];
                    binReader.Read(nonImageData, 0, (int)fileLength);

                    RetrieveNonimage(nonImageHeader, nonImageData);

                    binReader.Close();
                    dataWriter.Close();
                    memoryStream.Close();
                }
            }
            else
            {
                DataPacket dataPacket = new DataPacket();
                dataPacket.Header = header;
                dataPacket.Buffer = buffer;
                // Dictionary.Add throws if a chunk with the same offset is already buffered.
                this.dataPackets.Add(header.objectByteOffset, dataPacket);
            }

        }

        /// <summary>
        /// Writes the object body to a file named by the header and resolved under the current
        /// working directory.
        /// </summary>
        private void RetrieveNonimage(NonImageHeader nonImageHeader, byte[] nonImageData)
        {
            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
            // A trailing separator makes the prefix test below match whole directory names, so a
            // sibling such as work2 cannot pass a check against work.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string filePath = Path.GetFullPath(Path.Combine(baseDir, nonImageHeader.Filename));
            // A name that resolves outside the working directory is logged and dropped without
            // writing. Examples are one with .. segments, or an absolute path, which Path.Combine
            // returns unchanged.
            if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                NovelLog.WriteLog(Log4NetLevel.INFO, "MelvaVo", this.GetType().Name, "RetrieveNonimage rejected filename-->:{0}", nonImageHeader.Filename);
                return;
            }
            // File.Create overwrites any existing file of the same name.
            FileStream dataDir = File.Create(filePath);
            dataDir.Write(nonImageData, 0, nonImageData.Length);
            dataDir.Flush();
            dataDir.Close();
        }

    }


    /// <summary>
    /// Fixed-layout message header. For ASCII text ToByteArray writes 76 bytes, and the buffer
    /// constructor reads the same positions.
    /// </summary>
    public class MessageHeader
    {
        public string CommandName;
        public string InterfaceVersion = "5.0 ";
        public string Origin = "UI";
        /// <summary>
        /// Neither ToByteArray nor the parsing constructor touches this field.
        /// </summary>
        public string ErrorMessage;
        public uint ErrorCode = 0;
        /// <summary>
        /// Timestamp and Datestamp are taken when the object is created, not when it is serialized.
        /// The 12-character time is padded to 16 on write.
        /// </summary>
        public string Timestamp = DateTime.Now.ToString("HH:mm:ss:fff");
        public string Datestamp = DateTime.Now.ToString("MMddyyyy");
        public uint DataSize = 0;
        public uint MessageNumber = 0;
        public string ScannerModel = "1685SV";

        public MessageHeader(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // Text fields keep their padding, which is why the SC handler trims names and the RC
            // handler compares padded literals.
            this.CommandName = Encoding.UTF8.GetString(reader.ReadBytes(16));
            this.InterfaceVersion = Encoding.UTF8.GetString(reader.ReadBytes(4));
            this.Origin = Encoding.UTF8.GetString(reader.ReadBytes(4));
            this.ErrorCode = reader.ReadUInt32();
            this.Timestamp = Encoding.UTF8.GetString(reader.ReadBytes(16));
            this.Datestamp = Encoding.UTF8.GetString(reader.ReadBytes(8));
            this.DataSize = reader.ReadUInt32();
            this.MessageNumber = reader.ReadUInt32();
            // Skips the eight bytes that ToByteArray fills with two zero uints. ReadChars counts
            // characters, which equals bytes for zero bytes under UTF-8.
            reader.ReadChars(8);
            this.ScannerModel = Encoding.UTF8.GetString(reader.ReadBytes(8));
        }

        public MessageHeader()
        { }

        public static MessageHeader Parse(byte[] buffer)
        {
            return new MessageHeader(buffer);
        }
        /// <summary>
        /// Pads each text field with spaces to its fixed width, stores the padded value back in the
        /// field, then writes it as characters. For example, RunQueryHw (10 characters) becomes
        /// RunQueryHw plus 6 spaces.
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            if (this.CommandName.Length > 16)
            {
                this.CommandName.Remove(16);
            }
            else
            {
                this.CommandName = this.CommandName + "".PadRight(16 - CommandName.Length); 
            }

            // Writes exactly the first 16 characters, so a longer name reaches the wire cut to 16.
            writer.Write(this.CommandName.ToCharArray(), 0, 16);
            if (this.InterfaceVersion.Length > 4)
            {
                this.InterfaceVersion.Remove(4);
            }
            else
            {
                this.InterfaceVersion = this.InterfaceVersion + "".PadRight(4 - this.InterfaceVersion.Length);
            }

            writer.Write(this.InterfaceVersion.ToCharArray(), 0, 4);
            if (this.Origin.Length > 4)
            {
                this.Origin.Remove(4);
            }
            else
            {
                this.Origin = this.Origin + "".PadRight(4 - this.Origin.Length);
            }

            writer.Write(this.Origin.ToCharArray(), 0, 4);
            writer.Write(this.ErrorCode);
            if (this.Timestamp.Length > 16)
            {
                this.Timestamp.Remove(16);
            }
            else
            {
                this.Timestamp = this.Timestamp + "".PadRight(16 - this.Timestamp.Length);
            }

            writer.Write(this.Timestamp.ToCharArray(), 0, 16);
            if (this.Datestamp.Length > 8)
            {
                this.Datestamp.Remove(8);
            }
            else
            {
                this.Datestamp = this.Datestamp + "".PadRight(8 - this.Datestamp.Length);
            }

            writer.Write(this.Datestamp.ToCharArray(), 0, 8);
            writer.Write(this.DataSize);
            writer.Write(this.MessageNumber);
            // Two zero uints fill the eight bytes between MessageNumber and ScannerModel.
            writer.Write((uint)0);
            writer.Write((uint)0);
            if (this.ScannerModel.Length > 8)
            {
                this.ScannerModel.Remove(8);
            }
            else
            {
                this.ScannerModel = this.ScannerModel + "".PadRight(8 - this.ScannerModel.Length);
            }

            writer.Write(this.ScannerModel.ToCharArray(), 0, 8);
            writer.Flush();
            writer.Close();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Parses the start of an assembled non-image object: little-endian integers, then fixed-width
    /// UTF-8 text fields that keep any trailing padding bytes.
    /// </summary>
    public class NonImageHeader
    {
        public Int64 TotalLength;
        public int Type;
        public uint DataHeaderLength;
        public uint Version;
        public uint ObjectType;
        public Int64 Timestamp;
        public string Filename;
        public string DmsSerialNumber;
        public string XrtSerialNumber;
        public string SystemSerialNumber;
        public string ScannerModel;
        public NonImageHeader(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            this.TotalLength = reader.ReadInt64();
            this.Type = reader.ReadInt32();
            this.DataHeaderLength = reader.ReadUInt32();
            this.Version = reader.ReadUInt32();
            this.ObjectType = reader.ReadUInt32();
            this.Timestamp = reader.ReadInt64();
            // Filename keeps any padding from its 96-byte field, and RetrieveNonimage passes it to
            // the Path methods unchanged.
            this.Filename = Encoding.UTF8.GetString(reader.ReadBytes(96));
            this.DmsSerialNumber = Encoding.UTF8.GetString(reader.ReadBytes(16));
            this.XrtSerialNumber = Encoding.UTF8.GetString(reader.ReadBytes(16));
            this.SystemSerialNumber = Encoding.UTF8.GetString(reader.ReadBytes(16));
            this.ScannerModel = Encoding.UTF8.GetString(reader.ReadBytes(8));
        }

        /// <summary>
        /// Header size in bytes that RetrievePacket skips to reach the body.
        /// </summary>
        public static int size()
        {
            return 512;
        }
    }
}
