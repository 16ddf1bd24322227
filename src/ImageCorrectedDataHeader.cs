/*
 * Holds the header fields of a corrected image dataset and provides a deep Clone. Clone starts
 * from MemberwiseClone, which copies every value field. It then replaces each array reference with
 * a separate copy, so the copy can be edited without touching the source. Null arrays stay null.
 * The char arrays, the 32×2 badDetectors grid and the scaleOffsets array are all copied this way.
 */
using System;

namespace ZaldaLor
{
    [Serializable]
    public class ImageCorrectedDataHeader
    {
        public long totalLength;
        public int type;
        public uint dataHeaderLength;
        public uint version;
        public uint objectType;
        public char[] patientId;
        public char[] studyId;
        public char[] scanSeriesId;
        public char[] imageSeriesId;
        public uint scanType;
        public char[] kernelId;
        public uint fOV;
        public float lateralOffset;
        public float verticalOffset;
        public uint scanDirection;
        public float collimatorOpening;
        public float detectorWidth;
        public float scanSpeed;
        public uint startAngle;
        public uint gantryTiltAngle;
        public uint bowtieFilter;
        public uint gridVoltage1;
        public uint gridVoltage2;
        public uint kv;
        public uint ma;
        public uint maMin;
        public uint maMax;
        public float pitch;
        public uint reconMethod;
        public float imageThickness;
        public long acquisitionStartTime;
        public long acquisitionEndTime;
        public uint arcCount;
        public float pixelSize;
        public uint airCalAge;
        public uint offsetAge;
        public uint monitorBlocked;
        public uint demotion;
        public uint dasMode;
        public uint detectorRows;
        /// <summary>
        /// Preallocated as 32 rows of 2 ints. Nothing in this class ties numberOfBadDetectors to
        /// the number of rows that are filled.
        /// </summary>
        public int[,] badDetectors = new int[32, 2];
        public int ibc;
        public int zcorrection;
        public int adaptiveFilter;
        public int deltaV;
        public int imageBlending;
        public float tableHZeroPosition;
        public int numberOfBadDetectors;
        public uint acquisitionNumber;
        public uint imageNumber;
        public uint expectedImages;
        public char[] categorization;
        public char[] clusterId;
        public float xOnPosLong;
        public float xOnPosVert;
        public float xOnPosLat;
        public float imagePosLong;
        public float imagePosVert;
        public float imagePosLat;
        public int width;
        public int level;
        public char[] customerPrivateCluster;
        public char[] customerPrivateRecon;
        public float feed;
        public int gate;
        public int injector;
        public float nominalExposureTime;
        public int maModulation;
        public int averageMa;
        public int focalSpot;
        public int nlPhantomSection;
        public int msecSinceXon;
        public int tracking;
        public int fullAcquisition;
        public int fullRecon;
        public uint startingAcqNumber;
        public uint endingAcqNumber;
        public int idr;
        public int ddr;
        public float helicalReconStartPos;
        public float helicalReconEndPos;
        public float helicalReconIncrement;
        public uint lisa;
        public uint lisaWeighting;
        public char[] dmsSerialNumber;
        public char[] xrtSerialNumber;
        public long creationTime;
        public uint vReconStartVUsed;
        public uint delayEkgDataMs;
        public uint delayEkgAlgorithm;
        public uint delayEkgDataPercent;
        public uint delayEkgSamples;
        public int phaseShift;
        public uint unused1;
        public uint previewRecon;
        public char[] systemSerialNumber;
        public char[] scannerModel;
        public int phaseSelectionMode;
        public int numberOfPhases;
        public int selectedPhase;
        public int phaseValue;
        public int mar;
        public char[] swReserved;
        public char[] PhysicsReserved;
        public uint numberOfEntries;
        public uint LengthOfEachEntry;
        /// <summary>
        /// Preallocated to 16 entries. An array assigned later replaces this one whatever its
        /// length, and Clone copies that array.
        /// </summary>
        public int[] scaleOffsets = new int[16];
        /// <summary>
        /// Each array is copied with Array.Clone. That copy is shallow, but the elements are chars
        /// or ints, so no element is shared between source and copy.
        /// </summary>
        public ImageCorrectedDataHeader Clone()
        {
            // MemberwiseClone copies numbers and times by value, but every array reference still
            // points at this instance's arrays until the lines below replace them.
            ImageCorrectedDataHeader imageheader = (ImageCorrectedDataHeader)this.MemberwiseClone();
            imageheader.patientId = CloneArray(patientId);
            imageheader.studyId = CloneArray(studyId);
            imageheader.scanSeriesId = CloneArray(scanSeriesId);
            imageheader.imageSeriesId = CloneArray(imageSeriesId);
            imageheader.kernelId = CloneArray(kernelId);
            // The rectangular array is cloned directly because CloneArray accepts only
            // one-dimensional arrays, and Array.Clone keeps the 32×2 shape.
            imageheader.badDetectors = badDetectors == null ? null : (int[,])badDetectors.Clone();
            imageheader.categorization = CloneArray(categorization);
            imageheader.clusterId = CloneArray(clusterId);
            imageheader.customerPrivateCluster = CloneArray(customerPrivateCluster);
            imageheader.customerPrivateRecon = CloneArray(customerPrivateRecon);
            imageheader.dmsSerialNumber = CloneArray(dmsSerialNumber);
            imageheader.xrtSerialNumber = CloneArray(xrtSerialNumber);
            imageheader.systemSerialNumber = CloneArray(systemSerialNumber);
            imageheader.scannerModel = CloneArray(scannerModel);
            imageheader.swReserved = CloneArray(swReserved);
            imageheader.PhysicsReserved = CloneArray(PhysicsReserved);
            imageheader.scaleOffsets = CloneArray(scaleOffsets);
            return imageheader;
            
        }

        /// <summary>
        /// Null in gives null out. Otherwise Array.Clone makes a new array of the same length with
        /// the same elements, so a 64-char patientId becomes a separate 64-char array.
        /// </summary>
        private static T[] CloneArray<T>(T[] source)
        {
            return source == null ? null : (T[])source.Clone();
        }
    }
}
