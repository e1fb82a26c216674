/*
 * Drives a device over a UART link: text commands and raw image data are written to the port, and
 * success means reading back an acknowledgement byte, 69 unless another code is given. UartConnect
 * opens the port that the send and read wrappers check first; they return false or -1 while no
 * open port exists. GetResolution asks the module for its color mode and size and stores them in
 * resinfo, which the "@L" command of SendAtCommand uses to scale, convert and repack an image file
 * before sending it. CloseAll, also called from the finalizer, releases the port.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using tons;

namespace BraraTec
{
    public class clsCommSet
    {
        /// <summary>
        /// Reset to null at the start of each port wrapper call; failures of CmdTransX are reported
        /// through its out parameter instead.
        /// </summary>
        public Exception lastException = null;

        /// <summary>
        /// Timeout applied to the module right after a successful open.
        /// </summary>
        private const int cTimeoutVal = 3000;
        /// <summary>
        /// Replaced by every UartConnect and set to null by CloseAll; each wrapper tests it for
        /// null before use.
        /// </summary>
        public Comm_UART_Module uart = new();
        public clsResolutionset resinfo = new();

        public clsCommSet()
        {
        }

        /// <summary>
        /// Runs when the object is collected, so a port left open still gets closed; CloseAll does
        /// nothing if it already ran.
        /// </summary>
        ~clsCommSet()
        {
            CloseAll();
        }

        /// <summary>
        /// Closes any previous module, then creates and opens a new one. Returns true only when
        /// Create and Open both succeed, and only then sets the timeout; on failure uart stays a
        /// module that is not open, so later sends return false.
        /// </summary>
        public bool UartConnect(string portName, int baudrate)
        {
            bool ret = false;
            lastException = null;

            if (this.uart != null)
            {
                this.uart.Close();
                this.uart = null;
            }

            this.uart = new Comm_UART_Module();
            if (this.uart.Create(portName, baudrate) && this.uart.Open())
            {
                this.uart.SetTimeout(cTimeoutVal);
                ret = true;
            }
            return ret;
        }

        public bool SendBinary(byte[] data, int offset, int len)
        {
            lastException = null;
            if (this.uart == null || !this.uart.IsOpen()) return false;

            return this.uart.SendBinary(data, offset, len);
        }

        public bool SendText(string text, int endCode = -1)
        {
            lastException = null;

            if (this.uart == null || !this.uart.IsOpen()) return false;

            return this.uart.SendText(text, endCode);
        }

        /// <summary>
        /// Returns -1 without an open port, otherwise the module's result for reading into buf from
        /// offset.
        /// </summary>
        public int GetByte(ref byte[] buf, int offset, int endCode = -1, int count = 0)
        {
            lastException = null;
            if (this.uart == null || !this.uart.IsOpen()) return -1;

            return this.uart.GetByte(ref buf, offset, endCode, count);
        }

        /// <summary>
        /// Reads one byte at a time. A negative read ends with false, a zero byte is skipped and a
        /// byte equal to code ends with true. Any other byte is dropped and, while waitforResponse
        /// is true, reading goes on; with it false, the first byte of any value ends the loop,
        /// since continue jumps to the loop test. Example: reads of 0, 13, 69 with code 69 and
        /// waiting give true on the third byte.
        /// </summary>
        public bool CheckForResponse(bool waitforResponse = true, int code = 69, int waitLoop = 5)
        {
            lastException = null;

            if (this.uart == null || !this.uart.IsOpen()) return false;

            int rtn;
            do
            {
                Thread.Sleep(0);
                rtn = this.uart.ReadByte();
                if (rtn < 0)
                {
                    return false;
                }
                else if (rtn == 0)
                {
                    continue;
                }
                else if (rtn == code)
                {
                    return true;
                }
            }
            while (waitforResponse);
            return false;
        }

        /// <summary>
        /// True only when the bytes were sent and the echo code then came back; SendTextEx does the
        /// same for text.
        /// </summary>
        public bool SendBinaryEx(byte[] data, int offset, int len, int echo = 69)
        {
            if (!this.SendBinary(data, offset, len)) return false;
            if (CheckForResponse(true, echo, 5)) return true;
            return false;
        }

        public bool SendTextEx(string text, int endCode = -1, int echo = 69)
        {
            if (!this.SendText(text, endCode)) return false;
            if (CheckForResponse(true, echo, 5)) return true;
            return false;
        }

        /// <summary>
        /// Clears both buffers before closing and disposing; setting uart to null makes a second
        /// call do nothing and makes the wrappers return at once.
        /// </summary>
        public void CloseAll()
        {
            if (this.uart != null)
            {
                this.uart.ClearTxRxBuffer();
                this.uart.Close();
                this.uart.Dispose();
                this.uart = null;
            }
        }

        public bool SendAtCommand(string cmdTxt, out Exception ex)
        {
            return CmdTransX(cmdTxt, out ex);
        }

        private bool CmdTransX(string cmdTxt, out Exception ex)
        {
            System.Drawing.Image pngImage = null;
            System.Drawing.Bitmap pngBitmap = null;
            System.Drawing.Bitmap ComparedBitmap = null;

            ex = null;
            bool bReturnValue = false;
            if (cmdTxt[0] == '@')
            {
                // Everything after the '@' and the command letter, so "@L#logo.png" gives
                // "#logo.png".
                string Parameter1 = cmdTxt[2..];
                switch (cmdTxt[1])
                {
                    case 'L':
                    case 'l':
                        // A leading '#' makes the path relative to the application's base
                        // directory.
                        string imageFile = Parameter1[0] == '#' ? AppContext.BaseDirectory + Parameter1.Substring(1) : Parameter1;
                        Thread.Sleep(0);
                        if (File.Exists(imageFile))
                        {
                            try
                            {
                                pngImage = System.Drawing.Image.FromFile(imageFile);
                            }
                            catch (Exception e)
                            {
                                pngImage = null;
                                ex = e;
                                // A load failure returns at once with the exception in ex.
                                return false;
                            }

                            if (pngImage == null) break;
                            // The image is scaled to the module's width and height from resinfo.
                            pngBitmap = new System.Drawing.Bitmap(pngImage, new System.Drawing.Size(this.resinfo.Width, this.resinfo.Height));
                            pngBitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipY);    // 20170703 Issue 001. BMP file generated by UI need to be flip to vertical.

                            if (pngBitmap.PixelFormat != this.resinfo.myPixelFormat)
                            {
                                // For a one-bit module the image is converted to 8 bits per pixel,
                                // so each pixel takes a whole byte in the copy loop below.
                                if (this.resinfo.myPixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                                {
                                    ComparedBitmap = pngBitmap.ConvertBitmapFormat(System.Drawing.Imaging.PixelFormat.Format8bppIndexed);         // 20180510 Issue 0127 => B/W Only scenario. 
                                }
                                else
                                {
                                    ComparedBitmap = pngBitmap.ConvertBitmapFormat(this.resinfo.myPixelFormat);
                                }
                            }
                            else
                            {
                                ComparedBitmap = pngBitmap;
                            }

                            byte[] pngBytes = ComparedBitmap.GetByteArrayFromImage(System.Drawing.Imaging.ImageFormat.Bmp);
                            // The BMP file header stores the offset of the pixel data as a 4-byte
                            // little-endian value at byte 10.
                            int PixelDataOffset = (int)pngBytes.fGetLEValueFromBytes(0x0A, 4);    // 0x0E has moved to 0x0A 20130314.
                            // Bytes per pixel come from the color mode value, with 0 treated as 1;
                            // this sizes the packed output and the source row stride.
                            int Rate = (int)this.resinfo.myColorMode;
                            if (Rate == 0) Rate = 1;
                            // The output holds the rows packed without padding, Width * Height *
                            // Rate bytes.
                            byte[] realBytes = new byte[ComparedBitmap.Width * ComparedBitmap.Height * Rate];
                            int rowStride;

                            // The source row stride is the BMP row length in bytes, padded to a
                            // multiple of 4.
                            rowStride = exTools.fGetBmpRowBytes(ComparedBitmap.Width, Rate * 8);

                            // the height can't be a odd number.
                            for (int x = 0; x < ComparedBitmap.Width; x++)
                            {
                                // Each pixel moves from its padded BMP row into the packed output.
                                // Example with width 10 at 2 bytes per pixel, so a 20-byte stride:
                                // pixel x=3, y=2 goes to output bytes 46 and 47 from source bytes
                                // PixelDataOffset + 46 and + 47.
                                for (int y = 0; y < ComparedBitmap.Height; y++)
                                {
                                    // 20170605 Issue021 => 0x010000 means Black/White Mode( 1 BPP )
                                    if ((int)this.resinfo.myColorMode > 1)
                                    {
                                        // Two-byte pixels are copied in order when
                                        // bSystemByteInLittleEndian is true and with their two
                                        // bytes swapped otherwise.
                                        if (this.resinfo.myColorMode == enumColorMode.CM_16Bit)
                                        {
                                            // 20170605 Isuue022 => BMP file in Little endian for 16 bit mode
                                            realBytes[(y * ComparedBitmap.Width + x) * 2] = this.resinfo.bSystemByteInLittleEndian ? pngBytes[PixelDataOffset + y * rowStride + x * 2] : pngBytes[PixelDataOffset + y * rowStride + x * 2 + 1];
                                            realBytes[(y * ComparedBitmap.Width + x) * 2 + 1] = this.resinfo.bSystemByteInLittleEndian ? pngBytes[PixelDataOffset + y * rowStride + x * 2 + 1] : pngBytes[PixelDataOffset + y * rowStride + x * 2];
                                        }
                                        else if (this.resinfo.myColorMode == enumColorMode.CM_24Bit)
                                        {
                                            // Three-byte pixels keep the middle byte, while the
                                            // first and third trade places when
                                            // bSystemByteInLittleEndian is false.
                                            realBytes[(y * ComparedBitmap.Width + x) * 3] = this.resinfo.bSystemByteInLittleEndian ? pngBytes[PixelDataOffset + y * rowStride + x * 3] : pngBytes[PixelDataOffset + y * rowStride + x * 3 + 2];
                                            realBytes[(y * ComparedBitmap.Width + x) * 3 + 1] = pngBytes[PixelDataOffset + y * rowStride + x * 3 + 1];
                                            realBytes[(y * ComparedBitmap.Width + x) * 3 + 2] = this.resinfo.bSystemByteInLittleEndian ? pngBytes[PixelDataOffset + y * rowStride + x * 3 + 2] : pngBytes[PixelDataOffset + y * rowStride + x * 3];
                                        }
                                    }
                                    else
                                    {
                                        // Color modes whose value is not above 1 copy one byte per
                                        // pixel.
                                        realBytes[y * ComparedBitmap.Width + x] = pngBytes[PixelDataOffset + y * rowStride + x];    // Since the height can't be a odd number, it must be a even number 20170517 To support Black/White Mode
                                    }
                                }
                            }

                            // The packed image is sent in one call, then the 69 acknowledgement is
                            // awaited.
                            if (this.SendBinary(realBytes, 0, realBytes.Length))
                            {
                                if (this.CheckForResponse(true, 69, 5))
                                {
                                    bReturnValue = true;
                                }
                                else
                                {
                                    ex = new Exception("System can not validate the response from module");
                                    bReturnValue = false;
                                }
                            }
                            else
                            {
                                ex = new Exception("System can not send image data to module");
                                bReturnValue = false;
                            }
                        }
                        else
                        {
                            bReturnValue = false;
                            ex = new FileNotFoundException(String.Format("System Can not find the specified file : {0}", imageFile), imageFile);
                        }
                        break;

                    case 'W':
                    case 'w':
                        Thread.Sleep(0);
                        // Parameter1 is the wait in milliseconds, so "@W500" sleeps half a second;
                        // text that is not a number or lies outside the Int16 range makes
                        // Convert.ToInt16 throw, and nothing here catches it.
                        Thread.Sleep(Convert.ToInt16(Parameter1));
                        bReturnValue = true;
                        break;
                }
            }
            else
            {
                // AT+ Command or other text Command
                if (this.SendText(cmdTxt))
                {
                    // The default CheckForResponse keeps reading until 69 arrives or a read fails.
                    if (this.CheckForResponse())
                    {
                        bReturnValue = true;
                    }
                    else
                    {
                        ex = new Exception("System can not validate the response from module");
                        bReturnValue = false;
                    }
                }
                else
                {
                    ex = new Exception("System can not send text data to module");
                    bReturnValue = false;
                }
            }

            // Disposing the image releases the lock on its file.
            pngImage?.Dispose();
            pngBitmap?.Dispose();
            ComparedBitmap?.Dispose();

            return bReturnValue;
        }

        /// <summary>
        /// Reads the bytes that fGetBinaryFromHex returns for TxtCANidOutput as one big-endian
        /// number and formats it as "atb1=(high,low)", with high = Value / 256 and low = Value %
        /// 256. Example: bytes 07 DF give 2015 and "atb1=(7,223)". Values above 65535 make the
        /// first number exceed 255.
        /// </summary>
        public string GetCANOutputPort(ref clsPagesCollection data)
        {
            byte[] binBytes = data.TxtCANidOutput.fGetBinaryFromHex();
            int Value = (int)binBytes.fGetBEValueFromBytes(0, binBytes.Length);

            return "atb1=(" + (Value / 256).ToString() + "," + (Value % 256).ToString() + ")";
        }

        /// <summary>
        /// Works like GetCANOutputPort on TxtCANidInput, giving "atb0=(high,low)".
        /// </summary>
        public string GetCANInputPort(ref clsPagesCollection data)
        {
            byte[] binBytes = data.TxtCANidInput.fGetBinaryFromHex();
            int Value = (int)binBytes.fGetBEValueFromBytes(0, binBytes.Length);

            return "atb0=(" + (Value / 256).ToString() + "," + (Value % 256).ToString() + ")";
        }

        /// <summary>
        /// Sends "ATfa=()" and reads the reply into res. When the first byte is 69, the two bytes
        /// 250 and 0 from buffer are sent and the reply is read again into res. Returns true only
        /// when res[0] is not 69 at the end.
        /// </summary>
        private bool RequestResolution(ref byte[] res)
        {
            bool ret = false;
            string atCmd = "ATfa=()";
            byte[] buffer = new byte[4];
            buffer[0] = 250;
            buffer[1] = 0;

            //
            //  20180712 issue0130 Do not flush buffer if uart communication has been broken.
            //
            if (this.uart == null) return false;

            // GetByte gets 69 as endCode; a result of 0 or less counts as no reply.
            if (this.SendText(atCmd) && this.GetByte(ref res, 0, 69) > 0)
            {
                if (res[0] == 69)
                {
                    this.SendBinary(buffer, 0, 2);
                    this.GetByte(ref res, 0, 69);
                }

                if (res[0] != 69)
                {
                    ret = true;
                }
            }

            return ret;
        }


        //
        // Requesting the resolution and color mode from Module
        //
        public void GetResolution()
        {
            // errorCode stays 0 only when the request failed, which shows the warning at the end;
            // 1 marks a zero size and 2 success.
            int errorCode = 0;
            byte[] ReceivedData = new byte[8];

            if (this.RequestResolution(ref ReceivedData))
            {
                // Byte 0 selects the color mode and pixel format (0 one-bit, 1 8-bit, 2 16-bit
                // RGB565, 3 24-bit; other values keep the previous mode), bytes 1 and 2 give the
                // width and 3 and 4 the height, high byte first. Example: 2, 1, 64, 0, 240 gives
                // 16-bit at 320 by 240.
                if (ReceivedData[0] == 0)
                {
                    this.resinfo.myColorMode = enumColorMode.CM_BlackWhite;
                    this.resinfo.myPixelFormat = System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
                }
                else if (ReceivedData[0] == 1)
                {
                    this.resinfo.myColorMode = enumColorMode.CM_8Bit;
                    this.resinfo.myPixelFormat = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
                }
                else if (ReceivedData[0] == 2)
                {
                    this.resinfo.myColorMode = enumColorMode.CM_16Bit;
                    this.resinfo.myPixelFormat = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
                }
                else if (ReceivedData[0] == 3)
                {
                    this.resinfo.myColorMode = enumColorMode.CM_24Bit;
                    this.resinfo.myPixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }

                Thread.Sleep(0);
                Thread.Sleep(10);

                this.resinfo.Width = ReceivedData[1] * 256 + ReceivedData[2];
                this.resinfo.Height = ReceivedData[3] * 256 + ReceivedData[4];

                // Width and height are stored even when zero; a zero in either shows the warning
                // and returns.
                if (resinfo.Width == 0 || this.resinfo.Height == 0)
                {
                    // firmware can not support this command
                    errorCode = 1;
                    MessageBox.Show(MultiLanguageByJson.MultiLingualService.Get("getresolutionerror"), MultiLanguageByJson.MultiLingualService.Get("getresolutionerrorT"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                errorCode = 2;
            }

            // Reached with 0 only when RequestResolution returned false.
            if (errorCode == 0)
            {
                MessageBox.Show(MultiLanguageByJson.MultiLingualService.Get("getresolutionerror"), MultiLanguageByJson.MultiLingualService.Get("getresolutionerrorT"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
