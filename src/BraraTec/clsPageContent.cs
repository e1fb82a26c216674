/*
 * Describes one display page and turns it into a macro script. stColor keeps an RGB colour and
 * converts it to System.Drawing.Color or to a packed 16-bit value. clsPageContent holds a page
 * number, an optional preview image path and the list of macro strings. GetMacros rebuilds that
 * list from the page number and image path, so any earlier contents of Macros are replaced each
 * time it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BraraTec
{
    #region // --- stColor --- //
    /// <summary>
    ///  指定用到的顏色數值
    /// </summary>
    public class stColor
    {
        #region R value
        public byte R { get; set; }
        #endregion

        #region G value
        public byte G { get; set; }
        #endregion

        #region B value
        public byte B { get; set; }
        #endregion

        public stColor()
        {
            R = 0;
            B = 0;
            G = 0;
        }
        public stColor(byte r, byte g, byte b)
        {
            R = r;
            B = b;
            G = g;
        }
        /// <summary>
        /// Packs the colour into RGB565: the top 5 bits of R go to bits 15-11, the top 6 bits of G
        /// to bits 10-5 and the top 5 bits of B to bits 4-0. For R=255, G=128, B=64: 0xF800 |
        /// 0x0400 | 0x0008 = 0xFC08.
        /// </summary>
        public ushort GetRGB565()
        {
            uint value = 0;
            int v = 0;
            value = (uint)R & 0xF8;
            v = v | (int)(value << 8);
            value = (uint)G & 0xFC;
            v = v | (int)(value << 3);
            value = (uint)B;
            v = v | (int)(value >> 3);

            return (ushort)v;
        }
        public void FromColor(System.Drawing.Color color)
        {
            this.R = color.R;
            this.G = color.G;
            this.B = color.B;
        }
        public System.Drawing.Color ToColor()
        {
            return System.Drawing.Color.FromArgb(R, G, B);
        }
    }
    #endregion

    /// <summary>
    /// Define one full-page content.
    /// It includes a list of comands of the full page, a preview picture file path.
    /// </summary>
    public class clsPageContent
    {
        #region Page number.
        public int PageNo { get; set; }
        #endregion

        #region File name for page preview. If there is any.
        public string ImagePath { get; set; } = string.Empty;
        #endregion

        #region Macro text list that define this page.
        public List<string> Macros { get; set; } = new List<string>();
        #endregion

        /// <summary>
        /// 使用此建構子可避免錯誤訊息
        /// </summary>
        public clsPageContent() 
        {
            PageNo = 0;
        }

        /// <summary>
        /// 清除此章節的所有內容。
        /// </summary>
        #region Page Reset.
        public void Reset(int pn)
        {
            PageNo = pn;
            ImagePath = string.Empty;
            Macros.Clear();
        }
        #endregion

        #region Copy page.
        /// <summary>
        /// Macros is refilled item by item, so this page never shares the source's list. PageNo stays
        /// this page's own, so its macros still select this page.
        /// </summary>
        public void Copy(ref clsPageContent src)
        {
            this.ImagePath = src.ImagePath;
            this.Macros.Clear();
            foreach (var item in src.Macros)
            {
                this.Macros.Add(item);
            }
        }
        #endregion

        /// <summary>
        /// 產生內建繪圖及指定圖檔的指令參數
        /// </summary>
        #region Get macro command parameter set.
        public List<string> GetMacros(int CmdDelay=50, int ImgDelay=100)
        {
            // Because the list is cleared here, the returned list is this page's own Macros
            // instance, refilled on each call; a null or empty path, or a file that does not
            // exist, leaves it empty.
            this.Macros.Clear();
            if (ImagePath != null && ImagePath.Length > 0)
            {
                // A leading '#' marks a path relative to the application folder: "#img\p1.bmp"
                // becomes BaseDirectory + "img\p1.bmp". Other paths are used as given.
                string imgFilePath = (ImagePath[0]=='#')? AppDomain.CurrentDomain.BaseDirectory + this.ImagePath.Substring(1) : ImagePath;
                if (File.Exists(imgFilePath))
                {
                    string item = string.Empty;
                    // For page 5 with the default delays, the list becomes "atf3=(5)", "@W50",
                    // then "@L" followed by the image path, then "@W100".
                    item = "atf3=(";
                    item += this.PageNo.ToString();
                    item += ")";
                    Macros.Add(item);
                    Macros.Add("@W" + CmdDelay.ToString());
                    item = "@L";
                    item += imgFilePath;
                    Macros.Add(item);
                    Macros.Add("@W" + ImgDelay.ToString());
                }
            }
            return Macros;
        }
        #endregion
    }
}
