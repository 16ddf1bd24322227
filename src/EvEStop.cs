namespace ZaldaLor
{
    internal class EvEStop
    {
        /// <summary>
        /// InitTask fills these from the EvEStop message.
        /// </summary>
        public int emergencyStopStatus;
        public int ackRequired;
        public string unused;
    }
}
