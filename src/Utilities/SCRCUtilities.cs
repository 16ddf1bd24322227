/*
 * Helpers that parse a fixed-layout binary header into an ImageCorrectedDataHeader, create
 * directories and write files named by timestamp, and check reachability by ping, by a zero-size
 * send on an existing socket, or by a timed TCP connect. Each public method is a one-line forward
 * to a private method that holds the logic. The three header parsers read the same field sequence
 * in the same order. They differ only in where the bytes come from and in whether the leading
 * 64-bit total length is read from the data or passed in by the caller. Ping and connect-test
 * failures are logged through NovelLog, while header parsing and file writes let exceptions reach
 * the caller.
 */
using NovelLogManagement;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Text;


namespace ZaldaLor.Utilities
{
    /// <summary>
    /// The class has no fields and keeps no state between calls, so the only state is on disk or in
    /// the sockets passed in; behavior changes belong in the private methods, not in the public
    /// wrappers.
    /// </summary>
    public class SCRCUtilities
    {
        #region getImageInfoHeadr

		/// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ImageCorrectedDataHeader GetImageHeaderInfo(Stream stream)
        {
            // Reads the full header, including the leading 64-bit total length, straight from the
            // caller's stream at its current position.
            return GetImageCorrectedDataHeaderInfo(stream);
        }
		
        /// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="totalLength"></param>
        /// <returns></returns>
        public static ImageCorrectedDataHeader GetImageHeaderInfo(byte[] byteArray, int totalLength)
        {
            // Use this overload when the array begins at the type field and the caller already
            // knows the total length; the array is read from index 0.
            return GetImageCorrectedDataHeaderInfo(byteArray, totalLength);
        }
       /// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="totalLength"></param>
        /// <returns></returns>
        public static ImageCorrectedDataHeader GetImageHeaderInfo(BinaryReader reader, int totalLength)
        {
            // The reader must be positioned at the type field; the call advances it through the
            // whole header, so later reads on the same reader continue after LengthOfEachEntry.
            return GetImageCorrectedDataHeaderInfo(reader, totalLength);
        }

        public static bool VerifyPath(string path)
        {
            // This check also creates the directory when it is missing; true means the directory
            // exists after the call.
            return CheckPath(path);
        }

        #endregion getImageInfoHeadr  
 
        #region Public Function
       /// <summary>
        /// Ping IP or DomainName
        /// </summary>
        /// <param name="iP"></param>
        /// <returns></returns>
        public static bool PingIpDomainName(string iP)
        {
            // True only for an echo reply within 300 ms; any exception is logged and turned into
            // false, so callers cannot tell an unresolvable name from a silent host.
            return PingIpOrDomainName(iP);
        }       
        #endregion

        #region Private Function

        /// <summary>
        /// Check Path: if not eixst then createDirectory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool CheckPath(string path)
        {
            // false ==> directory is not existed;
            if (!Directory.Exists(path))
            {
                // CreateDirectory also builds every missing parent, so a path such as base/a/b is
                // made in one call.
                Directory.CreateDirectory(path);
            }
            // Existence is checked again rather than assumed; CreateDirectory throws on a null,
            // invalid or inaccessible path and nothing here catches it, so those failures arrive
            // as exceptions, not as false.
            return (Directory.Exists(path));
        }

        public static void SaveImageFile(byte[] buffer, byte[] data, string strPath)
        {
            // SaveFile makes strPath if needed and writes data to a new file named by the current
            // local time.
            SaveFile(buffer, data, strPath);
        }

        /// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static ImageCorrectedDataHeader GetImageCorrectedDataHeaderInfo(Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open; disposing a
            // BinaryReader would also close the stream under it.
            BinaryReader reader = new BinaryReader(stream);
            ImageCorrectedDataHeader imageHeadr = new ImageCorrectedDataHeader();
            // Only this overload takes the 64-bit total length from the data; the other two take
            // it as an argument and expect the data to begin at type, so giving one overload input
            // meant for another shifts every later field by 8 bytes.
            imageHeadr.totalLength = reader.ReadInt64();
            // BinaryReader decodes every integer and float as little-endian, and the layout has no
            // tags or lengths per field, so the sender's byte order and field order must match
            // these reads exactly; adding or dropping one read shifts everything after it.
            imageHeadr.type = reader.ReadInt32(); //4
            // dataHeaderLength and version are stored as read; no branch depends on them, so every
            // version is parsed with this one fixed layout.
            imageHeadr.dataHeaderLength = reader.ReadUInt32();//12
            imageHeadr.version = reader.ReadUInt32();//16
            imageHeadr.objectType = reader.ReadUInt32();//20
            // The four IDs are read as 64 bytes each and decoded as UTF-8, so a non-ASCII ID does
            // not shift the offsets; the other text fields hold them only while single-byte.
            imageHeadr.patientId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//84
            // Each ID array holds one char per decoded character: 64 ASCII bytes give 64 chars
            // including any padding, a two-byte UTF-8 character shortens the array by one, and
            // invalid byte sequences decode to the replacement character instead of throwing.
            imageHeadr.studyId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//148
            imageHeadr.scanSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//212
            imageHeadr.imageSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//276
            imageHeadr.scanType = reader.ReadUInt32();//280
            // ReadChars uses the reader's encoding, which is UTF-8 for a BinaryReader built
            // without one as here; padding bytes, NULs included, come back as characters because
            // nothing trims them.
            imageHeadr.kernelId = reader.ReadChars(32);//312
            imageHeadr.fOV = reader.ReadUInt32();//316
            imageHeadr.lateralOffset = reader.ReadSingle();//320
            imageHeadr.verticalOffset = reader.ReadSingle();//324
            imageHeadr.scanDirection = reader.ReadUInt32();//328
            imageHeadr.collimatorOpening = reader.ReadSingle();//332
            imageHeadr.detectorWidth = reader.ReadSingle();//336
            imageHeadr.scanSpeed = reader.ReadSingle();//340
            imageHeadr.startAngle = reader.ReadUInt32();//344
            imageHeadr.gantryTiltAngle = reader.ReadUInt32();//348
            imageHeadr.bowtieFilter = reader.ReadUInt32();//352
            imageHeadr.gridVoltage1 = reader.ReadUInt32();//356
            imageHeadr.gridVoltage2 = reader.ReadUInt32();//360
            imageHeadr.kv = reader.ReadUInt32();//364
            imageHeadr.ma = reader.ReadUInt32();//368
            imageHeadr.maMin = reader.ReadUInt32();//372
            imageHeadr.maMax = reader.ReadUInt32();//376
            imageHeadr.pitch = reader.ReadSingle();//380
            imageHeadr.reconMethod = reader.ReadUInt32();//384
            imageHeadr.imageThickness = reader.ReadSingle();//388
            // Both acquisition times are kept as raw 64-bit integers; no conversion to DateTime
            // happens here, so their unit is whatever the sender writes.
            imageHeadr.acquisitionStartTime = reader.ReadInt64();//396
            imageHeadr.acquisitionEndTime = reader.ReadInt64();//404
            imageHeadr.arcCount = reader.ReadUInt32();//408
            imageHeadr.pixelSize = reader.ReadSingle();//412
            imageHeadr.airCalAge = reader.ReadUInt32();//416
            imageHeadr.offsetAge = reader.ReadUInt32();//420
            imageHeadr.monitorBlocked = reader.ReadUInt32();//424
            imageHeadr.demotion = reader.ReadUInt32();//428
            imageHeadr.dasMode = reader.ReadUInt32();//432
            imageHeadr.detectorRows = reader.ReadUInt32();//436
            imageHeadr.ibc = reader.ReadInt32();//440
            imageHeadr.zcorrection = reader.ReadInt32();//444
            imageHeadr.adaptiveFilter = reader.ReadInt32();//448
            imageHeadr.deltaV = reader.ReadInt32();//452
            imageHeadr.imageBlending = reader.ReadInt32();//456
            imageHeadr.tableHZeroPosition = reader.ReadSingle();//460
            imageHeadr.numberOfBadDetectors = reader.ReadInt32();//464
            // Skips 256 bytes mapped to no field; ReadBytes does not throw at the end of data, so
            // short input first shows up at the next primitive read as an EndOfStreamException.
            reader.ReadBytes(256);    //720
            imageHeadr.acquisitionNumber = reader.ReadUInt32();//724
            imageHeadr.imageNumber = reader.ReadUInt32();//728
            imageHeadr.expectedImages = reader.ReadUInt32();//732
            imageHeadr.categorization = reader.ReadChars(4);//736
            imageHeadr.clusterId = reader.ReadChars(4);//740
            imageHeadr.xOnPosLong = reader.ReadSingle();//744
            imageHeadr.xOnPosVert = reader.ReadSingle();//748
            imageHeadr.xOnPosLat = reader.ReadSingle();//752
            imageHeadr.imagePosLong = reader.ReadSingle();//756
            imageHeadr.imagePosVert = reader.ReadSingle();//760
            imageHeadr.imagePosLat = reader.ReadSingle();//764
            // width and level are read signed with ReadInt32, while most counts nearby use
            // ReadUInt32; changing a read's signedness keeps the position but changes how the same
            // four bytes are read.
            imageHeadr.width = reader.ReadInt32();//768
            imageHeadr.level = reader.ReadInt32();//772
            // The two private blocks are the bulk of the header: 8192 plus 512 characters, which
            // is 8704 bytes when every character is single-byte.
            imageHeadr.customerPrivateCluster = reader.ReadChars(8192); //8964
            imageHeadr.customerPrivateRecon = reader.ReadChars(512);    //9476
            imageHeadr.feed = reader.ReadSingle();//9480
            imageHeadr.gate = reader.ReadInt32();//9484
            imageHeadr.injector = reader.ReadInt32();//9488
            imageHeadr.nominalExposureTime = reader.ReadSingle();//9492
            imageHeadr.maModulation = reader.ReadInt32();//9496
            imageHeadr.averageMa = reader.ReadInt32();//9500
            imageHeadr.focalSpot = reader.ReadInt32();//9504
            imageHeadr.nlPhantomSection = reader.ReadInt32();//9508
            imageHeadr.msecSinceXon = reader.ReadInt32();//9512
            imageHeadr.tracking = reader.ReadInt32();//9516
            imageHeadr.fullAcquisition = reader.ReadInt32();//9520
            imageHeadr.fullRecon = reader.ReadInt32();//9524
            // Another 64 unmapped bytes lie between fullRecon and startingAcqNumber.
            reader.ReadBytes(64); //9588
            imageHeadr.startingAcqNumber = reader.ReadUInt32();//9592
            imageHeadr.endingAcqNumber = reader.ReadUInt32();//9596
            imageHeadr.idr = reader.ReadInt32();//9600
            imageHeadr.ddr = reader.ReadInt32();//9604
            imageHeadr.helicalReconStartPos = reader.ReadSingle();//9608
            imageHeadr.helicalReconEndPos = reader.ReadSingle();//9612
            imageHeadr.helicalReconIncrement = reader.ReadSingle();//9616
            imageHeadr.lisa = reader.ReadUInt32();//9620
            imageHeadr.lisaWeighting = reader.ReadUInt32();//9624
            imageHeadr.dmsSerialNumber = reader.ReadChars(16);  //9640
            imageHeadr.xrtSerialNumber = reader.ReadChars(16);  //9656
            imageHeadr.creationTime = reader.ReadInt64();//9664
            imageHeadr.vReconStartVUsed = reader.ReadUInt32();//9668
            imageHeadr.delayEkgDataMs = reader.ReadUInt32();//9672
            imageHeadr.delayEkgAlgorithm = reader.ReadUInt32();//9676
            imageHeadr.delayEkgDataPercent = reader.ReadUInt32();//9680
            imageHeadr.delayEkgSamples = reader.ReadUInt32();//9684
            imageHeadr.phaseShift = reader.ReadInt32();//9688
            // unused1 is still read so that the fields after it stay at their positions.
            imageHeadr.unused1 = reader.ReadUInt32();//9692
            imageHeadr.previewRecon = reader.ReadUInt32();//9696
            imageHeadr.systemSerialNumber = reader.ReadChars(16);//9712
            imageHeadr.scannerModel = reader.ReadChars(8);//9720
            imageHeadr.phaseSelectionMode = reader.ReadInt32();//9724
            imageHeadr.numberOfPhases = reader.ReadInt32();//9728
            imageHeadr.selectedPhase = reader.ReadInt32();//9732
            imageHeadr.phaseValue = reader.ReadInt32();//9736
            imageHeadr.mar = reader.ReadInt32();//9740
            imageHeadr.swReserved = reader.ReadChars(4);//9744
            // Skips 2020 unmapped bytes before the two trailing counts; resizing this skip moves
            // numberOfEntries and LengthOfEachEntry onto the wrong bytes.
            reader.ReadBytes(2020);
            // The two trailing counts are returned as read; nothing here checks them against
            // totalLength or reads any entries.
            imageHeadr.numberOfEntries = reader.ReadUInt32();//11768
            imageHeadr.LengthOfEachEntry = reader.ReadUInt32();//11772
            return imageHeadr;
        }

        /// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="totalLength"></param>
        /// <returns></returns>
        private static ImageCorrectedDataHeader GetImageCorrectedDataHeaderInfo(byte[] bytes, int totalLength)
        {
            // Wraps the whole array from index 0 and reads no 8-byte length, so the array must
            // begin at the type field; an array shorter than the header throws
            // EndOfStreamException at the first integer or float read past its end.
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            ImageCorrectedDataHeader imageHeadr = new ImageCorrectedDataHeader();
            imageHeadr.totalLength = totalLength;
            // The field sequence below must stay identical to the stream overload's; the three
            // parsers are separate copies, so a layout change has to be made in each of them.
            imageHeadr.type = reader.ReadInt32(); //4
            imageHeadr.dataHeaderLength = reader.ReadUInt32();//12
            imageHeadr.version = reader.ReadUInt32();//16
            imageHeadr.objectType = reader.ReadUInt32();//20
            imageHeadr.patientId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//84
            imageHeadr.studyId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//148
            imageHeadr.scanSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//212
            imageHeadr.imageSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//276
            imageHeadr.scanType = reader.ReadUInt32();//280
            imageHeadr.kernelId = reader.ReadChars(32);//312
            imageHeadr.fOV = reader.ReadUInt32();//316
            imageHeadr.lateralOffset = reader.ReadSingle();//320
            imageHeadr.verticalOffset = reader.ReadSingle();//324
            imageHeadr.scanDirection = reader.ReadUInt32();//328
            imageHeadr.collimatorOpening = reader.ReadSingle();//332
            imageHeadr.detectorWidth = reader.ReadSingle();//336
            imageHeadr.scanSpeed = reader.ReadSingle();//340
            imageHeadr.startAngle = reader.ReadUInt32();//344
            imageHeadr.gantryTiltAngle = reader.ReadUInt32();//348
            imageHeadr.bowtieFilter = reader.ReadUInt32();//352
            imageHeadr.gridVoltage1 = reader.ReadUInt32();//356
            imageHeadr.gridVoltage2 = reader.ReadUInt32();//360
            imageHeadr.kv = reader.ReadUInt32();//364
            imageHeadr.ma = reader.ReadUInt32();//368
            imageHeadr.maMin = reader.ReadUInt32();//372
            imageHeadr.maMax = reader.ReadUInt32();//376
            imageHeadr.pitch = reader.ReadSingle();//380
            imageHeadr.reconMethod = reader.ReadUInt32();//384
            imageHeadr.imageThickness = reader.ReadSingle();//388
            imageHeadr.acquisitionStartTime = reader.ReadInt64();//396
            imageHeadr.acquisitionEndTime = reader.ReadInt64();//404
            imageHeadr.arcCount = reader.ReadUInt32();//408
            imageHeadr.pixelSize = reader.ReadSingle();//412
            imageHeadr.airCalAge = reader.ReadUInt32();//416
            imageHeadr.offsetAge = reader.ReadUInt32();//420
            imageHeadr.monitorBlocked = reader.ReadUInt32();//424
            imageHeadr.demotion = reader.ReadUInt32();//428
            imageHeadr.dasMode = reader.ReadUInt32();//432
            imageHeadr.detectorRows = reader.ReadUInt32();//436
            imageHeadr.ibc = reader.ReadInt32();//440
            imageHeadr.zcorrection = reader.ReadInt32();//444
            imageHeadr.adaptiveFilter = reader.ReadInt32();//448
            imageHeadr.deltaV = reader.ReadInt32();//452
            imageHeadr.imageBlending = reader.ReadInt32();//456
            imageHeadr.tableHZeroPosition = reader.ReadSingle();//460
            imageHeadr.numberOfBadDetectors = reader.ReadInt32();//464
            reader.ReadBytes(256);    //720
            imageHeadr.acquisitionNumber = reader.ReadUInt32();//724
            imageHeadr.imageNumber = reader.ReadUInt32();//728
            imageHeadr.expectedImages = reader.ReadUInt32();//732
            imageHeadr.categorization = reader.ReadChars(4);//736
            imageHeadr.clusterId = reader.ReadChars(4);//740
            imageHeadr.xOnPosLong = reader.ReadSingle();//744
            imageHeadr.xOnPosVert = reader.ReadSingle();//748
            imageHeadr.xOnPosLat = reader.ReadSingle();//752
            imageHeadr.imagePosLong = reader.ReadSingle();//756
            imageHeadr.imagePosVert = reader.ReadSingle();//760
            imageHeadr.imagePosLat = reader.ReadSingle();//764
            imageHeadr.width = reader.ReadInt32();//768
            imageHeadr.level = reader.ReadInt32();//772
            imageHeadr.customerPrivateCluster = reader.ReadChars(8192); //8964
            imageHeadr.customerPrivateRecon = reader.ReadChars(512);    //9476
            imageHeadr.feed = reader.ReadSingle();//9480
            imageHeadr.gate = reader.ReadInt32();//9484
            imageHeadr.injector = reader.ReadInt32();//9488
            imageHeadr.nominalExposureTime = reader.ReadSingle();//9492
            imageHeadr.maModulation = reader.ReadInt32();//9496
            imageHeadr.averageMa = reader.ReadInt32();//9500
            imageHeadr.focalSpot = reader.ReadInt32();//9504
            imageHeadr.nlPhantomSection = reader.ReadInt32();//9508
            imageHeadr.msecSinceXon = reader.ReadInt32();//9512
            imageHeadr.tracking = reader.ReadInt32();//9516
            imageHeadr.fullAcquisition = reader.ReadInt32();//9520
            imageHeadr.fullRecon = reader.ReadInt32();//9524
            reader.ReadBytes(64); //9588
            imageHeadr.startingAcqNumber = reader.ReadUInt32();//9592
            imageHeadr.endingAcqNumber = reader.ReadUInt32();//9596
            imageHeadr.idr = reader.ReadInt32();//9600
            imageHeadr.ddr = reader.ReadInt32();//9604
            imageHeadr.helicalReconStartPos = reader.ReadSingle();//9608
            imageHeadr.helicalReconEndPos = reader.ReadSingle();//9612
            imageHeadr.helicalReconIncrement = reader.ReadSingle();//9616
            imageHeadr.lisa = reader.ReadUInt32();//9620
            imageHeadr.lisaWeighting = reader.ReadUInt32();//9624
            imageHeadr.dmsSerialNumber = reader.ReadChars(16);  //9640
            imageHeadr.xrtSerialNumber = reader.ReadChars(16);  //9656
            imageHeadr.creationTime = reader.ReadInt64();//9664
            imageHeadr.vReconStartVUsed = reader.ReadUInt32();//9668
            imageHeadr.delayEkgDataMs = reader.ReadUInt32();//9672
            imageHeadr.delayEkgAlgorithm = reader.ReadUInt32();//9676
            imageHeadr.delayEkgDataPercent = reader.ReadUInt32();//9680
            imageHeadr.delayEkgSamples = reader.ReadUInt32();//9684
            imageHeadr.phaseShift = reader.ReadInt32();//9688
            imageHeadr.unused1 = reader.ReadUInt32();//9692
            imageHeadr.previewRecon = reader.ReadUInt32();//9696
            imageHeadr.systemSerialNumber = reader.ReadChars(16);//9712
            imageHeadr.scannerModel = reader.ReadChars(8);//9720
            imageHeadr.phaseSelectionMode = reader.ReadInt32();//9724
            imageHeadr.numberOfPhases = reader.ReadInt32();//9728
            imageHeadr.selectedPhase = reader.ReadInt32();//9732
            imageHeadr.phaseValue = reader.ReadInt32();//9736
            imageHeadr.mar = reader.ReadInt32();//9740
            imageHeadr.swReserved = reader.ReadChars(4);//9744
            reader.ReadBytes(2020);
            imageHeadr.numberOfEntries = reader.ReadUInt32();//11768
            imageHeadr.LengthOfEachEntry = reader.ReadUInt32();//11772

            return imageHeadr;
        }


        /// <summary>
        /// Get ImageCorrectedDataHeader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="totalLength"></param>
        /// <returns></returns>
        private static ImageCorrectedDataHeader GetImageCorrectedDataHeaderInfo(BinaryReader reader, int totalLength)
        {
            // Uses the caller's reader and its encoding, so the ReadChars fields follow whatever
            // encoding that reader was built with, while the four IDs still go through
            // Encoding.UTF8; the reader is neither rewound nor closed.
            ImageCorrectedDataHeader imageHeadr = new ImageCorrectedDataHeader();
            imageHeadr.totalLength = totalLength;
            // Reading starts at the reader's current position, which must be the type field; no
            // total length is consumed first.
            imageHeadr.type = reader.ReadInt32(); //4
            imageHeadr.dataHeaderLength = reader.ReadUInt32();//12
            imageHeadr.version = reader.ReadUInt32();//16
            imageHeadr.objectType = reader.ReadUInt32();//20
            imageHeadr.patientId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//84
            imageHeadr.studyId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//148
            imageHeadr.scanSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//212
            imageHeadr.imageSeriesId = Encoding.UTF8.GetChars(reader.ReadBytes(64));//276
            imageHeadr.scanType = reader.ReadUInt32();//280
            imageHeadr.kernelId = reader.ReadChars(32);//312
            imageHeadr.fOV = reader.ReadUInt32();//316
            imageHeadr.lateralOffset = reader.ReadSingle();//320
            imageHeadr.verticalOffset = reader.ReadSingle();//324
            imageHeadr.scanDirection = reader.ReadUInt32();//328
            imageHeadr.collimatorOpening = reader.ReadSingle();//332
            imageHeadr.detectorWidth = reader.ReadSingle();//336
            imageHeadr.scanSpeed = reader.ReadSingle();//340
            imageHeadr.startAngle = reader.ReadUInt32();//344
            imageHeadr.gantryTiltAngle = reader.ReadUInt32();//348
            imageHeadr.bowtieFilter = reader.ReadUInt32();//352
            imageHeadr.gridVoltage1 = reader.ReadUInt32();//356
            imageHeadr.gridVoltage2 = reader.ReadUInt32();//360
            imageHeadr.kv = reader.ReadUInt32();//364
            imageHeadr.ma = reader.ReadUInt32();//368
            imageHeadr.maMin = reader.ReadUInt32();//372
            imageHeadr.maMax = reader.ReadUInt32();//376
            imageHeadr.pitch = reader.ReadSingle();//380
            imageHeadr.reconMethod = reader.ReadUInt32();//384
            imageHeadr.imageThickness = reader.ReadSingle();//388
            imageHeadr.acquisitionStartTime = reader.ReadInt64();//396
            imageHeadr.acquisitionEndTime = reader.ReadInt64();//404
            imageHeadr.arcCount = reader.ReadUInt32();//408
            imageHeadr.pixelSize = reader.ReadSingle();//412
            imageHeadr.airCalAge = reader.ReadUInt32();//416
            imageHeadr.offsetAge = reader.ReadUInt32();//420
            imageHeadr.monitorBlocked = reader.ReadUInt32();//424
            imageHeadr.demotion = reader.ReadUInt32();//428
            imageHeadr.dasMode = reader.ReadUInt32();//432
            imageHeadr.detectorRows = reader.ReadUInt32();//436
            imageHeadr.ibc = reader.ReadInt32();//440
            imageHeadr.zcorrection = reader.ReadInt32();//444
            imageHeadr.adaptiveFilter = reader.ReadInt32();//448
            imageHeadr.deltaV = reader.ReadInt32();//452
            imageHeadr.imageBlending = reader.ReadInt32();//456
            imageHeadr.tableHZeroPosition = reader.ReadSingle();//460
            imageHeadr.numberOfBadDetectors = reader.ReadInt32();//464
            reader.ReadBytes(256);    //720
            imageHeadr.acquisitionNumber = reader.ReadUInt32();//724
            imageHeadr.imageNumber = reader.ReadUInt32();//728
            imageHeadr.expectedImages = reader.ReadUInt32();//732
            imageHeadr.categorization = reader.ReadChars(4);//736
            imageHeadr.clusterId = reader.ReadChars(4);//740
            imageHeadr.xOnPosLong = reader.ReadSingle();//744
            imageHeadr.xOnPosVert = reader.ReadSingle();//748
            imageHeadr.xOnPosLat = reader.ReadSingle();//752
            imageHeadr.imagePosLong = reader.ReadSingle();//756
            imageHeadr.imagePosVert = reader.ReadSingle();//760
            imageHeadr.imagePosLat = reader.ReadSingle();//764
            imageHeadr.width = reader.ReadInt32();//768
            imageHeadr.level = reader.ReadInt32();//772
            imageHeadr.customerPrivateCluster = reader.ReadChars(8192); //8964
            imageHeadr.customerPrivateRecon = reader.ReadChars(512);    //9476
            imageHeadr.feed = reader.ReadSingle();//9480
            imageHeadr.gate = reader.ReadInt32();//9484
            imageHeadr.injector = reader.ReadInt32();//9488
            imageHeadr.nominalExposureTime = reader.ReadSingle();//9492
            imageHeadr.maModulation = reader.ReadInt32();//9496
            imageHeadr.averageMa = reader.ReadInt32();//9500
            imageHeadr.focalSpot = reader.ReadInt32();//9504
            imageHeadr.nlPhantomSection = reader.ReadInt32();//9508
            imageHeadr.msecSinceXon = reader.ReadInt32();//9512
            imageHeadr.tracking = reader.ReadInt32();//9516
            imageHeadr.fullAcquisition = reader.ReadInt32();//9520
            imageHeadr.fullRecon = reader.ReadInt32();//9524
            reader.ReadBytes(64); //9588
            imageHeadr.startingAcqNumber = reader.ReadUInt32();//9592
            imageHeadr.endingAcqNumber = reader.ReadUInt32();//9596
            imageHeadr.idr = reader.ReadInt32();//9600
            imageHeadr.ddr = reader.ReadInt32();//9604
            imageHeadr.helicalReconStartPos = reader.ReadSingle();//9608
            imageHeadr.helicalReconEndPos = reader.ReadSingle();//9612
            imageHeadr.helicalReconIncrement = reader.ReadSingle();//9616
            imageHeadr.lisa = reader.ReadUInt32();//9620
            imageHeadr.lisaWeighting = reader.ReadUInt32();//9624
            imageHeadr.dmsSerialNumber = reader.ReadChars(16);  //9640
            imageHeadr.xrtSerialNumber = reader.ReadChars(16);  //9656
            imageHeadr.creationTime = reader.ReadInt64();//9664
            imageHeadr.vReconStartVUsed = reader.ReadUInt32();//9668
            imageHeadr.delayEkgDataMs = reader.ReadUInt32();//9672
            imageHeadr.delayEkgAlgorithm = reader.ReadUInt32();//9676
            imageHeadr.delayEkgDataPercent = reader.ReadUInt32();//9680
            imageHeadr.delayEkgSamples = reader.ReadUInt32();//9684
            imageHeadr.phaseShift = reader.ReadInt32();//9688
            imageHeadr.unused1 = reader.ReadUInt32();//9692
            imageHeadr.previewRecon = reader.ReadUInt32();//9696
            imageHeadr.systemSerialNumber = reader.ReadChars(16);//9712
            imageHeadr.scannerModel = reader.ReadChars(8);//9720
            imageHeadr.phaseSelectionMode = reader.ReadInt32();//9724
            imageHeadr.numberOfPhases = reader.ReadInt32();//9728
            imageHeadr.selectedPhase = reader.ReadInt32();//9732
            imageHeadr.phaseValue = reader.ReadInt32();//9736
            imageHeadr.mar = reader.ReadInt32();//9740
            imageHeadr.swReserved = reader.ReadChars(4);//9744
            reader.ReadBytes(2020);
            imageHeadr.numberOfEntries = reader.ReadUInt32();//11768
            imageHeadr.LengthOfEachEntry = reader.ReadUInt32();//11772
            return imageHeadr;
        }

        private static void SaveFile(byte[] buffer, byte[] data, string strPath)
        {
            // Makes sure strPath exists before the file is created; exceptions from creating the
            // directory propagate to the caller.
            CheckPath(strPath);

            FileStream fileStream;
            // The name is the local time down to milliseconds with no extension; two saves in the
            // same millisecond to the same folder get the same name, and File.Create then
            // overwrites the first file.
            string strFileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff");
            // strPath is joined by plain concatenation, so it needs a trailing separator: with
            // folder/out the file is created beside the out directory, named out followed by the
            // timestamp.
            fileStream = File.Create(strPath + strFileName);
            // Writes data from offset 0 to data.Length; a null data throws here, after File.Create
            // has already made the file.
            fileStream.Write(data, 0, data.Length);
            fileStream.Close();
        }

        private void SavePixelData(byte[] buffer, string strPath)
        {
            FileStream fileStream = null;
            DirectoryInfo directoryInfo = new DirectoryInfo(strPath);
            // Creates the directory directly instead of calling CheckPath; the effect is the same,
            // including missing parents.
            if (!directoryInfo.Exists) Directory.CreateDirectory(strPath);
            string strFileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff");

            // Same naming rule as SaveFile: the timestamp is appended straight to strPath, so
            // strPath needs its trailing separator, and the whole buffer is written.
            fileStream = File.Create(strPath + strFileName);
            fileStream.Write(buffer, 0, buffer.Length);
            fileStream.Close();
        }

        private int[,] GetArray(byte[] values)
        {
            MemoryStream mStream = new MemoryStream(values);
            mStream.Read(values, 0, values.Length);
            Console.WriteLine();
            for (int index = 0; index < values.Length; index++)
            {
                Console.WriteLine(values[index].ToString());
            }
            return null;
        }

        
        /// <summary>
        /// PingIpOrDomainName
        /// </summary>
        /// <param name="strIpOrDName">IP or DomainName</param>
        /// <returns></returns>
        private static bool PingIpOrDomainName(string strIpOrDName)
        {
            try
            {
                Ping objPingSender = new Ping();
                PingOptions objPinOptions = new PingOptions();
                // Sets the IP don't-fragment flag on the echo request.
                objPinOptions.DontFragment = true;
                string data = "";
                byte[] buffer = Encoding.UTF8.GetBytes(data);
                // 300 ms is the whole wait; a host that answers more slowly gives a TimedOut
                // status, which the comparison below turns into false.
                int intTimeout = 300;

                // Send accepts an IP literal or a host name; a name that cannot be resolved throws
                // PingException, which is caught below.
                PingReply objPinReply = objPingSender.Send(strIpOrDName, intTimeout, buffer, objPinOptions);
                objPingSender.Dispose();
                string strInfo = objPinReply.Status.ToString();
                // Comparing the status name to Success matches only IPStatus.Success; every other
                // status, such as TimedOut or DestinationHostUnreachable, gives false.
                return (strInfo == "Success");
            }
            catch (Exception ex)
            {
                // Every exception, including the argument error for a null name, is logged at
                // ERROR and mapped to false, so no exception leaves this method.
                NovelLog.WriteLog(Log4NetLevel.ERROR, "NovelMedicalStation", "ZaldaLor", "Ping failed, IP: {0}, error: {1}", strIpOrDName, ex.Message);
                return false;
            }
        }

        #region Connect (Project Name: NovelECT)

        /// <summary>
        /// Determines if the client is connected.
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static bool IsConnected(Socket client)
        {
            // Probes the given socket and leaves its blocking mode as it was; IsSocketConnected
            // shows how errors map to the result.
            return IsSocketConnected(client);
        }

        /// <summary>
        /// Determines whether the socket is connected.
        /// </summary>
        /// <param name="client"></param>
        /// <returns>
        /// <c>true</c> if the socket is connected; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsSocketConnected(Socket client)
        {
            // The caller's blocking mode is saved so the finally block can restore it on any
            // outcome; a null client throws here, before the try.
            bool blockingState = client.Blocking;
            try
            {
                byte[] tmp = new byte[1];
                // Non-blocking mode keeps the probe from waiting: the send either completes at
                // once or throws.
                client.Blocking = false;
                // Send one byte
                client.Send(tmp, 0, SocketFlags.None);
                // Reaching here means the send raised no SocketException, which counts as
                // connected.
                return true;
            }
            catch (SocketException ex)
            {
                // Only native error 10035 counts as still connected: it is logged at WARN and
                // returns true, and any other native code returns false. Exceptions other than
                // SocketException are not caught and propagate after the finally block.
                if (!ex.NativeErrorCode.Equals(10035))
                {
                    return false;
                }
                else
                {
                    NovelLog.WriteLog(Log4NetLevel.WARN, "NovelMedicalStation", "ZaldaLor", "TCPConnect is disconnected, error: {0}.", ex.Message);
                    return true;
                }
            }
            finally
            {
                // Runs on every path, so a blocking socket stays blocking even when the probe
                // returned early or threw.
                client.Blocking = blockingState;
            }
        }

        /// <summary>
        /// test connect
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="millisecondsTimeout"></param>
        private static bool TestConnection(string host, int port, int millisecondsTimeout)
        {
            TcpClient client = new TcpClient();
            try
            {
                // BeginConnect starts the connect without blocking; WaitOne then waits at most
                // millisecondsTimeout, and its result is not used because client.Connected decides
                // the answer.
                var ar = client.BeginConnect(host, port, null, null);
                ar.AsyncWaitHandle.WaitOne(millisecondsTimeout);

                // If the connect has not finished within the timeout, Connected is still false: a
                // 500 ms timeout against a host that takes 800 ms returns false.
                return client.Connected;
            }
            catch (Exception ex)
            {
                NovelLog.WriteLog(Log4NetLevel.ERROR, "NovelMedicalStation", "ZaldaLor", "Test connect failed, IP: {0}, Port: {1}, error: {2}", host, port, ex.Message);
                // Exceptions from BeginConnect, such as a null host or a port outside 0 to 65535,
                // are logged at ERROR and thrown on to the caller after the client is closed.
                throw ex;
            }
            finally
            {
                // Closes the client on every path, so this only probes reachability and never
                // returns an open connection; closing also ends a connect still in progress.
                client.Close();
            }
        }
        #endregion

        #endregion
    }
}
