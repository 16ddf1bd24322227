/*
 * Describes one acquisition cluster and flattens it into the 12462-byte record built by
 * ToByteArray, with the 2850-byte AECData block near its end. Callers set the public fields and
 * then call ToByteArray. That call changes the object: it pads several string fields in place,
 * resets the reserved strings to spaces and replaces AnalogicPrivate. A length mismatch is only
 * reported to debug output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ZaldaLor
{
    [Serializable]
    public class ClusterData
    {
        public string scanType;               // 8   i/cbct_ss/oviscan 正常序列， ss单通， tm调试序列 
        public string patientId;              // 64  
        public string studyId;                // 64 
        public string scanSeriesId;           // 64 
        public string clusterId;              // 4  
        public UInt32 kv;                     // 80,132,150
        public UInt32 ma;                     // 220
        public float collimatorOpening;       // 2.5
        public UInt32 shotTime = 0;           // suisp要求的shotTime作为底层已无应用，暂时固定为0
        public UInt32 bowtieFilter;           // 0，表示全部 1，表示body 2，表示head
        public UInt32 topoStartAngle;         // 0
        public UInt32 scanDirection;          // 0度 机架顺时针  
        public float scanSpeed;               // 360
        public float tablePosition;           // 移床位置
        public UInt32 delayEkgDataMs;
        public UInt32 delayEkgAlgorithm;
        public UInt32 delayEkgDataPercent;
        public float feed;                    // 0  螺距
        public UInt32 numberOfAcquisitions;   // 1次，根据adt设置
        public float tiltAngle;               // -23.44度 x射线平面与扫描运动方向，0.5度旋转下
        public int startMode;                 // 0
        public int nlPhantomSection = 0;      // body/head/whole
        public float clusterDelay;            // 0 choice是0， 
        public float Pitch;                   // 1 NO USED IN SuISP
        public float topoTableSpeed;           // dut没有处理
        public int intershotDelay;            // 0
        public int tableVerticalPostion = 0;
        public string customerPrivateCluster; // 存放扫描单个通道数据存放的共享数据路径
        public UInt32 VAFCountThreshold;      // 0
        public int fullAcquisition;           // 0 按需出图，可以该为clusterID = 0x20
        public int gate;                      // 0 no used
        public int injector;                  // 0 no used
        public int maModulation;              // 0 no used
        public int cineRotations;             // 0 采集模式 no used
        public int bolusMonitorScan;          // 0 no used
        public UInt32 averageBpmSamples;      // 0 no used

        // Pre-scan Radiation Sync
        public UInt32 kvDE;                   // 0
        public UInt32 maDE;                   // 0
        public UInt32 nonlinearDE;            // 0
        public string unusedClinical;         // 176

        // Record Placeholders
        // CarelinkRecordLength can be up to  96
        public string prescanRecording;       // 96
        public string postscanRecording;      //96
        public string unusedClinical2;        // 512
        public UInt32 autovoice = 0;           // Autovoice enab
        public UInt32 autovoiceDelay = 0;      // Autovoice delay, in seconds
        /// <summary>
        /// Its 240 entries start zeroed, and the whole block is copied into the record by
        /// ToByteArray.
        /// </summary>
        public AECData AecData = new AECData();// 2850
        /// <summary>
        /// Any value assigned here is discarded, because ToByteArray replaces it with a new
        /// 196-char zero array.
        /// </summary>
        public char[] AnalogicPrivate;        // 196

        /// <summary>
        /// This is the expected length of ToByteArray's output. It adds 204 bytes of IDs, 72 of
        /// numbers, 8192 of path and 60 more of numbers. Then come 176 reserved, 4 autovoice, 96 +
        /// 96 recordings, 4 autovoiceDelay, 2850 of AEC, and 512 and 196 of padding, for 12462.
        /// </summary>
        public static int size()
        {
            return 12462;
        }
        /// <summary>
        /// Field order here defines the wire layout and differs from the declaration order. For
        /// example, shotTime is written after tablePosition, and tableVerticalPostion after
        /// cineRotations. Text fields are space-padded to fixed widths, and every string field except
        /// customerPrivateCluster must be non-null or Length throws. The ID fields and the path are
        /// written as UTF-8 cut to their byte widths.
        /// </summary>
        public byte[] ToByteArray()
        {
            MemoryStream fs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(fs);
            // 8
            if (scanType.Length > 8)
                scanType.Remove(8);
            else
                scanType = scanType.PadRight(8);
            // Only the first 8 chars are written even when the value is longer. The writer encodes
            // them as UTF-8, so the slot is 8 bytes only for single-byte characters; otherwise the
            // record grows and the size check below reports it.
            bw.Write(scanType.ToCharArray(), 0, 8);
            // 64
            if (patientId.Length > 64)
                patientId = patientId.Substring(0, 64);
            else
                patientId=patientId.PadRight(64);
            // For example, a 64-char ID that contains one 3-byte character encodes to 66 bytes,
            // and only the first 64 are written.
            bw.Write(Encoding.UTF8.GetBytes(patientId), 0, 64);
            if (studyId.Length > 64)
                studyId = studyId.Substring(0, 64);
            else
                studyId=studyId.PadRight(64);
            bw.Write(Encoding.UTF8.GetBytes(studyId), 0, 64);
            if (scanSeriesId.Length > 64)
                scanSeriesId = scanSeriesId.Substring(0, 64);
            else
                scanSeriesId=scanSeriesId.PadRight(64);
            bw.Write(Encoding.UTF8.GetBytes(scanSeriesId), 0, 64);
            if (clusterId.Length > 4)
                clusterId.Remove(4);
            else
                clusterId = clusterId.PadRight(4);
            // As with scanType, the write count limits an over-long value to its first 4
            // characters.
            bw.Write(clusterId.ToCharArray(), 0, 4);
            bw.Write(kv);
            bw.Write(ma);
            bw.Write(collimatorOpening);
            bw.Write(bowtieFilter);
            bw.Write(topoStartAngle);
            bw.Write(scanDirection);
            bw.Write(scanSpeed);
            bw.Write(tablePosition);
            bw.Write(shotTime);
            bw.Write(feed);
            bw.Write(numberOfAcquisitions);
            bw.Write(tiltAngle);
            bw.Write(startMode);
            bw.Write(nlPhantomSection);
            bw.Write(clusterDelay);
            bw.Write(Pitch);
            bw.Write(topoTableSpeed);
            bw.Write(intershotDelay);

            // The caller's path, or spaces when none is set, padded with spaces to 8192 characters.
            customerPrivateCluster = customerPrivateCluster ?? String.Empty;
            customerPrivateCluster = customerPrivateCluster.PadRight(8192);
            // A path longer than 8192 chars is not shortened, so only its first 8192 UTF-8 bytes
            // reach the record.
            bw.Write(Encoding.UTF8.GetBytes(customerPrivateCluster), 0, 8192);
            bw.Write(VAFCountThreshold);
            bw.Write(fullAcquisition);
            bw.Write(gate);
            bw.Write(injector);
            bw.Write(maModulation);
            bw.Write(cineRotations);
            bw.Write(tableVerticalPostion);
            bw.Write(bolusMonitorScan);
            bw.Write(delayEkgDataMs);
            bw.Write(delayEkgAlgorithm);
            bw.Write(delayEkgDataPercent);
            bw.Write(averageBpmSamples);
            bw.Write(kvDE);
            bw.Write(maDE);
            bw.Write(nonlinearDE);
            // 176
            unusedClinical = String.Empty;
            unusedClinical = unusedClinical.PadRight(176);
            bw.Write(unusedClinical.ToCharArray(), 0, 176);

            bw.Write(autovoice);
            // 96
            if (prescanRecording.Length > 96)
                prescanRecording.Remove(96);
            else
                prescanRecording=prescanRecording.PadRight(96);
            // A value over 96 chars is limited by the write count to its first 96 characters.
            bw.Write(prescanRecording.ToCharArray(), 0, 96);

            // 96
            if (postscanRecording.Length > 96)
                postscanRecording.Remove(96);
            else
                postscanRecording=postscanRecording.PadRight(96);
            // The same 96-character limit applies to the post-scan recording.
            bw.Write(postscanRecording.ToCharArray(), 0, 96);

            bw.Write(autovoiceDelay);
                      
            //AEC
            bw.Write(AecData.ToByteArray());
            //unused
            unusedClinical2 = String.Empty;
            // The caller's unusedClinical2 is likewise replaced, here by 512 spaces.
            unusedClinical2 = unusedClinical2.PadRight(512);
            bw.Write(unusedClinical2.ToCharArray(), 0, 512);
            //analogicprivate
            AnalogicPrivate = new char[196];
            AnalogicPrivate.Initialize();
            bw.Write(AnalogicPrivate, 0, 196);
            bw.Flush();
            // Debug.WriteLine is compiled only in DEBUG builds, and the bytes are returned whether
            // or not the size matches.
            if (fs.Length != ClusterData.size())
            {
                Debug.WriteLine("ClusterData长度不符合要求");
            }
            return fs.ToArray();
        }
    }
}
