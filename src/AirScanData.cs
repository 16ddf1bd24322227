/*
 * Carries air-scan settings and converts them to and from a 308-byte little-endian record. The
 * record holds six 4-byte values, a 128-byte reserved block, seven 4-byte ints and a second
 * 128-byte block. ToByteArray writes that order and ConvertToBackAirData reads it back in the same
 * order.
 */
using System;
using System.IO;

namespace ZaldaLor
{
    public class AirScanData : ICloneable
    {
        public uint kv;
        public uint ma;
        public float collimatorOpening;
        public uint focalSpot; 
        public uint bowtieFilter; 
        public float rotateSpeed; 
        public char[] unused;
        public int useDebug;
        public int dasGain;
        public int offset;
        public int monitor;
        public int numberOfRotations;
        public int tracking;
        public int airScanType;
        public char[] unused2;
       
        public AirScanData()
        {
            
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the unused and unused2 arrays with this
        /// instance.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        public byte[] ToByteArray()
        {
            MemoryStream fs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(kv);
            bw.Write(ma);
            bw.Write(collimatorOpening);
            bw.Write(focalSpot);
            bw.Write(bowtieFilter);
            bw.Write(rotateSpeed);
            // This replaces the unused field with a new all-zero array, so the reserved block goes
            // out as zeros whatever the field held; each '\0' is one UTF-8 byte, 128 in all.
            unused = new char[128];
            unused.Initialize();
            bw.Write(unused, 0, 128);
            bw.Write(useDebug);
            bw.Write(dasGain);
            bw.Write(offset);
            bw.Write(monitor);
            bw.Write(numberOfRotations);
            bw.Write(tracking);
            bw.Write(airScanType);
            // The second reserved block is also written from a new zero array, not from unused2.
            unused = new char[128];
            unused.Initialize();
            bw.Write(unused, 0, 128);
            bw.Flush();
            return fs.ToArray();
        }
       
        /// <summary>
        /// A null buffer yields an instance with every field at its default. A buffer that ends
        /// before airScanType makes a ReadInt32 or ReadUInt32 throw EndOfStreamException, while a
        /// short final block just yields fewer chars.
        /// </summary>
        public static AirScanData ConvertToBackAirData(byte[] byteData)
        {
            AirScanData data = new AirScanData();
            if (byteData != null)
            {
                MemoryStream fs = new MemoryStream(byteData);
                BinaryReader br = new BinaryReader(fs);
                data.kv = br.ReadUInt32();
                data.ma = br.ReadUInt32();
                data.collimatorOpening = br.ReadSingle();
                data.focalSpot = br.ReadUInt32();
                data.bowtieFilter = br.ReadUInt32();
                data.rotateSpeed = br.ReadSingle();
                // ReadChars decodes UTF-8, so 128 chars take exactly 128 bytes only when each char
                // is a single byte, as the zero blocks from ToByteArray are.
                data.unused = br.ReadChars(128);
                data.useDebug = br.ReadInt32();
                data.dasGain = br.ReadInt32();
                data.offset = br.ReadInt32();
                data.monitor = br.ReadInt32();
                data.numberOfRotations = br.ReadInt32();
                data.tracking = br.ReadInt32();
                data.airScanType = br.ReadInt32();
                data.unused2 = br.ReadChars(128);
            }
            return data;
        }
    }
}
