using System.Drawing.Imaging;

namespace tons
{
    /// <summary>
    /// The module's resolution and colour format, as clsCommSet.GetResolution reads them. Width and
    /// Height stay 0 until then; the colour pair starts as black-and-white.
    /// </summary>
    public class clsResolutionset
    {
        public int Width;
        public int Height;
        public enumColorMode myColorMode = enumColorMode.CM_BlackWhite;
        public PixelFormat myPixelFormat = PixelFormat.Format1bppIndexed;
        public bool bSystemByteInLittleEndian;
    }
}
