/*
 * The constructor parses a hardware-query reply in a fixed order, 94 bytes in all. It reads two
 * 16-byte UTF-8 strings, a float and three ints, then two more 16-byte strings, two ints, a float
 * and a UInt16.
 */
using System;
using System.IO;
using System.Text;

namespace ZaldaLor
{
    public class EndQueryHw
    {
        public string xrayTubeModel;
        public string xrayTubeSerialNumber;
        public float xrayTubeColdThreshold;
        public int tableAccelDistance;
        public int tableAccelDistanceTopo;
        public int lisaEnabled;
        public string dmsSerialNumber;
        public string systemSerialNumber;
        public int gantryControlBoxConnected; //flexag3工程师模式遥控器 
        public int powerSource;//功率管理，0.55kw  1.6kw

        public float isoCenter;
        public UInt16 tableTranslate;
        /// <summary>
        /// A null buffer makes MemoryStream throw ArgumentNullException. A buffer under 94 bytes
        /// makes a later numeric read throw EndOfStreamException, while ReadBytes returns fewer
        /// bytes without throwing.
        /// </summary>
        public EndQueryHw(byte[] buffer)
        {
            var endQueryHw = new MemoryStream(buffer);
            var endQueryHwReader = new BinaryReader(endQueryHw, Encoding.UTF8);


            // GetString keeps any zero bytes in the 16-byte slot, so they stay in the string as
            // '\0' characters.
            this.xrayTubeModel = Encoding.UTF8.GetString(endQueryHwReader.ReadBytes(16));
            this.xrayTubeSerialNumber = Encoding.UTF8.GetString(endQueryHwReader.ReadBytes(16));
            this.xrayTubeColdThreshold = endQueryHwReader.ReadSingle();
            this.tableAccelDistance = endQueryHwReader.ReadInt32();
            this.tableAccelDistanceTopo = endQueryHwReader.ReadInt32();
            this.lisaEnabled = endQueryHwReader.ReadInt32();
            this.dmsSerialNumber = Encoding.UTF8.GetString(endQueryHwReader.ReadBytes(16));
            this.systemSerialNumber = Encoding.UTF8.GetString(endQueryHwReader.ReadBytes(16));
            this.gantryControlBoxConnected = endQueryHwReader.ReadInt32();
            this.powerSource = endQueryHwReader.ReadInt32();
            this.isoCenter = endQueryHwReader.ReadSingle();
            this.tableTranslate = endQueryHwReader.ReadUInt16();
        }
    }
}
