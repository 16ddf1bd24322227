/*
 * Holds heat-storage readings with a header preset by the constructor to the EvHeatStorage name
 * and number and a 268-byte data size. The readings stay at their defaults until assigned.
 */
using System;

namespace ZaldaLor
{
    public class EvHeatStorage
    {
        public int anodeHeatStorageRaw;
        public int anodeHeatStorageScaled;
        public UInt32 timeToCold;
        public string unused;
        
        public MessageHeader Header = new MessageHeader();

        public EvHeatStorage()
        {
            this.Header.CommandName = "EvHeatStorage";
            this.Header.DataSize = 268;
            this.Header.MessageNumber = TaskID.EvHeatStorage;
        }
    }
}
