/*
 * Collects independent helpers for a desktop program: shortening paths against the application
 * folder, writing files and loading images, searching the WPF visual tree, and packing colours
 * between 8-bit RRRGGGBB, 16-bit 5-6-5 and full colours. It also packs one-bit monochrome images,
 * draws text with GDI+, computes CRC-16 and CRC-32, masks or translates byte ranges, and dumps
 * bytes as binary, hex, decimal or C and Python array text. Most methods only transform their
 * arguments and can be called in any order. Convert3ByteToByte and GetPaletteValue produce the
 * RRRGGGBB layout that ConvertByteToColor unpacks, and ConvertColor24ToColor16 produces the 5-6-5
 * layout that ConvertUint16ToColor reads. The only shared state is the CRC-32 lookup table, which
 * is built on the first fGetCRC32 call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reflection;
using Size = System.Drawing.Size;
using FontStyle = System.Drawing.FontStyle;


using WinAPI;

namespace tons
{
    /// <summary>
    /// Its only mutable static field is crc32_Table, which fGetCRC32 fills on first use.
    /// </summary>
    public static class exTools
    {
        /// <summary>
        /// Masks that Bit3ToByte ORs together: 192 covers bits 7-6, 56 covers bits 5-3 and 7 covers
        /// bits 2-0, so all three add up to 255.
        /// </summary>
        const byte ll = 192;
        const byte mm = 56;
        const byte ss = 7;
        public static string ShortPathCheck(string path, string TheLeadingString = null)
        {
            // A null leading string means the application folder. With a leading string of
            // C:\app\, the path C:\app\data\x.bin becomes #data\x.bin and other paths pass through
            // unchanged. StartsWith is called without a StringComparison, so the test is
            // case-sensitive.
            if (TheLeadingString == null)
                TheLeadingString = AppContext.BaseDirectory;
            return (path.StartsWith(TheLeadingString)
                ? "#" + path.Substring(TheLeadingString.Length)
                : path);
        }
        public static string ShortPathGet(string path, string TheLeadingString = null)
        {
            if (TheLeadingString == null)
                TheLeadingString = AppContext.BaseDirectory;
            // Inverse of ShortPathCheck: only a leading '#' is replaced by the leading string, so
            // #data\x.bin with C:\app\ gives back C:\app\data\x.bin. An empty path throws at
            // path[0].
            if (path[0] != '#')
                return path;
            return TheLeadingString + path.Substring(1);
        }
        public static bool WriteBinary(string fname, byte[] data, out Exception ex)
        {
            ex = null;
            try
            {

                // A ':' in the second character is read as a drive path. Anything else, UNC paths
                // included, is resolved against the application folder, and names shorter than 2
                // characters throw. An existing file is truncated first.
                FileStream fs = (fname[1] == ':') ? File.Create(fname) : File.Create(AppContext.BaseDirectory + fname);
                // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix,
                // so the file holds exactly data.
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(data);
                bw.Close();
                fs.Close();
                return true;
            }
            catch (Exception x)
            {
                // Any failure, including a null data array or a name shorter than two characters,
                // is handed back through ex with a false result instead of being thrown.
                ex = x;
            }
            return false;
        }
        //$$: 中文轉為BIG5
        public static string ConvertUTF8toBIG5(string strInput)
        {
            // Encodes to UTF-16, converts those bytes to Encoding.Default and decodes them with
            // that same encoding. Characters the default encoding cannot represent come back as
            // its replacement character.
            byte[] bofUnicode = Encoding.Unicode.GetBytes(strInput);
            byte[] bofBig5 = Encoding.Convert(Encoding.Unicode, Encoding.Default, bofUnicode);
            return Encoding.Default.GetString(bofBig5);
        }
        public static BitmapImage LoadBitmapImage(string fname)
        {
            // Same path rule as WriteBinary: a ':' as the second character means a drive path, and
            // anything else is relative to the application folder. A missing file gives null
            // rather than an exception.
            String fileName = (fname[1] == ':') ? fname : AppContext.BaseDirectory + fname;
            if (!File.Exists(fileName))
                return null;
            BitmapImage BMI = new BitmapImage();
            BMI.BeginInit();
            BMI.UriSource = new Uri(fileName);
            BMI.EndInit();
            return BMI;
        }
        public static IEnumerable<T> FindAllControls<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Walks the visual tree depth first and lazily, yielding each child before its own
            // descendants. For a panel holding a border that holds a button,
            // FindAllControls<FrameworkElement> yields the border, then the button. A null root
            // yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i <= System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj) - 1; i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion depth equals the depth of the visual tree, and each level adds one
                    // nested iterator that every deeper item passes through.
                    foreach (T childOfChild in FindAllControls<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        //$$找到曾指定名稱Control
        public static T GetControlByName<T>(IEnumerable<T> lst, string name)
        {
            // Each item is cast with as FrameworkElement, so every item must be one: for any other
            // T the cast is null and the Name access throws. The first exact, case-sensitive match
            // wins, and no match returns default(T), which is null for reference types.
            foreach (T td in lst)
            {
                if ((td as FrameworkElement).Name == name)
                {
                    return td;
                }
            }
            return default(T);
        }
        //
        public static byte Bit3ToByte(byte v)
        {
            // Spreads a 3-bit level over a whole byte by setting one bit group per input bit: 7
            // gives 192|56|7 = 255, 4 gives 192, 3 gives 63 and 1 gives 7. The steps are uneven,
            // so this is not a linear scale.
            byte rValue = 0;
            if ((v & 4) != 0)
                rValue |= ll;
            if ((v & 2) != 0)
                rValue |= mm;
            if ((v & 1) != 0)
                rValue |= ss;
            return rValue;
        }
        public static byte Bit2ToByte(byte v)
        {
            // Scales a 2-bit level linearly: 0, 1, 2 and 3 become 0, 85, 170 and 255. Higher bits
            // of v are masked off.
            return Convert.ToByte((v & 3) * 0xff / 3);
        }
        public static byte Convert3ByteToByte(byte r, byte g, byte b)
        {
            // Integer division truncates, so only 255 reaches the top level: for r = 128,
            // 128*7/255 = 3, and for b = 128, 128*3/255 = 1.
            r = Convert.ToByte(r * 7 / 255);     // 3
            g = Convert.ToByte(g * 7 / 255);     // 3
            b = Convert.ToByte(b * 3 / 255);     // 2
            // Packs the levels as RRRGGGBB: (128,128,128) gives 3<<5 | 3<<2 | 1 = 109, and
            // (255,255,255) gives 255.
            return Convert.ToByte((r << 5) | (g << 2) | b);
        }
        public static Color ConvertByteToColor(byte r, byte g, byte b)
        {
            // Each argument is a 2-bit level, not a full channel value. Only its low two bits are
            // used, so (3,1,0) gives opaque (255,85,0).
            r = Bit2ToByte(r);
            g = Bit2ToByte(g);
            b = Bit2ToByte(b);
            return Color.FromArgb(0xff, r, g, b);
        }
        public static Color ConvertByteToColor(byte v)
        {
            // Unpacks the RRRGGGBB layout built by Convert3ByteToByte, but red and green go
            // through Bit3ToByte, so values do not return to their input. For example, 109 splits
            // into 3, 3 and 1 and becomes opaque (63,63,85).
            byte r = Bit3ToByte((byte)((v & '\xe0') >> 5));
            int g = Bit3ToByte((byte)((v & '\x1c') >> 2));
            int b = Bit2ToByte((byte)(v & '\x03'));
            return Color.FromArgb(r, g, b);
        }
        public static Color ConvertUint16ToColor(ushort v)
        {
            // Reads RGB 5-6-5 and stretches each field to 0..255, so 0xF800 gives (255,0,0) and
            // 0x07E0 gives (0,255,0). The >> operator binds tighter than &, so each field is
            // shifted down before it is masked.
            int r = (v >> 11 & 0x1f) * 0xff / 0x1f;
            int g = (v >> 5 & 0x3f) * 0xff / 0x3f;
            int b = (v & 0x1f) * 0xff / 0x1f;
            return Color.FromArgb(r, g, b);
        }
        public static ushort ConvertColor24ToColor16(uint v)
        {
            var vb = ExtTools.Get4bytes(v);
            // Keeps the top 5, 6 and 5 bits of elements 2, 1 and 0 of the Get4bytes result as red,
            // green and blue, packed as 5-6-5. Elements 255, 255 and 255 give 0xFFFF, and the
            // dropped low bits are lost.
            int r = vb[2] >> 3;
            int g = vb[1] >> 2;
            int b = vb[0] >> 3;
            return (ushort)((r << 11) | (g << 5) | b);
        }
        public static Color ConvertUint24ToColor(uint v)
        {
            var vb = ExtTools.Get4bytes(v);
            // Uses the same element order as ConvertColor24ToColor16, element 2 as red and element
            // 0 as blue, at full precision and with opaque alpha.
            int r = vb[2];
            int g = vb[1];
            int b = vb[0];
            return Color.FromArgb(r, g, b);
        }
        //
        public static void ExpandBit2Byte(ref byte[] src, int offset, ref byte[] target, int offset2, int len, byte ValFor0, byte ValFor1)
        {
            for (int i = 0; i < len; i++)
            {
                // Bits are read most significant first: bit i sits in byte offset + i/8 at
                // position 7 - i%8, and each bit becomes one whole target byte. A source byte 0xA0
                // with len 4 writes ValFor1, ValFor0, ValFor1, ValFor0. src needs offset +
                // ceil(len/8) bytes and target needs offset2 + len bytes.
                target[i + offset2] = ((src[offset + (i / 8)] & (0x01 << (7 - (i % 8)))) == 0) ? ValFor0 : ValFor1;
            }
        }
        public static void ConvertToBW(ref byte[] src, int offset, ref byte[] target, int offset2, int len, byte CriteriaVal, byte ValFor0, byte ValFor1)
        {
            int gray;
            for (int i = 0; i < len; i++)
            {
                // Each pixel is 4 source bytes: the first is skipped and the next three are
                // weighted 30, 59 and 11 percent. Bytes (x,200,100,50) give (6000+5900+550)/100 =
                // 124, which becomes ValFor1 whenever CriteriaVal is at most 124, because the test
                // is inclusive.
                gray = (src[offset + (i * 4) + 1] * 30 + src[offset + (i * 4) + 2] * 59 + src[offset + (i * 4) + 3] * 11) / 100;
                target[i + offset2] = (gray >= CriteriaVal) ? ValFor1 : ValFor0;
            }
        }
        //
        public static string GetAssemblyVersion(string path = "")
        {
            string tValue = string.Empty;
            try
            {
                // An empty path reads this library's own assembly. A null path throws on Length
                // inside the try, so it also gives the error text. Callers always get a string and
                // must compare it with the error text to detect failure.
                if (path.Length == 0)
                {
                    tValue = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                else
                {
                    tValue = System.Reflection.Assembly.LoadFile(path).GetName().Version.ToString();
                }
            }
            catch (Exception)
            {
                tValue = "Error : Can not get Version info";
            }
            return tValue;
        }
        public static Bitmap ConvertBitmapFormat(this Bitmap src, PixelFormat targetFormat)
        {
            // Works on a copy, so locking and disposing never touch src. src stays owned by the
            // caller, as does the returned bitmap.
            Bitmap bmpTarget = new Bitmap(src);
            Rectangle rectTarget = new Rectangle(
                        0, 0, bmpTarget.Width, bmpTarget.Height);
            Bitmap targetImage = new Bitmap(bmpTarget.Width, bmpTarget.Height, targetFormat);
            // Locking with targetFormat instead of the copy's own format makes GDI+ hand out
            // pixels already converted. Both locked buffers therefore share format, size and
            // stride.
            BitmapData bmpConv32bppData = bmpTarget.LockBits(rectTarget, ImageLockMode.ReadOnly, targetFormat);
            BitmapData targetData = targetImage.LockBits(rectTarget, ImageLockMode.WriteOnly, targetFormat);
            // Kernel.CopyMemory receives the target buffer, the source buffer and Stride * Height
            // bytes, one whole locked image. The target buffer matches that size because both
            // buffers share format and size.
            Kernel.CopyMemory(targetData.Scan0, bmpConv32bppData.Scan0, bmpConv32bppData.Stride * bmpConv32bppData.Height);
            bmpTarget.UnlockBits(bmpConv32bppData);
            targetImage.UnlockBits(targetData);
            bmpTarget.Dispose();
            return (targetImage);
        }
        public static Bitmap RotateImage(Image img, RotateFlipType way = RotateFlipType.RotateNoneFlipY)
        {
            // The cast throws for an Image that is not a Bitmap. The flip happens in place and the
            // same object is returned, not a copy; the default mirrors the image top to bottom.
            Bitmap bmp = (Bitmap)img;
            bmp.RotateFlip(way);
            return bmp;
        }
        public static void RotateImage(ref Bitmap img, RotateFlipType way = RotateFlipType.RotateNoneFlipY)
        {
            // In-place form of the overload above; ref only lets callers pass their variable,
            // which is never reassigned.
            img.RotateFlip(way);
        }
        //検討: Image to Bit array
        //基本上，Bitmap裡的 array是左到右，上到下的(bitmap逆向倒)，組合 byte的 array．：
        public static byte[] ConvertByteToBit(byte[] byteData, int offset, int ColWidth, int RowHeight)
        {
            // Row length in packed bytes, rounded up: ColWidth 10 needs 2 bytes per row, and the 6
            // unused low bits of each row's last byte stay 0.
            int AddColumnBytes = ColWidth / 8;
            AddColumnBytes += ((ColWidth % 8) != 0 ? 1 : 0);
            byte[] bitData = new byte[AddColumnBytes * RowHeight];
            int x, y;
            int j, ByteInBit, BitInBit;
            int n;
            byte b;
            for (y = 0; y < RowHeight; y++)
            {
                for (x = 0; x < ColWidth; x++)
                {
                    j = x;
                    if ((y >= 0) && (y < RowHeight) && (j >= 0) && (j < ColWidth))
                    {
                        ByteInBit = x / 8;
                        BitInBit = 7 - (x % 8);
                        n = (y * AddColumnBytes) + ByteInBit;
                        //add bit to row image byte
                        b = (byte)((byteData[offset + (y * ColWidth + j)] > 0) ? 1 : 0);
                        // The source has one byte per pixel in rows of exactly ColWidth bytes with
                        // no padding, and any nonzero value counts as a set pixel. Pixel x = 9
                        // lands in byte 1 of its row at bit 7 - 1 = 6, so bits fill most
                        // significant first.
                        bitData[n] |= (byte)(b << BitInBit);
                    }
                }
            }
            return bitData;
        }
        /// <summary>
        /// The length in bytes of one BMP pixel row, padded to a multiple of 4: width 99 gives 100
        /// at 8 bits per pixel, 200 at 16, 300 at 24 and 16 at 1.
        /// </summary>
        public static int fGetBmpRowBytes(int width, int bitsPerPixel)
        {
            return (width * bitsPerPixel + 31) / 32 * 4;
        }
        //
        public static byte[] GetByteArrayFromImage(this Bitmap img, ImageFormat fmt)
        {
            // A null bitmap gives null. Otherwise the result is the whole encoded file in fmt,
            // headers included, as Save writes it.
            if (img == null)
                return null;
            MemoryStream stream = new MemoryStream();
            img.Save(stream, fmt);
            return stream.ToArray();
        }
        public static Image GetImageFromBytes(byte[] imgDataArray, bool bROM = true, RotateFlipType way = RotateFlipType.RotateNoneFlipY)
        {
            // The stream is left open because Image.FromStream needs it for the image's lifetime.
            // With bROM true, the default, the image is flipped top to bottom in place before it
            // is returned.
            Image img = Image.FromStream(new MemoryStream(imgDataArray));
            if (bROM)
                img.RotateFlip(way);
            return img;
        }
        public static byte[] GetPaletteValue(ref ColorPalette x)
        {
            int i;
            Color clr;
            byte[] rData = new byte[256];

            for (i = 0; i < 256; i++)
            {
                // Needs at least 256 palette entries; a smaller palette throws. Each entry keeps
                // the top 3 bits of red, 3 of green and 2 of blue as RRRGGGBB, so (255,128,64)
                // gives 0xE0 | 0x10 | 0x01 = 0xF1. Truncating bits differs from
                // Convert3ByteToByte: here green 128 becomes level 4, while Convert3ByteToByte
                // gives level 3.
                clr = x.Entries[i];
                rData[i] = (byte)(clr.R & 0xE0);
                rData[i] |= (byte)((clr.G & 0xE0) >> 3);
                rData[i] |= (byte)((clr.B & 0xC0) >> 6);
            }
            return rData;
        }
        public static Size GetTextImageSize(string sImageText, string fntName = "Georgia", FontStyle fntStyle = FontStyle.Regular, int fntSize = 20)
        {
            //$$ - Size
            using Bitmap bm = new Bitmap(1, 1);
            Size size = new Size();
            using Font f = new Font(fntName, fntSize, fntStyle, GraphicsUnit.Pixel);
            using Graphics newGraphic = Graphics.FromImage(bm);
            // The 1x1 bitmap only supplies a Graphics for measuring, and the font size is in
            // pixels. The measured width and height are truncated to whole pixels, so a width of
            // 20.7 gives 20.
            size.Width = (int)newGraphic.MeasureString(sImageText, f).Width;
            size.Height = (int)newGraphic.MeasureString(sImageText, f).Height;
            return size;
        }
        public static Bitmap CreateImageFromText(Size bmpSize, string sImageText, Color forecolor, Color backcolor, string fntName = "Georgia", FontStyle fntStyle = FontStyle.Regular, int fntSize = 20, bool bMultiline = false)
        {
            using Font f = new Font(fntName, fntSize, fntStyle, GraphicsUnit.Pixel);
            using SolidBrush brush = new SolidBrush(forecolor);
            // The caller owns and must dispose the returned bitmap. The font, brush and Graphics
            // are disposed when the method returns.
            Bitmap bmp = new Bitmap(bmpSize.Width, bmpSize.Height, PixelFormat.Format32bppRgb);

            using Graphics newGraphic = Graphics.FromImage(bmp);
            newGraphic.Clear(backcolor);
            newGraphic.SmoothingMode = SmoothingMode.HighQuality;
            newGraphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // Multiline wraps the text inside a rectangle the size of the bitmap. Otherwise the
            // text is drawn from the top-left corner without wrapping, and anything past the edges
            // is cut off.
            if (bMultiline)
                newGraphic.DrawString(sImageText, f, brush, new Rectangle(0, 0, bmpSize.Width, bmpSize.Height));
            else
                newGraphic.DrawString(sImageText, f, brush, 0, 0);
            newGraphic.Flush();
            return (bmp);
        }
        public static void DrawTextImage(Bitmap drawBmp, int x, int y, string sImageText, Color forecolor, Color backcolor, string fntName = "Georgia", FontStyle fntStyle = FontStyle.Regular, int fntSize = 20)
        {
            using Font f = new Font(fntName, fntSize, fntStyle, GraphicsUnit.Pixel);
            using SolidBrush brush = new SolidBrush(forecolor);
            using Graphics newGraphic = Graphics.FromImage(drawBmp);
            // Draws onto the caller's bitmap without clearing it first. SingleBitPerPixelGridFit
            // leaves glyph pixels unsmoothed, unlike the antialiased text of CreateImageFromText.
            newGraphic.SmoothingMode = SmoothingMode.HighQuality;
            newGraphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            newGraphic.DrawString(sImageText, f, brush, x, y);
            newGraphic.Flush();
        }
        //$$: 倒數吿示 ms => infinite error due to overflow
        public static void CountDown(int iMin, int iSec)
        {
            ManualResetEvent Handle = new ManualResetEvent(false);
            // Blocks the calling thread for the whole span: the event is never set, so WaitOne
            // always runs to its timeout. 1 min 30 s gives (60+30)*1000 = 90000 ms, and a total of
            // zero or less returns at once.
            int iTotalMs = (iMin * 60 + iSec) * 1000;
            Thread.Sleep(0);
            if (iTotalMs > 0)
                Handle.WaitOne(iTotalMs);
        }

        //CRC Calculation
        static uint[] crc32_Table; //CRC32 used;
        static void _fGenerateCRC32Table()
        {
            // Builds the reflected table for 0xEDB88320, the bit-reversed form of the standard
            // CRC-32 polynomial 0x04C11DB7. crc32_Table must already be allocated, which InitCRC32
            // does before calling this.
            uint dwPolynomial = 0xEDB88320u;

            for (int i = 0; i < 256; i++)
            {
                uint dwCrc = (uint)i;
                for (int j = 8; j > 0; j--)
                {
                    if ((dwCrc & 1) > 0)
                        dwCrc = (dwCrc >> 1) ^ dwPolynomial;
                    else
                        dwCrc >>= 1;
                }
                crc32_Table[i] = dwCrc;
            }
        }
        //
        public static ushort fGetCRC16(ref byte[] data, int posStart)
        {
            // Passes data.Length as the third argument, which the overload below treats as an end
            // index, so this covers posStart up to the end of the array.
            return fGetCRC16(ref data, posStart, data.Length);
        }
        public static ushort fGetCRC16(ref byte[] data, int posStart, int length)
        {
            char LSB;
            // A start value of 0xFFFF, the reflected polynomial 0xA001 and no final XOR make up
            // the CRC-16/MODBUS parameter set. The ASCII bytes of "123456789" give 0x4B37.
            ushort CrcValue = 0xffff;

            // length is an exclusive end index, not a count: posStart 2 with length 5 covers bytes
            // 2, 3 and 4. This differs from fGetCRC32, whose len is a count from posStart.
            for (int i = posStart; i < length; i++)
            {
                CrcValue ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    LSB = (char)(CrcValue & 1);
                    CrcValue = (ushort)((CrcValue >> 1) & 0x7fff);
                    if (LSB == 1)
                        CrcValue ^= 0xa001;
                }
            }
            return CrcValue;
        }
        public static uint fGetCRC32(ref byte[] buf, int posStart, int len)
        {
            // Builds the lookup table on the first call.
            if (crc32_Table == null)
                InitCRC32();
            // A start value and final XOR of 0xFFFFFFFF with the reflected table give the common
            // CRC-32 used by zip and Ethernet. The ASCII bytes of "123456789" give 0xCBF43926.
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < len; i++)
            {
                crc = ((crc >> 8) & 0x00FFFFFF) ^ crc32_Table[(int)(crc ^ buf[posStart + i]) & 0xFF];
            }
            return (crc ^ 0xFFFFFFFF);
        }
        private static void InitCRC32()
        {
            if (crc32_Table == null)
            {
                // The array is allocated before _fGenerateCRC32Table runs because the generator
                // writes into it.
                crc32_Table = new uint[256];
                _fGenerateCRC32Table();
            }
        }
        //
        private static int getHexVal(char hex)
        {
            int val = hex;
            // Maps '0'-'9' (below 58) by subtracting 48, 'A'-'F' (below 97) by subtracting 55 and
            // 'a'-'f' by subtracting 87, so 'B' and 'b' both give 11. Nothing is validated here;
            // fGetBinaryFromHex runs fCheckNumberFormat first.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        private static int getHexVal(byte hex)
        {
            int val = hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
        public static void fXCHG(ref byte[] data, ref byte[] table, int offset = 0, int cnt = -1)
        {
            int cnt1 = 0;
            // cnt = -1 means from offset to the end. Otherwise the end is offset + cnt, clipped to
            // data.Length, so Length 10, offset 4 and cnt 10 cover indexes 4 to 9. fXOR, fAND and
            // fOR compute the range the same way.
            if (cnt == -1)
                cnt1 = data.Length;
            else
            {
                if ((cnt + offset) > data.Length)
                    cnt1 = data.Length;
                else
                    cnt1 = cnt + offset;
            }
            for (int i = offset; i < cnt1; i++)
            {
                // Byte substitution: each byte is used as an index into table, so table needs an
                // entry for every value present, and 256 entries cover all of them.
                data[i] = table[data[i]];
            }
        }
        public static void fXOR(ref byte[] data, int offset = 0, int cnt = -1, byte val = 0xff)
        {
            int cnt1 = 0;
            if (cnt == -1)
                cnt1 = data.Length;
            else
            {
                if ((cnt + offset) > data.Length)
                    cnt1 = data.Length;
                else
                    cnt1 = cnt + offset;
            }
            for (int i = offset; i < cnt1; i++)
            {
                // The default val 0xff inverts every byte, and applying the same val twice
                // restores the data.
                data[i] ^= val;
            }
        }
        public static void fAND(ref byte[] data, int offset = 0, int cnt = -1, byte val = 0xff)
        {
            int cnt1 = 0;
            if (cnt == -1)
                cnt1 = data.Length;
            else
            {
                if ((cnt + offset) > data.Length)
                    cnt1 = data.Length;
                else
                    cnt1 = cnt + offset;
            }
            for (int i = offset; i < cnt1; i++)
            {
                // With the default val 0xff the bytes stay unchanged; only a smaller mask clears
                // bits.
                data[i] &= val;
            }
        }
        public static void fOR(ref byte[] data, int offset = 0, int cnt = -1, byte val = 0x00)
        {
            int cnt1 = 0;
            if (cnt == -1)
                cnt1 = data.Length;
            else
            {
                if ((cnt + offset) > data.Length)
                    cnt1 = data.Length;
                else
                    cnt1 = cnt + offset;
            }
            for (int i = offset; i < cnt1; i++)
            {
                // The default val 0 leaves the bytes unchanged.
                data[i] |= val;
            }
        }
        //--
        public enum enumNumberCheckFormat
        {
            ncfNumberInDecimal = 1, ncfNumberInHex = 2
        }
        public static bool fCheckNumberFormat(string hex, enumNumberCheckFormat nmf = enumNumberCheckFormat.ncfNumberInDecimal)
        {
            int i;
            // Accepts only digits, plus A-F and a-f in hex mode; signs, spaces and prefixes fail.
            // An empty string passes because the loop never runs.
            for (i = 0; i < hex.Length; i++)
            {
                if ((hex[i] < '0') || (hex[i] > '9'))
                {
                    if (nmf == enumNumberCheckFormat.ncfNumberInHex)
                    {
                        if (((hex[i] < 'A') || (hex[i] > 'F')) &&
                            ((hex[i] < 'a') || (hex[i] > 'f')))
                            return false;
                    }
                    else
                        return false;
                }
            }
            return true;
        }
        public static byte[] fGetBinaryFromHex(this string hex)
        {
            // Only a "0x" or "0X" prefix is removed, so "0x0012" gives the two bytes 00 12.
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);
            // Invalid text gives a one-byte array holding 0 instead of an error.
            if (!fCheckNumberFormat(hex, enumNumberCheckFormat.ncfNumberInHex))
                return new byte[1];
            // Odd lengths get a leading zero, so "ABC" becomes "0ABC" and then {0x0A, 0xBC}. An
            // empty string, or "0x" alone, gives an empty array.
            if (hex.Length % 2 == 1)
                hex = "0" + hex;
            // After the check every character is ASCII, so the byte count equals hex.Length and
            // the array gets one byte per digit pair.
            byte[] result = new byte[Encoding.ASCII.GetBytes(hex).Length >> 1];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)((getHexVal(hex[i << 1]) << 4) + (getHexVal(hex[(i << 1) + 1])));
            }
            return result;
        }
        public static string fGetBin01String(byte[] data, int startIdx = 0, int len = 0, int lineBytes = 0)
        {
            int i = 0, lineCount = 0;
            string rString = string.Empty;
            if (data != null)
            {
                foreach (byte b1 in data)
                {
                    Thread.Sleep(0);
                    lineCount++;
                    i++;
                    // i counts bytes seen, so i > startIdx starts the output at index startIdx,
                    // and len 0 means to the end. {5, 255} with startIdx 1 gives "11111111 ", with
                    // each byte written as 8 digits and a trailing space.
                    if (i > startIdx)
                    {
                        rString += Convert.ToString(b1, 2).PadLeft(8, '0');
                        rString += ' ';
                    }
                    if ((len != 0) && ((i - startIdx) == len))
                        break;
                }
            }
            return rString;
        }
        public static string fGetHexFromBinary(this byte[] data, int startIdx = 0, int len = 0, int lineBytes = 0, bool bWithH = false)
        {
            int i = 0, lineCount = 0;
            string rString = string.Empty;
            if (data != null)
            {
                foreach (byte b1 in data)
                {
                    Thread.Sleep(0);
                    lineCount++;
                    i++;
                    if (i > startIdx)
                    {
                        // Two uppercase hex digits per byte, with no separator unless bWithH
                        // appends "H " to each: {0x0A, 0xFF} gives "0AFF" or "0AH FFH ". Start and
                        // length rules match fGetBin01String.
                        rString += b1.ToString("X02");
                        if (bWithH)
                            rString += "H ";
                    }
                    if ((len != 0) && ((i - startIdx) == len))
                        break;
                }
            }
            return rString;
        }
        public static string fGetDecString(byte[] data, int startIdx = 0, int len = 0, int lineBytes = 0)
        {
            int i = 0, lineCount = 0;
            string rString = string.Empty;
            if (data != null)
            {
                foreach (byte b1 in data)
                {
                    Thread.Sleep(0);
                    lineCount++;
                    i++;
                    if (i > startIdx)
                    {
                        // Each byte is written as three decimal digits and a space, so 5 gives
                        // "005 ".
                        rString += b1.ToString("D3");
                        rString += ' ';
                    }
                    if ((len != 0) && ((i - startIdx) == len))
                        break;
                }
            }
            return rString;
        }
        public static string fGetCArrayString(byte[] data, int startIdx = 0, int lineBytes = 16)
        {
            int lineCount = 0;
            // The header count is data.Length - startIdx. {0x01, 0xAB} gives " Matrix[2] =
            // {\r\n0x01,0xAB } ", with all values on one line after the header.
            string rString = " Matrix[" + (data.Length - startIdx).ToString() + "] = {\r\n";
            for (int i = startIdx; i < data.Length; i++)
            {
                Thread.Sleep(0);
                lineCount++;
                rString += "0x";
                rString += data[i].ToString("X02");
                if (i < data.Length - 1)
                    rString += ",";
            }
            rString += " } ";
            return rString;
        }
        public static string fGetPython1ArrayString(byte[] data, int startIdx = 0, int lineBytes = 16)
        {
            int lineCount = 0;
            string rString = "Matrix" + "  = [ \r\n";
            for (int i = startIdx; i < data.Length; i++)
            {
                Thread.Sleep(0);
                lineCount++;
                // Each byte becomes a quoted escape such as '\xAB', so the text reads as a Python
                // list of one-character strings: {0x01, 0xAB} gives Matrix  = [
                // \r\n'\x01','\xAB'\r\n].
                rString += '\'' + "\\x";
                rString += data[i].ToString("X02");
                rString += '\'';
                if (i < data.Length - 1)
                    rString += ",";
            }
            rString += "\r\n]";
            return rString;
        }
        public static string fGetPython2ArrayString(byte[] data, int startIdx = 0, int lineBytes = 16)
        {
            int lineCount = 0;
            string rString = "Matrix" + "  = bytes([\r\n";
            for (int i = startIdx; i < data.Length; i++)
            {
                Thread.Sleep(0);
                lineCount++;
                // Uses the same values as fGetCArrayString inside bytes([...]): {0x01, 0xAB} gives
                // Matrix  = bytes([\r\n0x01,0xAB\r\n]).
                rString += "0x";
                rString += data[i].ToString("X02");
                if (i < data.Length - 1)
                    rString += ",";
            }
            rString += "\r\n])";
            return rString;
        }
        public static string fBinToUnicodeString(byte[] bc)
        {
            int iPos;
            byte[] c1 = new byte[bc.Length * 2 + 2];
            iPos = 0;
            for (int i = 0; i < bc.Length; i++)
            {
                Thread.Sleep(0);
                // Input stops at the first CR LF pair, and neither of its bytes is copied.
                if ((bc[i] == 0x0d) && (i + 1 < bc.Length) && (bc[i + 1] == 0x0a))   // /r/n patch
                    break;
                if (i + 1 == bc.Length)
                {
                    c1[iPos++] = bc[i];
                    c1[iPos++] = 0;
                    break;
                }
                // A byte below 128 followed by a nonzero byte fills one two-byte slot, with zero
                // as the second byte. Any other byte is copied together with the byte after it,
                // and i++ consumes both. A lone final byte also gets a zero second byte.
                // BigEndianUnicode then reads each slot's first byte as the high byte.
                if ((bc[i] < 128) && (bc[i + 1] != 0))
                {
                    c1[iPos++] = bc[i];
                    c1[iPos++] = 0;
                }
                else
                {
                    c1[iPos++] = bc[i++];
                    c1[iPos++] = bc[i];
                }
            }
            // c1 has room for two bytes per input byte plus the final U+0000, and every byte not
            // written stays zero. The result therefore ends in U+0000 characters, at least one.
            c1[iPos++] = 0;
            c1[iPos] = 0;
            return Encoding.BigEndianUnicode.GetString(c1);
        }

        public static List<string> fSplitContentToStrings(string content)
        {
            List<string> rList = new List<string>();
            string rString;
            int idx, from = 0;
            do
            {
                Thread.Sleep(0);
                // The search starts one past from, so each piece after the first begins with the
                // '\r' that ended the previous one: "ab\rcd" gives "ab" and "\rcd". A '\r' at
                // index 0 is not a split point, and in CR LF text the '\n' stays at the start of
                // the next piece.
                idx = content.IndexOf('\r', Math.Min(from + 1, content.Length));
                if (idx > 0)
                    rString = content.Substring(from, idx - from);
                else
                    rString = content.Substring(from);
                // Empty pieces are dropped, so an empty string gives an empty list.
                if (rString.Length > 0)
                    rList.Add(rString);
                from = idx;
            } while (idx != -1);
            return rList;
        }
        public static string fRemoveSpace(string data)
        {
            int idx;
            while (true)
            {
                Thread.Sleep(0);
                // Only U+0020 is removed; tabs and other white space stay.
                idx = data.IndexOf(' ');        // remove space
                if (idx < 0)
                    break;      // no match
                data = data.Substring(0, idx) + data.Substring(idx + 1);
            }
            return data;
        }
        public static byte[] fConvert4bytes(int data)
        {
            byte[] b1 = new byte[4];
            int data1 = data;
            for (int i = 0; i < 4; i++)
            {
                // Little-endian: 0x12345678 gives {0x78, 0x56, 0x34, 0x12}, and -1 gives four 0xFF
                // bytes, since only the low 32 bits are taken.
                b1[i] = (byte)(data1 & 0xff);
                data1 >>= 8;
            }
            return b1;
        }
        public static void fConvert4bytes(int data, ref byte[] bytedata, int offset)
        {
            int data1 = data;
            for (int i = 0; i < 4; i++)
            {
                Thread.Sleep(0);
                // Writes the same four bytes at offset to offset + 3, which must fit inside
                // bytedata.
                bytedata[i + offset] = (byte)(data1 & 0xff);
                data1 >>= 8;
            }
        }
        //不支持 binary transfer
        public static ulong fGetBEValueFromBytes(this byte[] buf, int pos, int len)
        {
            ulong val = 0;
            if (len > 8)
                len = 8;
            for (int i = 0; i < len; i++)
            {
                // Big-endian: the first byte ends up most significant, so {0x12, 0x34} gives
                // 0x1234. len is capped at 8 bytes, the width of ulong, and len 0 gives 0.
                val = (val << 8) + buf[pos + i];
            }
            return val;
        }
        public static ulong fGetLEValueFromBytes(this byte[] buf, int pos, int len)
        {
            ulong val = 0;
            if (len > 8)
                len = 8;
            for (int i = len - 1; i >= 0; i--)
            {
                // Reads from the last byte back so the first byte ends up least significant:
                // {0x12, 0x34} gives 0x3412.
                val = (val << 8) + buf[pos + i];
            }
            return val;
        }
        //
        public static bool IsUniCodeString(string veriString)
        {
            // The ASCII encoder replaces characters above U+007F with '?', so the round trip
            // differs when such a character is present: "abc" gives false and "é" gives true.
            Encoding englishAscii = Encoding.ASCII;
            byte[] bytes = englishAscii.GetBytes(veriString.ToCharArray());
            return englishAscii.GetString(bytes) != veriString;
        }
        public static void fStringToAsciiBytes(string ucs, ref byte[] data)
        {
            // Copies ucs.Length bytes to the start of data, which must be at least that long;
            // non-ASCII characters are encoded as '?'.
            Array.Copy(Encoding.ASCII.GetBytes(ucs.ToCharArray()), data, ucs.Length);
        }
        public static byte[] fStringToAsciiBytes(string ucs)
        {
            return Encoding.ASCII.GetBytes(ucs.ToCharArray());
        }
        public static DateTime fGetTimeOffset(DateTime refTime, int nDays, int nHours)
        {
            // Mixed signs, such as 2 days and -3 hours, return refTime unchanged. Otherwise the
            // span is added when nDays is 0 or more, so 0 days and -5 hours moves back 5 hours.
            // When both are negative, such as -1 and -2, the method subtracts 26 hours.
            if ((nDays * nHours) < 0)
                return refTime;
            TimeSpan ts = new TimeSpan(nDays, nHours, 0, 0);
            if (nDays >= 0)
                return refTime.Add(ts);
            else
                return refTime.Subtract(ts.Duration());
        }
        public static int fGetWeekNumber(System.DateTime dtPassed)
        {
            System.Globalization.CultureInfo ciCurr = System.Globalization.CultureInfo.CurrentCulture;
            // Uses the current culture's calendar, with week 1 being the week that holds January 1
            // and weeks starting on Monday; this is not ISO 8601 numbering. If January 1 is a
            // Sunday, that day alone is week 1 and January 2 starts week 2.
            int weekNum = ciCurr.Calendar.GetWeekOfYear(dtPassed, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            return weekNum;
        }
    }
}
