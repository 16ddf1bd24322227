/*
 * Holds one reconstruction request and writes it as a fixed-layout record, with numbers in
 * BinaryWriter's little-endian form. ToByteArray pads or cuts each text field to a fixed width,
 * writes the numeric fields in a fixed order, and blanks the reserved and private sections. It
 * assigns the padded strings and the new arrays back to the fields, so calling it changes the
 * object. Clone gives a shallow copy.
 */
namespace ZaldaLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Serializes to a fixed block of 1540 bytes when every char but those of the four IDs, which are
    /// cut to 64 UTF-8 bytes each, is one UTF-8 byte: 352 + 60 + 512 + 8 + 32 + 40 + 504 + 88 bytes
    /// of ID, numeric, text, flag, phase, reserved and private sections.
    /// </summary>
    [Serializable]
    public class ReconData : ICloneable
    {
        /// <summary>
        /// The six ID and name strings must be non-null before ToByteArray, which reads their
        /// Length.
        /// </summary>
        public String patientId;
        public String studyId;
        public String scanSeriesId;
        public String clusterId;
        public String imageSeriesId;
        public String kernelName;
        /// <summary>
        /// fov through level are written as 15 four-byte values between the kernel name and
        /// customerPrivateRecon, 60 bytes in all.
        /// </summary>
        public Int32 fov;
        public float reconX;
        public float reconY;
        public float helicalReconIncrement;
        public Int32 unused;
        public float reconStartPosition;
        public Single reconEndPosition;
        public uint startingAcquisitionNumber;
        public uint endAcquisitionNumber;
        public Single imageThickness;
        public Int32 ibc;
        public Int32 demotion;
        public Int32 mar;
        public Int32 width;
        public Int32 level;
        /// <summary>
        /// ToByteArray replaces this with 512 spaces before writing, so a value assigned here does
        /// not reach the output.
        /// </summary>
        public String customerPrivateRecon = String.Empty;
        public String scanType = String.Empty;
        /// <summary>
        /// fullRecon through selectedPhase, skipping unusedClinical2, are written after scanType as
        /// eight consecutive four-byte values.
        /// </summary>
        public Int32 fullRecon;
        public uint lisa;
        public uint lisaWeighting;
        public Int32 phaseShift;
        public String unusedClinical2 = String.Empty;
        public Int32 previewRecon;
        public Int32 phaseSelectionMode;
        public Int32 numberOfPhases;
        public Int32 selectedPhase;
        /// <summary>
        /// ToByteArray replaces this with 40 zero chars, written as 40 zero bytes.
        /// </summary>
        public char[] phaseValues;
        public char[] CalvirelPrivate;

        public ReconData()
        {

        }

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares the char arrays until ToByteArray
        /// replaces them.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        public byte[] ToByteArray()
        {
            // BinaryWriter encodes chars as UTF-8 and numbers as little-endian.
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            //PatientID
            if (patientId.Length > 64)
            {
                patientId = patientId.Substring(0, 64);
            }
            else
            {
                // Padding with spaces to 64 chars makes GetBytes return at least 64 bytes, so
                // writing bytes 0 to 63 stays in range. For example, "AB" becomes "AB" plus 62
                // spaces.
                patientId = patientId.PadRight(64);
            }
            // Written as UTF-8 bytes cut to 64, so a non-ASCII character does not shift later fields.
            binaryWriter.Write(Encoding.UTF8.GetBytes(patientId), 0, 64);

            //Study ID
            if (studyId.Length > 64)
            {
                studyId = studyId.Substring(0, 64);
            }
            else
            {
                studyId = studyId.PadRight(64);
            }
            binaryWriter.Write(Encoding.UTF8.GetBytes(studyId), 0, 64);

            //ScanSeriesID
            if (scanSeriesId.Length > 64)
            {
                scanSeriesId = scanSeriesId.Substring(0, 64);
            }
            else
            {
                scanSeriesId = scanSeriesId.PadRight(64);
            }
            binaryWriter.Write(Encoding.UTF8.GetBytes(scanSeriesId), 0, 64);

            //ClusterID
            if (clusterId.Length > 4)
            {
                clusterId.Remove(4);
            }
            else
            {
                clusterId = clusterId.PadRight(4);
            }
            // Take(4) writes only the first four chars, so the ID always takes four chars whatever
            // its length.
            binaryWriter.Write(clusterId.ToCharArray().Take(4).ToArray());


            //ImageSeries ID
            if (imageSeriesId.Length > 64)
            {
                imageSeriesId.Remove(64);
            }
            else
            {
                imageSeriesId = imageSeriesId.PadRight(64);
            }
            binaryWriter.Write(Encoding.UTF8.GetBytes(imageSeriesId), 0, 64);

            //KernelName
            if (kernelName.Length > 32)
            {
                kernelName.Remove(32);
            }
            else
            {
                kernelName = kernelName.PadRight(32);
            }
            // Take(32) limits the kernel name to 32 chars whatever its length.
            binaryWriter.Write(kernelName.ToCharArray().Take(32).ToArray());

            //FOV
            binaryWriter.Write(this.fov);

            //ReconX
            binaryWriter.Write(this.reconX);

            //ReconY
            binaryWriter.Write(this.reconY);

            //HelicalReconIncrement
            binaryWriter.Write(this.helicalReconIncrement);

            //Unused
            binaryWriter.Write(this.unused);

            //ReconStartPosition
            binaryWriter.Write(this.reconStartPosition);

            //ReconEndPosition
            binaryWriter.Write(this.reconEndPosition);

            //StartingAcquisitionNumber
            binaryWriter.Write(this.startingAcquisitionNumber);

            //EndAcquisitionNumber
            binaryWriter.Write(this.endAcquisitionNumber);

            //ImageThickness
            binaryWriter.Write(this.imageThickness);

            //Ibc
            binaryWriter.Write(this.ibc);

            //Demotion
            binaryWriter.Write(this.demotion);

            //Mar
            binaryWriter.Write(this.mar);

            //Width
            binaryWriter.Write(this.width);

            //Level
            binaryWriter.Write(this.level);


            //CustomerPrivateRecon
            customerPrivateRecon = String.Empty;
            customerPrivateRecon = customerPrivateRecon.PadRight(512);
            binaryWriter.Write(customerPrivateRecon.ToCharArray().Take(512).ToArray());

            //ScanType
            if (scanType.Length > 8)
            {
                // scanType is forced to exactly eight chars, by cutting or by padding with spaces.
                scanType = scanType.Substring(0, 8);
            }
            else
            {
                scanType = scanType.PadRight(8);
            }
            binaryWriter.Write(scanType.ToCharArray().Take(8).ToArray());

            //FullReconFlag
            binaryWriter.Write(this.fullRecon);

            //Lisa
            binaryWriter.Write(this.lisa);

            //LisaWeighting;
            binaryWriter.Write(this.lisaWeighting);

            //PhaseShift
            binaryWriter.Write(this.phaseShift);

            //PreviewReconFlag
            binaryWriter.Write(this.previewRecon);

            //PhaseSelectionMode
            binaryWriter.Write(this.phaseSelectionMode);

            //NumberOfPhases
            binaryWriter.Write(this.numberOfPhases);

            //SelectedPhase
            binaryWriter.Write(this.selectedPhase);

            //PhaseValues
            phaseValues = new char[40];
            phaseValues.Initialize();
            binaryWriter.Write(phaseValues.Take(40).ToArray());

            //UnusedClinical2
            unusedClinical2 = String.Empty;
            unusedClinical2 = unusedClinical2.PadRight(504);
            binaryWriter.Write(unusedClinical2.ToCharArray().Take(504).ToArray());

            //Calvirel private
            CalvirelPrivate = new char[88];
            CalvirelPrivate.Initialize();
            binaryWriter.Write(CalvirelPrivate.Take(88).ToArray());

            // Flush pushes all writes into the stream before ToArray copies it.
            binaryWriter.Flush();

            return addressStream.ToArray();
        }
    }
}
