/*
 * Holds an image as a Width-by-Height grid of uint values, indexed [x, y], whose meaning follows
 * the colour mode in ResolutionInfo, and moves it between that grid, raw byte buffers, BMP byte
 * images, files and Bitmaps. The constructor's SetResolution sizes PixelData, and the pixel loops
 * all walk ResolutionInfo.Width and Height, so the two must stay in step. GetByteArray packs the
 * grid into a raw buffer or a BMP file image, and SetDataToMatrix unpacks the same layouts; both
 * take the row stride from GetRowBytes and, for BMP data, the pixel start from the header field at
 * offset 0x0A. LoadImage and SaveImage wrap these with a vertical flip through Bitmap, while
 * ToBitmap and StampImage convert one pixel at a time.
 */
using System;
using System.IO;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;

namespace tons
{
    public class clsImageData
    {
        /// <summary>
        /// Width, Height and myColorMode here drive every pixel loop and conversion; the
        /// constructor replaces this initial instance through SetResolution.
        /// </summary>
        public clsResolutionset ResolutionInfo = new clsResolutionset();
        /// <summary>
        /// True for any colour mode that is greater than CM_BlackWhite by enum value; the
        /// monochrome branches in GetByteArray, SetDataToMatrix and LoadImage run only when it is
        /// false.
        /// </summary>
        public Boolean bIsColorData
        {
            get
            {
                return ResolutionInfo.myColorMode > enumColorMode.CM_BlackWhite;
            }
        }

        /// <summary>
        /// Indexed [x, y], column first. In 24-bit mode a value is 0xRRGGBB, in 16-bit mode
        /// SetDataToMatrix stores the ARGB int of the decoded colour, 8-bit output uses the low
        /// byte, and monochrome output treats any non-zero value as drawn.
        /// </summary>
        public uint[,] PixelData;
        /// <summary>
        /// Cleared by Clear and by a successful SaveImage.
        /// </summary>
        public Boolean Modified = false;
        public clsImageData(clsResolutionset  res)
        {
            SetResolution(res);
        }

        /// <summary>
        /// Set all pixels to 0.
        /// </summary>
        public void Clear()
        {
            for (int x = 0; x < ResolutionInfo.Width; x++)
            {
                for (int y = 0; y < ResolutionInfo.Height; y++)
                {
                    PixelData[x, y] = 0;
                }
            }
            Modified = false; // Clearing an empty image is not a modification.
        }

        /// <summary>
        /// Allocates a new array on every call, so earlier pixels are discarded; the new array is
        /// already zero, and Clear mainly resets Modified.
        /// </summary>
        public void SetResolution(clsResolutionset res)
        {
            ResolutionInfo = res;
            PixelData = new uint[ResolutionInfo.Width, ResolutionInfo.Height];
            Clear();
        }

        /// <summary>
        /// Monochrome and 8-bit values both convert their low byte, 16-bit its low 16 bits; any
        /// mode not listed yields Color.Black.
        /// </summary>
        System.Drawing.Color ConvertColor(uint colorVal)
        {
            System.Drawing.Color cl = System.Drawing.Color.Black;

            switch (ResolutionInfo.myColorMode)
            {
                case enumColorMode.CM_BlackWhite:
                    cl= exTools.ConvertByteToColor((byte)colorVal);
                    break;
                case enumColorMode.CM_8Bit:
                    cl = exTools.ConvertByteToColor((byte)colorVal);
                    break;

                case enumColorMode.CM_16Bit:
                    cl = exTools.ConvertUint16ToColor((ushort)colorVal);
                    break;

                case enumColorMode.CM_24Bit:
                    cl = exTools.ConvertUint24ToColor(colorVal);
                    break;


            }

            return cl;

        }

        /// <summary>
        /// Packs a colour into the value layout of the current mode; a mode not listed returns 0.
        /// </summary>
        uint ConvertColor(System.Drawing.Color colorVal, uint defaulWhite =255)
        {
            uint result=0;
            switch (ResolutionInfo.myColorMode)
            {
                case enumColorMode.CM_BlackWhite:
                    // In monochrome mode defaulWhite is stored for any colour whose ARGB value is
                    // not that of Color.Black. StampImage passes its draw colour here.
                    result = (colorVal.ToArgb() == System.Drawing.Color.Black.ToArgb() ? (uint)0 : defaulWhite);
                    break;

                // Packs 3 bits of red into bits 7-5, 2 bits of green into bits 4-3 and 3 bits of
                // blue into bits 2-0. Example: (128, 64, 32) gives 4<<5 = 128, 1<<3 = 8 and 1, so
                // 137; white gives 224 + 24 + 7 = 255.
                case enumColorMode.CM_8Bit:
                    int R = colorVal.R / 32 << 5;
                    int G = colorVal.G / 64 << 3;
                    int B = colorVal.B / 32;
                    result = Convert.ToUInt32(R + G + B);
                    break;

                // RGB565 packing: 5 bits red, 6 bits green, 5 bits blue. Example: (255, 128, 0)
                // gives 31<<11 = 63488 plus 32<<5 = 1024, so 0xFC00.
                case enumColorMode.CM_16Bit:
                    int R16 = colorVal.R / 8 << 11;
                    int G16 = colorVal.G / 4 << 5;
                    int B16 = colorVal.B / 8;
                    result = Convert.ToUInt32(R16 + G16 + B16);
                    break;

                // Example: (0x12, 0x34, 0x56) gives 0x123456.
                case enumColorMode.CM_24Bit:
                    int R24 = colorVal.R << 16;
                    int G24 = colorVal.G << 8;
                    int B24 = colorVal.B ;
                    result = Convert.ToUInt32(R24 + G24 + B24);
                    break;


            }

            return result;

        }

        /// <summary>
        /// Swaps the top 3-bit field (bits 7-5) with the bottom 3-bit field (bits 2-0) and keeps
        /// bits 4-3. Example: 0xE5 gives 7 from the top, 0x05&lt;&lt;5 = 0xA0 from the bottom and
        /// 0x00 in the middle, so 0xA7.
        /// </summary>
        public static byte SwitchRB(byte  bgr)
        {
            byte tmp = (byte)(bgr & 0xE0);
            tmp = (byte)(tmp >> 5);

            byte b = (byte)(bgr & 0x7);
            b = (byte)(b << 5);

            bgr &= 0x18;
            bgr |= tmp;

            bgr |= b;
            return bgr;
        }

        /// <summary>
        /// convert 24bit color to desintation color
        /// </summary>
        /// <param name="bInLittleEndian"> true->little ednian, false->BigEndian</param>
        /// <param name="bSetIntoBMP">if set it, the array will follow bmp' rule</param>
        /// <param name="vDraw"></param>
        /// <param name="vNone"></param>
        /// <returns></returns>
        public byte[] GetByteArray(Boolean bInLittleEndian, Boolean bSetIntoBMP = false, byte vDraw = 0xff, byte vNone = 0x00)
        {
            // Convert to a byte array in a TFT image format.
            Boolean bDraw;
            int index=0;
            int y, x, lineLen;
            // Takes the numeric value of the colour mode as the byte count per pixel, with a floor
            // of 1; the same value drives the index stride and the BMP row length.
            int bytesPerPixel = Math.Max((int)ResolutionInfo.myColorMode, 1);
            byte[] result = null;
            byte[] tmp=null;
            int PixelDataOffset = 0;
            Bitmap bmp = null;

            UInt16 colorData;

            // For BMP output, a blank bitmap of the matching pixel format is encoded to get a
            // complete BMP byte image, and the pixels are then written over its pixel area.
            if (bSetIntoBMP)
            {
                switch (ResolutionInfo.myColorMode)
                {
                    case enumColorMode.CM_BlackWhite:
                    case enumColorMode.CM_8Bit:
                        bmp= new Bitmap(ResolutionInfo.Width, ResolutionInfo.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        break;
                    case enumColorMode.CM_16Bit:
                        bmp = new Bitmap(ResolutionInfo.Width, ResolutionInfo.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
                        break;
                    case enumColorMode.CM_24Bit:
                        bmp = new Bitmap(ResolutionInfo.Width, ResolutionInfo.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        break;
                    default: break;
                }
                // Gives indexed formats the 256-entry palette, so the monochrome vDraw/vNone bytes
                // and the 8-bit values act as indices into it.
                bmp.Palette = CreatePalette();

                result = exTools.GetByteArrayFromImage(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
                // In a BMP file header, the 4 bytes at offset 0x0A hold the offset where the pixel
                // array starts.
                PixelDataOffset = (int)exTools.fGetLEValueFromBytes(result, 0x0A, 4);
                bmp.Dispose();
            }
            else
            {
                // Raw output has no header and unpadded rows, so its size is Width × Height ×
                // bytes of the mode.
                PixelDataOffset = 0;
                switch (ResolutionInfo.myColorMode)
                {
                    case enumColorMode.CM_BlackWhite:
                        result = new byte[ResolutionInfo.Width * ResolutionInfo.Height];
                        break;
                    case enumColorMode.CM_8Bit:
                        result = new byte[ResolutionInfo.Width * ResolutionInfo.Height];
                        break;
                    case enumColorMode.CM_16Bit:
                        result = new byte[ResolutionInfo.Width * ResolutionInfo.Height * 2];
                        break;
                    case enumColorMode.CM_24Bit:
                        result = new byte[ResolutionInfo.Width * ResolutionInfo.Height * 3];
                        break;
                    default: break;
                }
            }
            // Example: raw, width 10, 2 bytes per pixel gives 20, and pixel (3, 2) starts at 2*20
            // + 3*2 = 46; as BMP, 24-bit width 10 gives 30, padded to 32.
            lineLen = GetRowBytes(bSetIntoBMP, bytesPerPixel);

            tmp= new byte[3];
            for (y = 0; y < ResolutionInfo.Height; y++)
            {
                for (x = 0; x < ResolutionInfo.Width; x++)
                {
                    // index is the byte position of the pixel's first byte.
                    index = y * lineLen + x * bytesPerPixel;
                    if (bIsColorData)
                    {
                        if (ResolutionInfo.myColorMode == enumColorMode.CM_8Bit)
                        {
                            // Only the low byte of the stored value is written.
                            result[index + PixelDataOffset]= (byte)this.PixelData[x, y];
                        }
                        else if (ResolutionInfo.myColorMode == enumColorMode.CM_16Bit)
                        {
                            // The stored value is treated as a 24-bit colour and reduced to 16
                            // bits; little-endian writes the low byte first.
                            colorData = exTools.ConvertColor24ToColor16(this.PixelData[x, y]);
                            tmp[0] = (byte)(colorData & 0xFF);
                            tmp[1] = (byte)((colorData>>8) & 0xFF);
                           result[index+ PixelDataOffset] = (bInLittleEndian ?tmp[0]: tmp[1]);
                            result[index + PixelDataOffset+1] = (bInLittleEndian ? tmp[1] : tmp[0]);
                        }
                        else if (ResolutionInfo.myColorMode == enumColorMode.CM_24Bit)
                        {
                            // Example: 0x123456 is written as 56 34 12 in little-endian and 12 34
                            // 56 in big-endian; the green byte is in the middle either way.
                            tmp[0] = (byte)(this.PixelData[x, y] & 0xFF);
                            tmp[1] = (byte)((this.PixelData[x, y] >> 8) & 0xFF);
                            tmp[2] = (byte)((this.PixelData[x, y] >> 16) & 0xFF);
                            result[index + PixelDataOffset] = (bInLittleEndian ? tmp[0] : tmp[2]);
                            result[index + PixelDataOffset+1] = tmp[1];
                            result[index + PixelDataOffset+2] = ( bInLittleEndian ? tmp[2] : tmp[0]);

                        }
                    }
                    else
                    {
                        // Monochrome writes one byte per pixel: vDraw for any non-zero value,
                        // vNone for zero.
                        bDraw = (this.PixelData[x, y] > 0);
                        result[PixelDataOffset + index] = (bDraw ? vDraw : vNone);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The length in bytes of one pixel row. BMP rows are padded to a multiple of 4 bytes; raw
        /// rows are not.
        /// </summary>
        int GetRowBytes(bool bBmp, int bytesPerPixel)
        {
            // Example: width 10 at 24 bits gives 32 for BMP (30 padded) and 30 for raw.
            return bBmp ? exTools.fGetBmpRowBytes(ResolutionInfo.Width, bytesPerPixel * 8) : ResolutionInfo.Width * bytesPerPixel;
        }

        /// <summary>
        /// Writes the low nBytes (1 to 4) of src at tOffset, with the byte order set by the
        /// ExtTools helpers; any other nBytes writes nothing.
        /// </summary>
        public void XCopy(byte[] target, uint tOffset, uint src, byte nBytes)
        {
            byte[] dwords;
            if (nBytes == 4)
            {
                dwords = ExtTools.Get4bytes(src);
                target[tOffset] = dwords[0];
                target[tOffset + 1] = dwords[1];
                target[tOffset + 2] = dwords[2];
                target[tOffset + 3] = dwords[3];
                return;
            }

            if (nBytes == 3)
            {
                dwords = ExtTools.Get3bytes(src);
                target[tOffset] = dwords[0];
                target[tOffset + 1] = dwords[1];
                target[tOffset + 2] = dwords[2];
                return;
            }

            if (nBytes == 2)
            {
                dwords = ExtTools.Get2Bytes((ushort)src);
                target[tOffset] = dwords[0];
                target[tOffset + 1] = dwords[1];
                return;
            }

            if (nBytes == 1)
            {
                target[tOffset] = (byte)src;
                return;
            }

        }

        /// <summary>
        /// Writes len values as 4 bytes each. sOffset moves the write position by sOffset*4 bytes,
        /// and src is read from index 0. Example: tOffset 10, sOffset 2, i = 1 writes
        /// target[22..25].
        /// </summary>
        public void XCopy(byte[] target, uint tOffset, uint[] src, uint sOffset, uint len)
        {
            uint tt = sOffset * 4;
            byte[] dwords;
            for (int i = 0; i < len; i++)
            {
                dwords = ExtTools.Get4bytes(src[i]);
                target[tOffset + tt + i * 4] = dwords[0];
                target[tOffset + tt + i * 4 + 1] = dwords[1];
                target[tOffset + tt + i * 4 + 2] = dwords[2];
                target[tOffset + tt + i * 4 + 3] = dwords[3];

            }
        }

        /// <summary>
        /// Builds a little-endian BMP byte image with drawn monochrome pixels as 255, then turns it
        /// into a Bitmap flipped vertically (Rotate180FlipX), which matches the flip LoadImage
        /// applies before reading, since BMP rows are normally stored bottom row first.
        /// </summary>
        public Boolean SaveImage(string path)
        {
            // Save an image as BMP file.
            Bitmap images;
            images = (Bitmap)exTools.GetImageFromBytes(this.GetByteArray(true, true, 255, 0), true, System.Drawing.RotateFlipType.Rotate180FlipX);
            try
            {
                
                images.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception)
            {
                // On a failed save, the bitmap is still released and Modified keeps its value.
                images.Dispose();
                return false;
            }

            images.Dispose();
            Modified = false;
            return true;
        }

        /// <summary>
        /// ColorPalette has no public constructor, so a temporary 8bpp bitmap supplies one, and
        /// each of its 256 entries is replaced by the byte-to-colour conversion of its index.
        /// </summary>
        public static ColorPalette CreatePalette()
        {
            using var bmp = new Bitmap(64, 64, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            ColorPalette palette = bmp.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = exTools.ConvertByteToColor((byte)i);
            }
            return palette;
        }

        /// <summary>
        /// A mode not listed returns the PixelFormat with value 0. Monochrome maps to 1bpp here,
        /// though GetByteArray writes monochrome BMPs as 8bpp.
        /// </summary>
        public static System.Drawing.Imaging.PixelFormat GetImgFormatFromColorMode(enumColorMode clr)
        {
            if (clr == enumColorMode.CM_BlackWhite) return System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
            else if (clr == enumColorMode.CM_8Bit) return System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            else if (clr == enumColorMode.CM_16Bit) return System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
            else if (clr == enumColorMode.CM_24Bit) return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            else return 0;
        }

        /// <summary>
        /// Reverses GetByteArray for the little-endian layouts, with the same per-pixel byte count
        /// and row length. The BMP pixel start comes from header offset 0x0A, and raw data starts
        /// at 0.
        /// </summary>
        public void SetDataToMatrix(byte[] data, Boolean bIsBmpData = true)
        {
            int x, y;
            UInt32 u;
            int i, j;
            Boolean bWhiteByte;
            int PixelDataOffset, length;
            int bytesPerPixel = Math.Max((int)ResolutionInfo.myColorMode, 1);

            if (bIsBmpData)
            {
                PixelDataOffset = (int)exTools.fGetLEValueFromBytes(data, 0x0A, 4);
            }
            else
            {
                PixelDataOffset = 0;
            }

            // The same row length as GetByteArray writes.
            length = GetRowBytes(bIsBmpData, bytesPerPixel);
            
            for (y =0; y < ResolutionInfo.Height; y++)
            {
                for (x = 0; x < ResolutionInfo.Width; x++)
                {
                    i = (y * length + x * bytesPerPixel);
                    // Pixels whose bytes fall past the end of data keep their previous value.
                    if (PixelDataOffset + i + bytesPerPixel <= data.Length)
                    {
                        if (bIsColorData)
                        {
                            if (ResolutionInfo.myColorMode == enumColorMode.CM_8Bit)
                            {
                                PixelData[x, y] = (uint)(data[PixelDataOffset + i]);
                            }
                            else if (ResolutionInfo.myColorMode == enumColorMode.CM_16Bit)
                            {
                                // Reads two bytes low first; the 565 value is expanded to a Color,
                                // and its ARGB int, alpha included, is stored.
                                u = data[PixelDataOffset + i + 1];
                                u <<= 8;
                                u |= data[PixelDataOffset + i];
                                j =exTools.ConvertUint16ToColor((UInt16)u).ToArgb();
                                PixelData[x, y] = (UInt32)j;
                            }
                            else if (ResolutionInfo.myColorMode == enumColorMode.CM_24Bit)
                            {
                                // Bytes i, i+1 and i+2 are taken as blue, green and red. Example:
                                // 56 34 12 gives 0x123456.
                                u = data[PixelDataOffset + i + 2];
                                u <<= 8;
                                u |= data[PixelDataOffset + i + 1];
                                u <<= 8;
                                u |= data[PixelDataOffset + i];
                                PixelData[x, y] = u;
                            }


                        }
                        else
                        {
                            // A zero byte stores 255, and any other byte stores 0.
                            bWhiteByte = (data[PixelDataOffset + i] == 0);
                            PixelData[x, y] = (byte)(bWhiteByte ? 255 : 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be opened as an image; otherwise it
        /// fills PixelData and returns true.
        /// </summary>
        public bool LoadImage(string path)
        {
            System.Drawing.Size s=new System.Drawing.Size();
            if (!File.Exists(path))
            {
                return false;
            }
            Bitmap bmp;
            Bitmap bmp1, bmp2;
            Image img;
            byte[] item, dtt;
            int ibmp1StartOffset, iBmp2StartOffset;


            try
            {
                img = Image.FromFile(path);
            }
            catch (Exception )
            {
                return false;
            }
            // This blank 8-bit bitmap is only encoded, to supply a BMP byte buffer with one byte per
            // pixel for the monochrome path.
            bmp = new Bitmap(ResolutionInfo.Width, ResolutionInfo.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            // An image of a different size is scaled to the current Width and Height.
            if (img.Width != ResolutionInfo.Width || img.Height != ResolutionInfo.Height)
            {
                s.Width = ResolutionInfo.Width;
                s.Height = ResolutionInfo.Height;
                bmp1 = new Bitmap( img, s);
            }
            else
            {
                bmp1 = (Bitmap)img;
            }

            // Flips vertically so that, after BMP encoding puts the bottom row first, the first
            // row read by SetDataToMatrix is the top row of the file.
            bmp2 = exTools.RotateImage( bmp1, RotateFlipType.Rotate180FlipX);

            // Converts to the pixel format of the current resolution; the colour branch encodes
            // either this result, converted again, or the flipped bitmap itself when it already
            // has that format.
            Bitmap bm3 = exTools.ConvertBitmapFormat(bmp2, ResolutionInfo.myPixelFormat);

            if (bIsColorData)
            {
                if (bmp2.PixelFormat != ResolutionInfo.myPixelFormat)
                {
                    bmp1 = exTools.ConvertBitmapFormat(bm3, ResolutionInfo.myPixelFormat);
                }
                else
                {
                    bmp1 = bmp2;
                }
                item = exTools.GetByteArrayFromImage(bmp1, System.Drawing.Imaging.ImageFormat.Bmp);
                SetDataToMatrix(item);
            }
            else
            {
                // Monochrome pictures go through 1bpp. ExpandBit2Byte then writes each row into the
                // pixel area of dtt, using 255 and 0 as the values, and SetDataToMatrix reads dtt.
                // Both BMPs pad their rows to 4 bytes, so the rows of the 1bpp item and of the 8bpp
                // dtt start at their own strides.
                bmp1 = exTools.ConvertBitmapFormat(bm3, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                item = exTools.GetByteArrayFromImage(bmp1, System.Drawing.Imaging.ImageFormat.Bmp);
                ibmp1StartOffset = (int)exTools.fGetLEValueFromBytes(item, 0x0A, 4);

                dtt = exTools.GetByteArrayFromImage(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
                iBmp2StartOffset = (int)exTools.fGetLEValueFromBytes(dtt, 0x0A, 4);

                // Example: for width 100, a 1bpp row is 13 bytes padded to 16 and an 8bpp row is
                // 100 bytes, so row r starts 16r bytes into item's pixels and 100r bytes into
                // dtt's.
                for (int row = 0; row < ResolutionInfo.Height; row++)
                    exTools.ExpandBit2Byte(ref item, ibmp1StartOffset + row * exTools.fGetBmpRowBytes(ResolutionInfo.Width, 1), ref dtt, iBmp2StartOffset + row * exTools.fGetBmpRowBytes(ResolutionInfo.Width, 8), ResolutionInfo.Width, 255, 0);
                SetDataToMatrix(dtt);
            }

            // The source file stays locked until img is disposed.
            img.Dispose();
            bmp.Dispose();
            bmp1.Dispose();
            bmp2.Dispose();
            bm3.Dispose();
            return true;
        } 
        /// <summary>
        /// Returns a new Bitmap owned by the caller. The 24-bit and 16-bit modes both treat the
        /// stored value as a 24-bit colour; other modes convert the low byte.
        /// </summary>
        public Bitmap ToBitmap()
        {
            Bitmap bmp;
            int i, j, x, y;
            UInt32 col=0;
            bmp = new Bitmap(ResolutionInfo.Width, ResolutionInfo.Height);
            using Graphics g = System.Drawing.Graphics.FromImage(bmp);

            g.Clear(Color.Black);

            x = ResolutionInfo.Width;
            y = ResolutionInfo.Height;
            for (j = 0; j < y; j++)
            {
                for (i = 0; i < x; i++)
                {
                    col = this.PixelData[i, j];
                    if (ResolutionInfo.myColorMode == enumColorMode.CM_24Bit)
                    {
                        bmp.SetPixel(i, j, exTools.ConvertUint24ToColor(col));
                    }
                    else if (ResolutionInfo.myColorMode == enumColorMode.CM_16Bit)
                    {
                        bmp.SetPixel(i, j, exTools.ConvertUint24ToColor(col));
                    }
                    else
                    {
                        bmp.SetPixel(i, j, exTools.ConvertByteToColor((byte)col));
                    }
                }
            }

            
            return bmp;
        }

        /// <summary>
        /// Copies bmp onto PixelData with its top-left at (iPositionToColumn, iPositionToRow),
        /// clipped to both the image and the bitmap; every bitmap pixel overwrites, black included.
        /// </summary>
        public void StampImage(Bitmap bmp, int iPositionToColumn, int iPositionToRow, UInt32 drawColor)
        {
            int I_bmp, J_bmp;
            int I_dis, J_dis;

            Color c;
            I_dis = ResolutionInfo.Width;
            J_dis = ResolutionInfo.Height;

            I_bmp = 0;
            J_bmp = 0;
            for (int j = iPositionToRow; j < J_dis; j++)  //row number
            {
                I_bmp = 0;
                if ((j - iPositionToRow) >= bmp.Height) break;                    //we are out of bitmap row bound
                if ((j - iPositionToRow) >= 0)                                 //we are in proper row index for bitmap too here
                {
                    for (int i = iPositionToColumn; i < I_dis; i++)             //column number
                    {
                        if ((i - iPositionToColumn) >= bmp.Width) break;           //we are out of bitmap column bound
                        // Negative image positions skip the write but still advance I_bmp, so
                        // clipping keeps alignment. Example: column -2 makes image column 0 read
                        // bitmap column 2.
                        if (((i - iPositionToColumn) >= 0) && (i >= 0) && (j >= 0))
                        {
                            c = bmp.GetPixel(I_bmp, J_bmp);
                            // In monochrome mode, non-black pixels store drawColor and black
                            // stores 0; other modes ignore drawColor and pack the pixel's colour.
                            this.PixelData[i, j] = ConvertColor(c, drawColor);
                        }
                        I_bmp += 1;
                    }
                    J_bmp += 1;
                }
            }
        }
    }
}
