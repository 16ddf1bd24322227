/*
 * Receives messages, packets and image frames from two modules, passes messages and packets to
 * handlers that callers register by number, and turns image frames into pictures for a display
 * callback. The constructor sets the modules' arrival callbacks to the private handlers below, so
 * data reaches this class as soon as it is built. Message and packet handlers read a fixed-size
 * header, then the payload length that header gives, then look up a handler by message number or
 * transfer task id. Each image frame starts with an 8-byte length; after reading the rest, the
 * code either writes the raw frame to a file or parses a header from it. Topo frames are collected
 * as strips until a frame with no pixels ends the scan, and the strips are then joined and shown;
 * other frames are shown at once or queued. The fields novelImage, topoStrips, HeaderInfo,
 * totalLength, width and height keep their values from one frame to the next, so the order in
 * which frames arrive decides the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NovelLogManagement;
using System.Threading.Tasks;
using ZaldaLor.Utilities;
using ZaldaLor;

namespace ZaldaLor
{
    /// <summary>
    /// Holds the handler tables for both modules and the state used to build images across frames;
    /// one instance serves one pair of modules.
    /// </summary>
    class TaskDistribution
    {
        /// <summary>
        /// Set once in the constructor; used to read message headers, payloads and packet data from
        /// the first module.
        /// </summary>
        private SCModule sCModule;
        /// <summary>
        /// Set once in the constructor; used to read messages and both kinds of frames from the
        /// second module.
        /// </summary>
        private RCModule rCModule;
        /// <summary>
        /// Called with the same novelImage instance for every frame, so a receiver that keeps the
        /// reference will see it change when the next frame arrives.
        /// </summary>
        public Action<NovelImageInfo> ShowImageAction;
        /// <summary>
        /// Gets each status value that sCModule reports through the lambda set in the constructor.
        /// </summary>
        public Action<bool> ConnectStatusAction;
        /// <summary>
        /// Keyed by MessageHeader.MessageNumber; when a number has no entry, the message is still
        /// read in full and then dropped.
        /// </summary>
        public Dictionary<uint, RetrieveMessage> sCMsgCap = new Dictionary<uint, RetrieveMessage>(); // 存储不同任务ID的消息处理方法
        /// <summary>
        /// Keyed by PacketHeader.transferTaskId; when an id has no entry, the packet's payload is
        /// read and then dropped.
        /// </summary>
        public Dictionary<uint, RetrievePacket> sCNonimageCap = new Dictionary<uint, RetrievePacket>(); // 存储不同任务ID的消息处理方法
        public Dictionary<uint, RetrievePacket> rCImageCap = new Dictionary<uint, RetrievePacket>(); // 存储不同任务ID的消息处理方法
        /// <summary>
        /// Keyed by MessageHeader.MessageNumber for messages read from rCModule; a number with no
        /// entry is dropped in the same way.
        /// </summary>
        public Dictionary<uint, RetrieveMessage> rCMsgCap = new Dictionary<uint, RetrieveMessage>(); // 存储不同任务ID的消息处理方法
        public Dictionary<uint, RetrievePacket> rCNonimageCap = new Dictionary<uint, RetrievePacket>(); // 存储不同任务ID的消息处理方法
        /// <summary>
        /// The one image object that every frame fills in; the ImagePixelData, ImageHeader,
        /// ImageWidth and ImageHeight properties read from it.
        /// </summary>
        NovelImageInfo novelImage;
        /// <summary>
        /// Root folder for saved frames; the full path adds month, day, study id and a scan-type
        /// folder.
        /// </summary>
        private string appDir = AppDomain.CurrentDomain.BaseDirectory + "\\PixelData\\";
        #region 
        /// <summary>
        /// When true, image frames are only written raw to Image/ or TOPO/ and are not parsed or
        /// shown; when false they are parsed and displayed.
        /// </summary>
        private bool isSaveFile = false;
        /// <summary>
        /// Pixel strips of the current Topo scan, in arrival order; they are joined into one buffer
        /// when a Topo frame with no pixels arrives.
        /// </summary>
        private List<byte[]> topoStrips = new List<byte[]>();
        /// <summary>
        /// The joined Topo buffer from the last finished scan.
        /// </summary>
        private byte[] imagePixelData;
        /// <summary>
        /// Set for each parsed frame: 982 for Topo and 512 for other scans.
        /// </summary>
        ushort width;
        /// <summary>
        /// Set for each parsed frame: the summed strip rows for Topo and 512 for other scans.
        /// </summary>
        ushort height;
        /// <summary>
        /// Length prefix of the current frame; it counts its own 8 bytes, so the payload is
        /// totalLength - 8 bytes.
        /// </summary>
        long totalLength;
        /// <summary>
        /// Last parsed frame header; it stays set between frames, so a frame that skips parsing
        /// uses the previous frame's header.
        /// </summary>
        ImageCorrectedDataHeader HeaderInfo;

        /// <summary>
        /// Handler signature for messages; buffer is null when the header's DataSize is 0.
        /// </summary>
        public  delegate void RetrieveMessage(MessageHeader header, byte[] buffer);
        /// <summary>
        /// Handler signature for packets; buffer is null when the packet length equals the header
        /// length.
        /// </summary>
        public delegate void RetrievePacket(PacketHeader header, byte[] buffer);
        #endregion
        #region Erro
        /// <summary>
        /// Parsed non-Topo frames held back while isImmediately is false; they are passed to
        /// ShowImageAction when a non-Topo frame with no pixels arrives.
        /// </summary>
        private List<NovelImageInfo> noTopoImageLst = new List<NovelImageInfo>();
        /// <summary>
        /// TOPO图像后即刻显示
        /// </summary>
        bool isImmediately = true;
        #endregion
        /// <summary>
        /// Assigns (does not add) the modules' callbacks, so any callback set on them earlier is
        /// replaced; image frames from rCModule go to RCImagePixels.
        /// </summary>
        public TaskDistribution(SCModule sCModule, RCModule rCModule)
        {
            novelImage = new NovelImageInfo();
            this.sCModule = sCModule;
            this.rCModule = rCModule;
            this.sCModule.msgArrive = SCMsgArrive;
            this.sCModule.nonImageArrive = SCnonImageArrive;
            this.rCModule.msgArrive = RCMsgArrive;
            this.rCModule.nonImageArrive = RCnonImageArrive;
            this.rCModule.imageArrive = RCImagePixels;
            // Passes each connection status from sCModule to ConnectStatusAction, if one is set,
            // and writes it to the console.
            sCModule.SCConnectStatus = (status) =>
            {
                ConnectStatusAction?.Invoke(status);
                Console.WriteLine("TaskDistribution-->TaskDistribution:{0}", status);
            };
        }

        /// <summary>
        /// The size argument is not used; it is replaced at once by the byte count of a new 76-byte
        /// header read. After a message is handled, the method calls itself to read the next one,
        /// and stops when a header read returns zero or less.
        /// </summary>
        private void SCMsgArrive(int size)
        {
            byte[] data = new byte[76];
            size = sCModule.RetrieveMsg(ref data, 76);
            // The header is built before the read count is checked, so it is parsed even when the
            // read returned nothing; it is used only inside the size check.
            MessageHeader header = new MessageHeader(data);
            if (size > 0)
            {
                byte[] messageData = null;
                // When DataSize is 0 nothing more is read and the handler gets a null buffer.
                if (header.DataSize != 0)
                {
                    messageData = new byte[header.DataSize];
                    sCModule.RetrieveMsg(ref messageData, (int)(header.DataSize));//确保数据区已被完整接收

                }
                // The lookup comes after the payload read, so a message with no handler is still
                // taken off the module.
                if (sCMsgCap.ContainsKey(header.MessageNumber))
                {
                    sCMsgCap[header.MessageNumber](header, messageData);
                }
                // size has not changed since the outer check, so this test is always true and the
                // method always goes on to read the next header.
                if (size > 0)
                {
                    SCMsgArrive(size);
                }
            }
        }
        /// <summary>
        /// Same pattern as SCMsgArrive, but for packets: the header size comes from
        /// PacketHeader.size() and dispatch uses transferTaskId. The timestamps use "hh", a 12-hour
        /// clock.
        /// </summary>
        private void SCnonImageArrive(int size)
        {
            Console.WriteLine("SCMsg前：" + DateTime.Now.ToString("hh:mm:ss:fff"));
            byte[] data = new byte[PacketHeader.size()];
            size = sCModule.RetrieveData(ref data, PacketHeader.size());
            Console.WriteLine("SCMsg后：" + DateTime.Now.ToString("hh:mm:ss:fff"));
            PacketHeader header = new PacketHeader(data);
            if (size > 0)
            {
                byte[] messageData = null;
                // The payload length is the packet length minus the header length; for example,
                // packetLength 1064 and packetHeaderLength 40 give a 1024-byte buffer. When the
                // two are equal the handler gets null.
                if (header.packetHeaderLength != header.packetLength)
                {
                    long packageDataSize = header.packetLength - header.packetHeaderLength;
                    messageData = new byte[packageDataSize];
                    sCModule.RetrieveData(ref messageData, (int)(packageDataSize));//确保数据区已被完整接收

                }
                Console.WriteLine("SCMsg接收后：" + DateTime.Now.ToString("hh:mm:ss:fff"));
                // Dispatches by transfer task id instead of by message number.
                if (sCNonimageCap.ContainsKey(header.transferTaskId))
                {
                    sCNonimageCap[header.transferTaskId](header, messageData);
                }
                // Always true here, as in SCMsgArrive; the recursion ends only when a header read
                // returns zero or less.
                if (size > 0)
                {
                    SCnonImageArrive(size);
                }
            }
        }
        /// <summary>
        /// Same as SCMsgArrive for rCModule, except that the header is parsed only after a read
        /// that returned bytes.
        /// </summary>
        private void RCMsgArrive(int size)
        {
            byte[] data = new byte[76];
            size = rCModule.RetrieveMsg(ref data, 76);
            if (size > 0)
            {
                MessageHeader header = new MessageHeader(data);
                byte[] messageData = null;
                if (header.DataSize != 0)
                {
                    messageData = new byte[header.DataSize];
                    rCModule.RetrieveMsg(ref messageData, (int)(header.DataSize));//确保数据区已被完整接收

                }
                if (rCMsgCap.ContainsKey(header.MessageNumber))
                {
                    rCMsgCap[header.MessageNumber](header, messageData);
                }
                if (size > 0)
                {
                    RCMsgArrive(size);
                }
            }
        }
        /// <summary>
        /// Reads frames from rCModule's non-image channel and writes each one under Data/; it calls
        /// itself after each frame until a prefix read returns zero or less.
        /// </summary>
        private void RCnonImageArrive(int size)
        {
            
            byte[] data = new byte[8];
            // The first 8 bytes hold the frame's total length as an Int64, read by BinaryReader in
            // little-endian order.
            size = rCModule.RetrieveNonimageData(ref data, 8);
            if (size > 0)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                long totalLength = reader.ReadInt64();
                Console.Write("RCnonImage TotalLength:");
                Console.WriteLine(totalLength);
                // Frames larger than 1 MiB (1048576 bytes) end the method after the prefix; the
                // rest of that frame is not read here.
                if(totalLength>1024*1024)
                {
                    return;
                }
                // The prefix counts itself; for example, totalLength 1032 gives a 1024-byte
                // payload.
                byte[] pixels = new byte[totalLength-8];
                size = 0;
                // One read may return only part of the payload, so reading continues at the
                // current offset until the buffer is full; a read of zero or less drops the
                // partial frame and ends the method.
                while (size < totalLength - 8)
                {
                    int read = rCModule.RetrieveNonimageData(ref pixels, size, pixels.Length - size);
                    if (read <= 0)
                    {
                        return;
                    }
                    size += read;
                }
                #region 数据保存

                FileStream fileStream = null;
                SCRCUtilities.VerifyPath(@"Data/");
                // The file name comes from the current time with "hh" (12-hour), and File.Create
                // overwrites any file that has the same name.
                fileStream = File.Create(@"Data/"+DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss_fff"));
              
                // Writes the prefix and then the payload, so the file holds the frame exactly as
                // it was received.
                fileStream.Write(data, 0, data.Length);
                fileStream.Write(pixels, 0, pixels.Length);
                fileStream.Close();
                GC.Collect();
                #endregion
                // Here size holds the payload byte count; the callee replaces it at once with its
                // own prefix read.
                RCnonImageArrive(size);
            }
        }
        /// <summary>
        /// Same framing as RCnonImageArrive on the image channel; the loop adds each read's count
        /// without checking it for zero or less.
        /// </summary>
        private void RCImageArrive(int size)
        {
            byte[] data = new byte[8];
            size = rCModule.RetrieveImageData(ref data, 8);
            if (size > 0)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                long totalLength = reader.ReadInt64();
                Console.Write("TotalLength:");
                Console.WriteLine(totalLength);
                Console.Write("Text:");
                Console.WriteLine("");

                if (totalLength > 1024 * 1024)
                {
                    return;
                }
                byte[] pixels = new byte[totalLength - 8];
                size = 0;
                while (size < totalLength - 8)
                {
                    size += rCModule.RetrieveImageData(ref pixels, size, pixels.Length - size);
                }
                #region 数据保存

                FileStream fileStream = null;
                // A total length of exactly 536064 goes to Image/ and every other length goes to
                // TOPO/; file names use the 24-hour "HH" format.
                if (totalLength == 536064)
                {
                    SCRCUtilities.VerifyPath(@"Image/");
                    fileStream = File.Create(@"Image/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                }
                else {
                    SCRCUtilities.VerifyPath(@"TOPO/");
                    fileStream = File.Create(@"TOPO/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                }
                fileStream.Write(data, 0, data.Length);
                fileStream.Write(pixels, 0, pixels.Length);
                fileStream.Close();
                GC.Collect();
                #endregion
                // Calls itself to read the next frame, and stops when the prefix read returns zero
                // or less.
                RCImageArrive(size);
            }
        }
        /// <summary>
        /// The pixels of whatever frame was last put into novelImage, Topo or not.
        /// </summary>
        public byte[] ImagePixelData
        {
            get
            {
                return novelImage.ImagePixelData;
            }
        }
        /// <summary>
        /// Header of the frame last put into novelImage.
        /// </summary>
        public ImageCorrectedDataHeader ImageHeader
        {
            get {
                return novelImage.ImageHeader;
            }
                
        }
        /// <summary>
        /// 982 after a Topo scan and 512 after any other scan, as set for the frame last put into
        /// novelImage.
        /// </summary>
        public ushort ImageWidth {
            get {
                return novelImage.Width;
            }
        }
        /// <summary>
        /// For Topo, the summed rows of the joined strips; otherwise 512.
        /// </summary>
        public ushort ImageHeight {
            get {
                return novelImage.Height;
            } }
        /// <summary>
        /// A recursive form of RCImagePixels. It always parses the header (no 11776 case), does not
        /// call SaveImageFile, and does not clear topoStrips after joining them.
        /// </summary>
        private void RCImagePixels1(int size)
        {
            string fileName = "";
            byte[] data = new byte[8];
            size = rCModule.RetrieveImageData(ref data,data.Length);
            if (size > 0)
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                 // Writes the class field, not a local, so totalLength is kept after the call.
                 totalLength = reader.ReadInt64();
                Console.WriteLine("TotalLength:{0}", totalLength);
                Console.Write("Text:");
                Console.WriteLine("");
                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels->TotalLength :{0}", totalLength);
                if (totalLength > 1024 * 1024)
                {
                    return;
                }
                byte[] pixels = new byte[totalLength - data.Length];
                size = 0;
                while (size < pixels.Length)
                {
                    // Adds each read's count without checking for zero or less, unlike the loop in
                    // RCImagePixels.
                    size += rCModule.RetrieveImageData(ref pixels, size, pixels.Length - size);
                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels->DataLength :{0}", pixels.Length);
                }
                #region 数据保存

                FileStream fileStream = null;
                if (isSaveFile)
                {
                    if (totalLength == 536064)
                    {
                        fileStream = File.Create(@"Image/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                    }
                    else
                    {
                        fileStream = File.Create(@"TOPO/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                    }
                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> fileStream.Write :{0}", data.Length);
                    fileStream.Write(data, 0, data.Length);
                    fileStream.Write(pixels, 0, pixels.Length);
                    fileStream.Close();
                }
                else { 
                    byte[] buffer = null;
                    int index = 0;
                    int curIndex = 0;
                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(pixels)))
                    {
                        NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> GetImageHeaderInfo  before ");
                        // Parses the header from the start of the payload; the pixel read below
                        // continues from wherever the reader is left after this.
                        ImageCorrectedDataHeader header = SCRCUtilities.GetImageHeaderInfo(binaryReader, (int)totalLength);
                        NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> GetImageHeaderInfo  after ");

                        Console.WriteLine("StartAcqTime:{0}", header.acquisitionStartTime.ToString("yyyyMMddHHmmssfff"));
                        Console.WriteLine("EndAcqTime:{0}", header.acquisitionEndTime.ToString("yyyyMMddHHmmssfff"));
                        switch (header.scanType)
                        {
                            case 1:
                                fileName = @"\Topo\";
                                break;
                            case 2:
                                fileName = @"\Axial\";
                                break;
                            case 3:
                                fileName = @"\Helical\";
                                break;

                        }
                        // Builds appDir + yyyy_MM\yyyy_MM_dd\studyId\ + the scan folder + "\"; the
                        // scan folders start and end with a backslash, so the path has doubled
                        // separators. Any scanType other than 1, 2 or 3 leaves the folder part
                        // empty.
                        fileName = appDir + DateTime.Now.ToString("yyyy_MM") + "\\" + DateTime.Now.ToString("yyyy_MM_dd") + "\\" + new string(header.studyId) + "\\" + fileName + "\\";
                        if (header.scanType.Equals((uint)1))//-----------------------------------------------------------------------Topo
                        {
                            
                            // A Topo frame whose total length equals dataHeaderLength has no
                            // pixels; it ends the scan and starts the join.
                            if (!totalLength.Equals(header.dataHeaderLength))
                            {
                                // The count is pixels.Length - dataHeaderLength + 8, which equals
                                // totalLength - dataHeaderLength; for example, 39400 - 120 = 39280
                                // bytes. ReadBytes returns fewer bytes if the stream runs out.
                                byte[] readBuf = binaryReader.ReadBytes(Convert.ToInt32(pixels.Length - header.dataHeaderLength) + data.Length);
                                topoStrips.Add(readBuf);
                                Console.WriteLine("BufferLength:{0}", data.Length);
                                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> BufferLength  after:{0} ", data.Length);
                            }
                            else
                            {
                                ushort heightTotal = 0;
                                width = 982;
                                height = 20;
                                foreach (var item in topoStrips)
                                {
                                    curIndex += item.Length;
                                }
                                buffer = new byte[curIndex];
                                curIndex = 0;
                                foreach (var item in topoStrips)
                                {
                                    curIndex += item.Length;
                                    index = curIndex - item.Length;
                                    item.CopyTo(buffer, index);
                                    // Each strip adds Length / 2 / 982 rows, using integer
                                    // division; for example, a 39280-byte strip adds 20 rows, and
                                    // a remainder is dropped.
                                    heightTotal += (ushort)(item.Length / 2 / width);
                                }
                                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> heightTotal :{0} ", heightTotal);

                                height = heightTotal;
                                imagePixelData = buffer;
                                #region
                                // The frame is shown only when a display callback is set;
                                // otherwise only a log line is written.
                                if (imagePixelData != null && ShowImageAction != null)
                                {
                                    novelImage.Width = width;
                                    novelImage.Height = height;
                                    novelImage.ImageHeader = header;
                                    novelImage.ImagePixelData = imagePixelData;
                                    Console.WriteLine("TOPOTask imagePixelDataLength：{0}", imagePixelData.Length);
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "TOPOTaskRCImagePixels->ShowImageAction:{0}", imagePixelData.Length);
                                    ShowImageAction(novelImage);
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "TOPOTaskRCImagePixels->SaveImageFile:{0}", imagePixelData.Length);

                                }
                                else {
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> Topo imagePixelData or ShowImageAction  is null  ");
                                    Console.WriteLine("Erro :Topo imagePixelData or ShowImageAction  is null ");
                                }
                                #endregion
                            }
                        }
                        else//-----------------------------------------------------------------------------------------------------------------------------------------------------------------------非TOPO影像
                        {
                            width = 512;
                            height = 512;// 增加CT/NCT时正常显示。
                            string strScanType = "";
                            switch (header.scanType) {
                                case 2:
                                    strScanType = "Axial";
                                    break;
                                case 3:
                                    strScanType = "Helical";
                                    break;
                            }
                            // A non-Topo frame with pixels is shown or queued; a frame with no
                            // pixels instead replays the queue.
                            if (!totalLength.Equals(header.dataHeaderLength)) {
                              
                                byte[] img = binaryReader.ReadBytes(Convert.ToInt32(pixels.Length - header.dataHeaderLength) + data.Length);
                                if (img.Length != 0)
                                {
                                    novelImage.Width = width;
                                    novelImage.Height = height;
                                    novelImage.ImageHeader = header;
                                    novelImage.ImagePixelData = img;
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> SaveImageFile :{0} ", img.Length);
                                    if (!isImmediately)
                                    {
                                        noTopoImageLst.Add(novelImage);
                                    }
                                    else
                                    {
                                        if (ShowImageAction != null && novelImage != null)
                                        {
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction before:{0}", novelImage.ImagePixelData.Length);
                                            ShowImageAction(novelImage);
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction after:{0}", novelImage.ImagePixelData.Length);
                                        }
                                        else  {
                                            Console.WriteLine(strScanType + "Task  of ShowImageAction or novelImage is Null");
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction :{0}", "Task  of ShowImageAction or novelImage is Null");
                                        }
                                    }
                                }
                            }
                            else {
                                // Replays every queued frame to ShowImageAction in the order they
                                // were added; the list is not cleared afterwards.
                                if (noTopoImageLst != null&&noTopoImageLst.Count>0) {
                                    noTopoImageLst.ForEach(img =>
                                    {
                                        if (ShowImageAction != null) {
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction noTopoImageLst:{0}",img.ImagePixelData.Length);
                                            ShowImageAction(img);
                                            Console.WriteLine(strScanType + "Task imagePixelDataLength：{0}", imagePixelData.Length);
                                        }
                                        else
                                        {
                                            Console.WriteLine(strScanType + "ShowImageAction is Null");
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction noTopoImageLst:{0}", "ShowImageAction is Null");
                                        }
                                    });
                                }
                            }
                        }

                        #endregion
                    }
                }
                // Passes the current payload length on and then handles the next frame by
                // recursion.
                GC.Collect();
                fileName = null;
                RCImagePixels(size);
            }
        }
        /// <summary>
        /// Reads image frames in a loop until the module has none left. It returns when a prefix
        /// read gives zero or less, when a frame is larger than 1 MiB, or when a payload read gives
        /// zero or less.
        /// </summary>
        private void RCImagePixels(int size)
        {
            string fileName = "";
            byte[] data = new byte[8];
            // A loop is used here instead of the recursion in RCImagePixels1, so many queued
            // frames do not make the call stack grow.
            while (true)
            {
                size = rCModule.RetrieveImageData(ref data, data.Length);
                if (!(size > 0)) {
                    return;
                }
                // A new reader is made for each frame's prefix and disposed when that frame is
                // done.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data))) { 
                totalLength = reader.ReadInt64();
                Console.WriteLine("TotalLength:{0}", totalLength);
                Console.Write("Text:");
                Console.WriteLine("");
                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels->TotalLength :{0}", totalLength);
                // 1024 * 1024 = 1048576; a larger frame ends the loop, and the rest of that frame
                // is not read.
                if (totalLength > 1024 * 1024)
                {
                    return;
                }
                // The payload is the frame minus its 8-byte prefix; for example, 536064 gives
                // 536056 bytes.
                byte[] pixels = new byte[totalLength - data.Length];
                size = 0;
                while (size < pixels.Length)
                {
                    // A read may return only part of the payload, so reading continues at the
                    // current offset; a result of zero or less drops the partial frame and ends
                    // the method.
                    int read = rCModule.RetrieveImageData(ref pixels, size, pixels.Length - size);
                    if (read <= 0)
                    {
                        return;
                    }
                    size += read;
                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels->DataLength :{0}", pixels.Length);
                }
                #region 数据保存

                FileStream fileStream = null;
                if (isSaveFile)
                {
                    // On the raw-save path the folder depends only on the length: exactly 536064
                    // goes to Image/ and everything else goes to TOPO/.
                    if (totalLength == 536064)
                    {
                        fileStream = File.Create(@"Image/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                    }
                    else
                    {
                        fileStream = File.Create(@"TOPO/" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                    }
                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> fileStream.Write :{0}", data.Length);
                    fileStream.Write(data, 0, data.Length);
                    fileStream.Write(pixels, 0, pixels.Length);
                    fileStream.Close();
                }
                else { 
                    byte[] buffer = null;
                    int index = 0;
                    int curIndex = 0;
                    using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(pixels)))
                    {
                        NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> GetImageHeaderInfo  before ");
                        // A frame whose total length is 11776 is not parsed; HeaderInfo keeps the
                        // previous frame's header, and those pixels are read from the start of the
                        // payload.
                        if (totalLength != 11776) {
                            HeaderInfo = SCRCUtilities.GetImageHeaderInfo(binaryReader, (int)totalLength);
                        } 
                        NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> GetImageHeaderInfo  after ");
                        // HeaderInfo is still null only when no frame has been parsed yet; a frame
                        // in that state is read and then dropped without being shown or saved.
                        if (HeaderInfo != null) { 
                            switch (HeaderInfo.scanType)
                        {
                            case 1:
                                fileName = @"\Topo\";
                                break;
                            case 2:
                                fileName = @"\Axial\";
                                break;
                            case 3:
                                fileName = @"\Helical\";
                                break;

                        }
                            fileName = appDir + DateTime.Now.ToString("yyyy_MM") + "\\" + DateTime.Now.ToString("yyyy_MM_dd") + "\\" + new string(HeaderInfo.studyId) + "\\" + fileName + "\\";
                            if (HeaderInfo.scanType.Equals((uint)1))//-----------------------------------------------------------------------Topo
                        {
                            
                                // When the total length equals the header's dataHeaderLength, the
                                // frame has no pixels and ends the Topo scan; any other length
                                // adds one more strip.
                                if (!totalLength.Equals(HeaderInfo.dataHeaderLength))
                            {
                                // Reads totalLength - dataHeaderLength bytes from the reader's
                                // current position, or fewer if the payload ends first.
                                byte[] readBuf = binaryReader.ReadBytes(Convert.ToInt32(pixels.Length - HeaderInfo.dataHeaderLength) + data.Length);
                                topoStrips.Add(readBuf);
                                Console.WriteLine("BufferLength:{0}", data.Length);
                                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> BufferLength  after:{0} ", data.Length);
                            }
                            else
                            {
                                ushort heightTotal = 0;
                                    width = 982;
                                height = 20;
                                // The first pass adds up the strip lengths so the joined buffer
                                // can be allocated once at its full size.
                                foreach (var item in topoStrips)
                                {
                                    curIndex += item.Length;
                                }
                                buffer = new byte[curIndex];
                                curIndex = 0;
                                // The second pass copies each strip in arrival order; index is the
                                // running total minus the current strip's length, so the strips
                                // sit end to end.
                                foreach (var item in topoStrips)
                                {
                                    curIndex += item.Length;
                                    index = curIndex - item.Length;
                                    item.CopyTo(buffer, index);
                                    // Two bytes per column at 982 columns; for example, strips of
                                    // 39280 and 19640 bytes give 20 + 10 = 30 rows. The sum is
                                    // cast to ushort.
                                    heightTotal += (ushort)(item.Length / 2 / width);
                                }
                                NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> heightTotal :{0} ", heightTotal);

                                height = heightTotal;
                                imagePixelData = buffer;
                                // Emptied after the join so the next Topo scan starts with no
                                // strips; a scan that ends with no strips gives an empty buffer
                                // and a height of 0.
                                topoStrips.Clear();
                                #region
                                if (imagePixelData != null && ShowImageAction != null)
                                {
                                    novelImage.Width = width;
                                    novelImage.Height = height;
                                        novelImage.ImageHeader = HeaderInfo;
                                    novelImage.ImagePixelData = imagePixelData;
                                    Console.WriteLine("TOPOTask imagePixelDataLength：{0}", imagePixelData.Length);
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "TOPOTaskRCImagePixels->ShowImageAction:{0}", imagePixelData.Length);
                                    // The scan is shown before it is saved; the save gets the
                                    // 8-byte prefix of the closing frame, the joined pixels and
                                    // the folder path.
                                    ShowImageAction(novelImage);
                                    SCRCUtilities.SaveImageFile(data, imagePixelData, fileName);
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "TOPOTaskRCImagePixels->SaveImageFile:{0}", imagePixelData.Length);

                                }
                                else {
                                    NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> Topo imagePixelData or ShowImageAction  is null  ");
                                    Console.WriteLine("Erro :Topo imagePixelData or ShowImageAction  is null ");
                                }
                                #endregion
                            }
                        }
                        else//-----------------------------------------------------------------------------------------------------------------------------------------------------------------------非TOPO影像
                        {
                            // Non-Topo frames are always treated as 512 x 512, whatever their byte
                            // count.
                            width = 512;
                            height = 512;// 增加CT/NCT时正常显示。
                            string strScanType = "";
                                switch (HeaderInfo.scanType) {
                                case 2:
                                    strScanType = "Axial";
                                    break;
                                case 3:
                                    strScanType = "Helical";
                                    break;
                            }
                                if (!totalLength.Equals(HeaderInfo.dataHeaderLength)) {
                              
                                // The pixels are what is left after the header; an empty result
                                // (for example, a short payload) skips display, queueing and
                                // saving.
                                byte[] img = binaryReader.ReadBytes(Convert.ToInt32(pixels.Length - HeaderInfo.dataHeaderLength) + data.Length);
                                if (img.Length != 0)
                                {
                                    novelImage.Width = width;
                                    novelImage.Height = height;
                                        novelImage.ImageHeader = HeaderInfo;
                                    novelImage.ImagePixelData = img;
                                    // Unlike the Topo save, this passes the whole payload, header
                                    // included, and it runs before the frame is shown or queued.
                                    SCRCUtilities.SaveImageFile(data, pixels, fileName);
                                        NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "RCImagePixels-> SaveImageFile :{0} ", img.Length);
                                    if (!isImmediately)
                                    {
                                        // Adds a reference to the shared novelImage, not a copy.
                                        noTopoImageLst.Add(novelImage);
                                    }
                                    else
                                    {
                                        if (ShowImageAction != null && novelImage != null)
                                        {
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction before:{0}", novelImage.ImagePixelData.Length);
                                            ShowImageAction(novelImage);
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction after:{0}", novelImage.ImagePixelData.Length);
                                        }
                                        else  {
                                                Console.WriteLine(strScanType + "Task  of ShowImageAction or novelImage is Null");
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction :{0}", "Task  of ShowImageAction or novelImage is Null");
                                        }
                                    }
                                }
                            }
                            else {
                                // A non-Topo frame with no pixels replays the queued frames; the
                                // queue is kept afterwards.
                                if (noTopoImageLst != null&&noTopoImageLst.Count>0) {
                                    noTopoImageLst.ForEach(img =>
                                    {
                                        if (ShowImageAction != null) {
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction noTopoImageLst:{0}",img.ImagePixelData.Length);
                                            ShowImageAction(img);
                                            Console.WriteLine(strScanType + "Task imagePixelDataLength：{0}", imagePixelData.Length);
                                        }
                                        else
                                        {
                                            Console.WriteLine(strScanType + "ShowImageAction is Null");
                                            NovelLog.WriteLog(Log4NetLevel.DEBUG, "MelvaVo", GetType().Name, "NoTOPOTaskRCImagePixels->ShowImageAction noTopoImageLst:{0}", "ShowImageAction is Null");
                                        }
                                    });
                                }
                            }
                        }

                        #endregion
                    }
                }
                }
                // Runs after every frame, whether it was saved raw, shown or dropped by the
                // HeaderInfo check, before the next prefix is read.
                GC.Collect();
                fileName = null;
            }
            }
        }
    }
}
