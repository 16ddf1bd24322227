namespace ZaldaLor
{
    internal class EvEStop
    {
        /// <summary>
        /// Not filled by any parser in this namespace.
        /// </summary>
        public int emergencyStopStatus;
        public int ackRequired;
        public string unused;
    }
}
