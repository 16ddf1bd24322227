/*
 * Builds the images-ready acknowledgement. The constructor presets the header for a 4-byte
 * payload, and ToByteArray writes the header bytes followed by the sendImages int.
 */
using System.IO;
using System.Linq;

namespace ZaldaLor
{
    internal class EvImagesReadyAck
    {
        public int sendImages;

        public EvImagesReadyAck()
        {
            this.Header.CommandName = "EvImagesReadyAck";
            this.Header.DataSize = 4;
            this.Header.MessageNumber = TaskID.EvImagesReadyAck;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so Header already exists when the
        /// constructor sets it.
        /// </summary>
        public MessageHeader Header = new MessageHeader();

        public byte[] ToByteArray()
        {
            MemoryStream fs = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(this.Header.ToByteArray());
            bw.Write(sendImages);
            bw.Flush();
            return fs.ToArray();
        }
    }
}
