/*
 * Carries one image's header, dimensions and pixel bytes, plus its position within a series, and
 * can copy itself.
 */
namespace ZaldaLor
{
    public class NovelImageInfo
    {
        public ImageCorrectedDataHeader ImageHeader { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        public byte[] ImagePixelData { get; set; }
        public int TotalImageCount { get; set; } = 1;
        public int CurImageIndex { get; set; }


        /// <summary>
        /// Copies the header through its own Clone and duplicates the pixel array, so the copy
        /// shares no pixel buffer. Both must be non-null, since each is dereferenced.
        /// </summary>
        public NovelImageInfo Clone()
        {
            NovelImageInfo novelImageInfo = new NovelImageInfo();
            novelImageInfo.ImageHeader = ImageHeader.Clone();
            novelImageInfo.Width = Width;
            novelImageInfo.Height = Height;
            novelImageInfo.ImagePixelData = ImagePixelData.Clone() as byte[];
            novelImageInfo.TotalImageCount = TotalImageCount;
            novelImageInfo.CurImageIndex = CurImageIndex;
            return novelImageInfo;
        }
    }
}
