/*
 * Builds the post-reconstruction request: the message header, then the recon count, then each
 * ReconData record in list order.
 */
namespace ZaldaLor
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.IO;

    internal class RunPostRecon
    {
        public MessageHeader messageHeader = new MessageHeader();
        /// <summary>
        /// Written as given, not taken from reconDatas.Count, so keep the two in step.
        /// </summary>
        public Int32 numberRecons = 1;
        public ArrayList reconDatas;
        public RunPostRecon()
        {
            messageHeader.CommandName = "RunPostRecon";
            messageHeader.MessageNumber = TaskID.PostRecon;
            // 1540 is the size of one ReconData record.
            messageHeader.DataSize = 1540;
        }

        public byte[] ToByteArray()
        {
            MemoryStream addressStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(addressStream);

            binaryWriter.Write(messageHeader.ToByteArray());
            binaryWriter.Write(numberRecons);

            // reconDatas must be set, and each element must be a ReconData, or the cast in foreach
            // throws.
            foreach (ReconData reconData in reconDatas)
            {
                binaryWriter.Write(reconData.ToByteArray());
            }

            return addressStream.ToArray();
        }
    }
}
