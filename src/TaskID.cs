/*
 * Lists the uint codes that the command classes put in MessageHeader.MessageNumber. Some codes are
 * shared: RunSetLasers, RunTbMvHz and RunTbMvVt all send Movable.
 */
namespace ZaldaLor
{
    /// <summary>
    /// 消息ID，由MessageHeader中的MessageNumber来定义，用来识别Task。
    /// </summary>
    internal class TaskID
    {
        public const uint KeepAlive = 0;
        public const uint QueryHw = 1;
        public const uint ScGetObject = 2;
        /// <summary>
        /// The values jump from 2 to 10; codes 3 through 9 are not defined here.
        /// </summary>
        public const uint Scan = 10;
        public const uint EvImagesReadyAck = 11;
        public const uint EvTopoAccepted = 12;
        public const uint Movable = 13;
        public const uint PostRecon = 14;
        public const uint EvTblZero = 15;
        public const uint Warmup = 16;
        public const uint StartWarmup = 17;
        public const uint TermWarmup = 18;
        public const uint EvHeatStorage = 19;
        public const uint EvEmergencyAck = 20;
        public const uint RunRot = 21;
        public const uint AirCalibration = 22;
    }
}
