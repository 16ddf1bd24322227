/*
 * Coordinates scan operations with the SC side. Outgoing commands are built as message objects,
 * serialized with ToByteArray and sent through SCModule.SendMsg; the short ones go through
 * SendMessageHeader, which carries only a command name and a task number. Incoming SC messages
 * enter RetrieveSCMessage, which matches the trimmed command name, parses the payload where needed
 * and calls whatever delegate a caller registered through the setters, then reports error codes
 * and progress. RC image packets are buffered by byte offset until an empty packet arrives, then
 * joined in offset order and written to a file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using NovelLogManagement;
using System.Diagnostics;

namespace ZaldaLor
{
    /// <summary>
    /// 该类完成操作SC,RC，请求的响应。
    /// </summary>
    internal class ScanTask
    {
        /// <summary>
        /// SC模块
        /// </summary>
        private SCModule SCModule_;

        /// <summary>
        /// RC模块
        /// </summary>
        private RCModule RCModule_;
        /// <summary>
        /// 每次扫描分配存储
        /// </summary>
        private Dictionary<long, DataPacket> DataPackets_ = new Dictionary<long, DataPacket>();


        /// <summary>
        /// 开始移动通知
        /// </summary>
        private StartMoveNotify startMoveNotify_;

        /// <summary>
        /// 开始扫描通知
        /// </summary>
        private StartScanNotify startScanNotify_;

        /// <summary>
        /// Each notification delegate holds at most one target, replaced by its setter below. A
        /// null delegate simply skips that notification in RetrieveSCMessage.
        /// </summary>
        private StartMoveTableNotify startMoveTableNotify;
        private StartCTScanNotify startCTScanNotify;
        private StartWarmupNotify startWarmupNotify;
        private EndWarmupNotiyfy endWarmupNotiyfy;
        private StartScAirScanNotify airScanNotify;
        private EndAirScanNotify endAirScanNotify;
        /// <summary >
        /// 水平扫描位置
        /// </summary>
        private float EvSetHzPos_;

        /// <summary>
        /// One instance is reused for every progress report, so a subscriber that keeps the
        /// reference sees its CommandName change with each later message.
        /// </summary>
        ScanTaskProcessInfo taskProcessInfo = new ScanTaskProcessInfo();
        public Action<MessageHeader> MessageHeaderAction;
        public Action<ScanTaskProcessInfo> CurrentScanTaskInfo;
        /// <summary>
        /// Set through SubscribeEvAirScanEnd. The vertical position action below is set through
        /// OnEvVtTbMvPositonAction.
        /// </summary>
        Action<EvAirScanEnd> EvAirScanEndAction;
        /// <summary>
        /// 接收床板水平移动通知
        /// </summary>
        public Action<EvHzTbMv> EvHzTbAction;
        /// <summary>
        /// 接收床板垂直移动位置通知
        /// </summary>
        Action<float> EvVtTbMvPositonAction;

        /// <summary>
        /// 接收Lasers is On/Off
        /// </summary>
        public Action<int> EvLasersAction;

        /// <summary>
        /// Mc Or Xray Termiate status event
        /// </summary>
        public Action<MessageHeader> TerminatedMessageAction;
        public Action<EvXray> EvXrayAction;
        /// <summary>
        /// Holds one RC image packet in DataPackets_, which maps the packet's objectByteOffset to
        /// it until the terminating packet arrives.
        /// </summary>
        struct DataPacket
        {
            public PacketHeader Header;

            public byte[] Buffer;

        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sCModule"></param>
        /// <param name="rCModule"></param>
        public ScanTask(SCModule sCModule, RCModule rCModule)
        {
            this.SCModule_ = sCModule;
            this.RCModule_ = rCModule;
        }
        /// <summary>
        /// 接收SC消息
        /// </summary>
        /// <param name="header"></param>
        public void RetrieveSCMessage(MessageHeader header, byte[] buffer)
        {
            Console.WriteLine(header.CommandName + ":" + "SC:" + header.MessageNumber);
            // Each branch compares the trimmed command name on its own, so padding around the name
            // does not prevent a match. Every message still reaches the error-code and progress
            // handling further down.
            if (header.CommandName.Trim().CompareTo("EvSetHzScanPos") == 0)
            {
                BinaryReader br = new BinaryReader(new MemoryStream(buffer));
                // BinaryReader reads the first four payload bytes as a little-endian float. The
                // value is kept in EvSetHzPos_ so that a later MoveHz sends the table to this
                // position.
                float position = br.ReadSingle();
                EvSetHzPos_ = position;
                if (startMoveNotify_ != null)
                {

                    startMoveNotify_(position);
                }
                if (startMoveTableNotify != null)
                {
                    startMoveTableNotify(position, false);
                }
            }
            if (header.CommandName.Trim().CompareTo("EvScanReady") == 0)
            {
                BinaryReader br = new BinaryReader(new MemoryStream(buffer));
                // The series id is the first 64 payload bytes decoded as UTF-8, so any padding
                // bytes in that field stay in the string passed to the notifications.
                string scanSeriesId = Encoding.UTF8.GetString(br.ReadBytes(64));
                if (startScanNotify_ != null)
                {
                    startScanNotify_(scanSeriesId);
                }

                if (startCTScanNotify != null)
                {
                    startCTScanNotify(scanSeriesId, false);
                }

            }

            if (header.CommandName.Trim().CompareTo("EvClusterEnd") == 0)
            {
                EvClusterEnd.ConvertToEvClusterEnd(buffer);
                Console.WriteLine("EvClusterEnd");
            }

            if (header.CommandName.Trim().CompareTo("EndScan") == 0)
            {
                // EndScan is answered at once with an EvTopoAccepted header on the message
                // channel.
                this.SendMessageHeader("EvTopoAccepted", TaskID.EvTopoAccepted);
            }

            if (header.CommandName.Trim().CompareTo("EvWarmupReady") == 0)
            {
                if (startWarmupNotify != null)
                { startWarmupNotify(); }
            }
            if (header.CommandName.Trim().CompareTo("EvHzTbMv") == 0)
            {
                // The parsed movement is handed to EvHzTbAction. EndTbMvHz below is only parsed
                // and written to the debug output.
                EvHzTbMv evHzTbMv = EvHzTbMv.ConvertBackToEvHzTbMvInfo(buffer);
                if (EvHzTbAction != null)
                    EvHzTbAction(evHzTbMv);
                System.Diagnostics.Debug.WriteLine("TbCurrentHzPosition:{0}", evHzTbMv.absoluteTableHorizontalPosition);



            }
            if (header.CommandName.Trim().CompareTo("EndTbMvHz") == 0)
            {
                EndTbMvHz tbmMvHz = EndTbMvHz.ConvertBackToEndTbMvHz(buffer);
                System.Diagnostics.Debug.WriteLine("TbEndHzPosition:{0}", tbmMvHz.absolutePosition);
            }
            if (header.CommandName.Trim().CompareTo("EvVtTbMv") == 0)
            {
                // Only the absolute position is forwarded, not the whole parsed message.
                EvVtTbMv evVtTbMv = EvVtTbMv.ConvertBackToEvVtTbMv(buffer);
                if (EvVtTbMvPositonAction != null)
                    EvVtTbMvPositonAction(evVtTbMv.absolutePosition);
                System.Diagnostics.Debug.WriteLine("TbCurrentVtPosition:{0}", evVtTbMv.absolutePosition);
            }
            if (header.CommandName.Trim().CompareTo("EvLasers") == 0)
            {
                EvLasers evLasers = EvLasers.ConvertBackToEvLasers(buffer);
                if (EvLasersAction != null)
                    EvLasersAction(evLasers.lasersStatus);

            }
            if (header.CommandName.Trim().CompareTo("EvXray") == 0)
            {
                EvXray evXray = EvXray.ConvertBackToEvXray(buffer);
                if (EvXrayAction != null)
                    EvXrayAction(evXray);
            }
            if (header.CommandName.Trim().CompareTo("EndWarmup") == 0)
            {
                Console.WriteLine("ScanTask:{0}", header.CommandName);
                if (endWarmupNotiyfy != null)
                    endWarmupNotiyfy();
            }


            Console.WriteLine("MessageHeader Erro:{0}", header.ErrorCode.ToString("X4"));

            // Non-zero error codes are formatted as 0x plus four upper-case hex digits and routed
            // by value. 0x0001 goes only to TerminatedMessageAction, and every other code only to
            // MessageHeaderAction; for example, 42 becomes "0x002A" and goes to
            // MessageHeaderAction. A code of zero reaches neither.
            if (MessageHeaderAction != null && header.ErrorCode != 0)
            {
                header.ErrorMessage = "0x" + header.ErrorCode.ToString("X4");

                if (header.ErrorMessage != "0x0001")
                {
                    MessageHeaderAction(header);
                }
            }

            if (TerminatedMessageAction != null && header.ErrorCode != 0)
            {
                // ErrorMessage is written again here so that this check does not depend on
                // MessageHeaderAction being set.
                header.ErrorMessage = "0x" + header.ErrorCode.ToString("X4");

                if (header.ErrorMessage == "0x0001")
                {
                    TerminatedMessageAction(header);
                }
            }

            //记录扫描任务中天眼传回的进度
            OnCurrentScanTaskInfo(header.CommandName);


            if (header.CommandName.Trim().CompareTo("EndPostRecon") == 0)
            {
                Console.WriteLine("header.CommandName:{0}", header.CommandName);

            }

            // The air-scan branches run after the progress report, so CurrentScanTaskInfo
            // subscribers hear of these messages before the air-scan notifications fire.
            if (header.CommandName.Trim().CompareTo("EvAirScanReady") == 0)
            {
                if (airScanNotify != null)
                { airScanNotify(); }

                Console.WriteLine("header.CommandName:{0}", header.CommandName);
            }
            if (header.CommandName.Trim().CompareTo("EvAirScanEnd") == 0)
            {
                EvAirScanEnd evAirScanEnd = new EvAirScanEnd();
                // The whole payload is converted by AirScanData.ConvertToBackAirData and wrapped
                // in a new EvAirScanEnd before it is passed on.
                evAirScanEnd.ScanData = AirScanData.ConvertToBackAirData(buffer);

                if (EvAirScanEndAction != null)
                    EvAirScanEndAction(evAirScanEnd);
            }

            if (header.CommandName.Trim().CompareTo("EndAirScan") == 0)
            {
                if (endAirScanNotify != null)
                    endAirScanNotify();

                Console.WriteLine("header.CommandName:{0}", header.CommandName);
            }
        }  // end method：RetrieveSCMessage

        /// <summary>
        /// //接收RC消息
        /// </summary>
        /// <param name="header"></param>
        public void RetrieveRCMessage(MessageHeader header, byte[] buffer)
        {
            // RC messages are only logged; no notification is raised for them.
            Console.WriteLine(header.CommandName + ":" + "RC:" + header.MessageNumber);
        }
        /// <summary>
        /// 给SC发送开始扫描的命令
        /// </summary>
        /// <returns></returns>
        public Int32 RunScan(Int32 NumberOfClusters, int numProspectiveRecons, ArrayList Clusters, ArrayList Recons)
        {
            // The counts and lists are passed to RunScan unchanged. The serialized message goes
            // out on the SC message channel, and the send result is returned as is.
            RunScan runScan = new RunScan();
            runScan.NumberOfClusters = NumberOfClusters;
            runScan.numProspectiveRecons = numProspectiveRecons;
            runScan.ClusterDatas = Clusters;
            runScan.ReconData = Recons;
            byte[] buffer = runScan.ToByteArray();
            return this.SCModule_.SendMsg(ref buffer);
        }
        /// <summary>
        /// 重建图像接收处理
        /// </summary>
        /// <param name="header"></param>
        /// <param name="buffer"></param>
        public void RetrieveRCImagePacket(PacketHeader header, byte[] buffer)
        {
            // A packet whose header length equals its total length carries no payload and marks
            // the end of the object. Any other packet is stored until then.
            if (header.packetHeaderLength == header.packetLength)
            {
                // Packets are joined in ascending objectByteOffset regardless of arrival order;
                // for example, offsets 1000, 0 and 500 are written as 0, 500, 1000. The offsets
                // only decide the order, and the buffer is cleared so the next object starts
                // empty.
                Dictionary<long, DataPacket> sorted = DataPackets_.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                DataPackets_.Clear();
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
                foreach (KeyValuePair<long, DataPacket> item in sorted)
                {
                    bw.Write(item.Value.Buffer);
                    bw.Flush();
                }
                byte[] fileData = ms.ToArray();
                // ToArray does not depend on the stream position, but the reader needs the
                // position reset to the start to read the embedded name.
                ms.Seek(0, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(ms, Encoding.UTF8);
                // The file name is the 64 bytes that follow the first 152 bytes of the joined
                // data, decoded as UTF-8. The file receives the whole joined data, including those
                // bytes. A relative name resolves against the current directory, and File.Create
                // overwrites an existing file of that name.
                br.ReadBytes(152);
                string fileName = Encoding.UTF8.GetString(br.ReadBytes(64));
                FileStream fs = File.Create(fileName);
                fs.Write(fileData, 0, fileData.Length);
                fs.Flush();
                fs.Close();
                br.Close();
                bw.Close();
                ms.Close();
            }
            else
            {
                DataPacket dataPacket = new DataPacket();
                dataPacket.Header = header;
                dataPacket.Buffer = buffer;
                // Dictionary.Add throws if a second packet arrives with an offset already stored
                // for the current object.
                DataPackets_.Add(header.objectByteOffset, dataPacket);
            }
        }
        /// <summary>
        /// Each setter replaces the previously stored delegate; the setters that return int always
        /// return 0.
        /// </summary>
        internal int setNotify(StartMoveNotify startMove, StartScanNotify startScan)
        {
            startMoveNotify_ = startMove;
            startScanNotify_ = startScan;
            return 0;
        }

        internal int SetMoveTableNotify(StartMoveTableNotify startMoveTable)
        {
            startMoveTableNotify = startMoveTable;
            return 0;
        }

        internal int SetStartCTScanNotify(StartCTScanNotify startCTScan)
        {
            startCTScanNotify = startCTScan;
            return 0;
        }

        internal void SetStartWarmup(StartWarmupNotify startWarmup)
        {
            startWarmupNotify = startWarmup;
        }

        internal void SetEndWarmupNotiyfy(EndWarmupNotiyfy endWarmup)
        {
            endWarmupNotiyfy = endWarmup;
        }

        internal int RunWarmup()
        {

            RunWarmUp warmup = new RunWarmUp();
            // The warmup type literal, trailing spaces included, is passed to RunWarmUp unchanged.
            warmup.warmupType = "COLD  ";
            byte[] buffer = warmup.ToByteArray();
            return this.SCModule_.SendMsg(ref buffer);
        }

        internal int StartWarmup()
        {

            return this.SendMessageHeader("StartWarmup", TaskID.Warmup);
        }

        internal int TermWarmup()
        {
            return this.SendMessageHeader("TermWarmup", TaskID.Warmup);
        }
        /// <summary>
        /// 急停确认
        /// </summary>
        /// <returns></returns>
        internal int ConfirmEvEmergencyAck()
        {
            // Unlike the other short commands, the message number here is the literal 1 rather
            // than a TaskID value.
            int nRes = this.SendMessageHeader("EvEmergencyAck", 1);
            Debug.WriteLine("ConfirmEmergencyStop");
            return nRes;
        }

        /// <summary>
        /// 发送床板水平移动命令
        /// </summary>
        /// <returns></returns>
        internal int MoveHz()
        {
            RunTbMvHz BeginTbMvHzMessage = new RunTbMvHz();
            // Uses the position from the last EvSetHzScanPos message. If none has arrived yet, the
            // field still holds its default of 0.
            BeginTbMvHzMessage.AbsolutePosition = this.EvSetHzPos_;

            byte[] buffer = BeginTbMvHzMessage.ToByteArray();
            int nRes = this.SCModule_.SendMsg(ref buffer);
            Console.WriteLine("TableMove:{0}", nRes);
            return nRes;
        }


        /// <summary>
        /// Table fixed position horizontal
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        internal int TableFixedPositionHz(float position)
        {
            RunTbMvHz tbMvHZ = new RunTbMvHz();
            tbMvHZ.AbsolutePosition = position;

            byte[] buffer = tbMvHZ.ToByteArray();
            int nRes = this.SCModule_.SendMsg(ref buffer);
            Console.WriteLine("TableMoveHz:{0}", nRes);
            return nRes;
        }

        /// <summary>
        /// Table fixed position vertical
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        internal int TableFixedPositionVt(int position)
        {
            RunTbMvVt tbMvVt = new RunTbMvVt();
            // The vertical position is an int, while the horizontal moves take a float.
            tbMvVt.absolutePosition = position;

            byte[] buffer = tbMvVt.ToByteArray();
            int nRes = this.SCModule_.SendMsg(ref buffer);
            Console.WriteLine("TableMoveVt:{0}", nRes);
            return nRes;
        }

        private void OnCurrentScanTaskInfo(string commandName)
        {
            // Receives the raw, untrimmed command name of every SC message, whether or not it was
            // recognised above.
            taskProcessInfo.CommandName = commandName;
            if (CurrentScanTaskInfo != null)
                CurrentScanTaskInfo(this.taskProcessInfo);
        }

        /*
         * 停止桌面移动横向
         */
        internal int StopMove()
        {
            // The horizontal and vertical stops share TaskID.Movable and differ only in the
            // command name.
            return SendMessageHeader("TermTbMvHz", TaskID.Movable);
        }

        /*
     * 停止桌面移动纵向
     */
        internal int StopMoveVt()
        {
            return SendMessageHeader("TermTbMvVt", TaskID.Movable);
        }

        /*
         * 采集开始
         */
        internal int StartScan()
        {
            return SendMessageHeader("StartScScan", TaskID.Scan);
        }

        /*
         * 停止转动
         */
        internal int StopRotation()
        {
            RunRot runRot = new RunRot();
            // Rotation is stopped by requesting a target speed of zero through RunRot, not by a
            // separate terminate command.
            runRot.TargetSpeed = 0;
            byte[] buffer = runRot.ToByteArray();
            return this.SCModule_.SendMsg(ref buffer);
        }

        /*
         * 扫描停止
         */
        internal int StopScan()
        {
            Console.WriteLine("TermScan");
            return this.SendMessageHeader("TermScan", TaskID.Scan);
        }

        /* 闲散扫描
        *  numRecons =  正整数
        * reconData  memberdatatype clusterdata
        */
        internal int RunPostRecon(int numRecons, ArrayList reconData)
        {
            RunPostRecon runPostRecon = new RunPostRecon();
            runPostRecon.numberRecons = numRecons;
            runPostRecon.reconDatas = reconData;

            byte[] buffer = runPostRecon.ToByteArray();
            Int32 nRes = this.SCModule_.SendMsg(ref buffer);
            Console.WriteLine("RunPostRecon:{0}", nRes);
            return nRes;
        }

        /*
         * 扫描停止
         */
        internal int StopPostRecon()
        {
            return SendMessageHeader("TermPostRecon", TaskID.PostRecon);
        }

        //启动RunairScan
        internal int RunAirScan(int numberOfAirScans, int deltaV, ArrayList scanData)
        {
            RunAirScan runAirScan = new RunAirScan();
            runAirScan.numberOfAirScans = numberOfAirScans;
            runAirScan.deltaV = deltaV;
            runAirScan.airScanData = scanData;
            // DataSize is the per-scan size times the scan count, plus 40; for example, 3 scans
            // with a dataSize of 100 give 340. A negative count wraps when cast to uint.
            runAirScan.header.DataSize = (uint)numberOfAirScans * runAirScan.dataSize + 40;
            byte[] buffer = runAirScan.ToByteArray();
            return this.SCModule_.SendMsg(ref buffer);
        }

        internal void SetStartScAirScanNotify(StartScAirScanNotify scAirScan)
        {
            airScanNotify = scAirScan;
        }

        public void SubscribeEvAirScanEnd(Action<EvAirScanEnd> action)
        {
            EvAirScanEndAction = action;
        }

        internal void SetEndAirScanNotify(EndAirScanNotify endAirScan)
        {
            endAirScanNotify = endAirScan;
        }

        internal int StartScAirScan()
        {
            return this.SendMessageHeader("StartScAirScan", TaskID.AirCalibration);
        }

        internal int TermAirScan()
        {
            return this.SendMessageHeader("TermAirScan", TaskID.AirCalibration);
        }

        public void OnEvVtTbMvPositonAction(Action<float> action)
        {
            EvVtTbMvPositonAction = action;
        }

        public int RunSetLaser(int state)
        {
            RunSetLasers runSetLasers = new RunSetLasers();
            runSetLasers.laserState = state;
            byte[] buffer = runSetLasers.ToByteArray();
            return this.SCModule_.SendMsg(ref buffer);
        }

        /// <summary>
        /// 简要的请求头
        /// </summary>
        /// <param name="commdName">命令名（小于16）</param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private int SendMessageHeader(string commdName, uint taskID)
        {
            int nRes = -1;
            // A null or empty name returns -1 without sending anything. Otherwise the send result
            // from SCModule is returned, and both outcomes are logged under the command name.
            if (!String.IsNullOrEmpty(commdName) && taskID >= 0)
            {
                MessageHeader messageHeader = new MessageHeader();
                messageHeader.CommandName = commdName;
                messageHeader.MessageNumber = taskID;

                byte[] buffer = messageHeader.ToByteArray();
                nRes = this.SCModule_.SendMsg(ref buffer);
            }

            Console.WriteLine(commdName + ":{0}", nRes);
            return nRes;
        }
    } // end class ScanTask
}
