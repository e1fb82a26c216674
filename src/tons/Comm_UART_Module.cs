/*
 * Wraps one System.IO.Ports.SerialPort in methods that report failure through return values and
 * the lastException field rather than by throwing. A caller creates or adopts a port (Create or
 * SetLink), opens it, can attach receive and error handlers, then sends text or bytes and reads
 * single bytes, lines or terminated runs of data. Close and Dispose release the port and leave
 * uartDevice null, which most methods treat as "nothing to do". The nested handler class rebuilds
 * a list of port captions from WMI whenever a device-change event arrives, and two static helpers
 * list ports either from the framework or from WMI Plug and Play entries.
 */
namespace tons
{
    using System;
    using System.IO.Ports;
    using System.Threading;
    using System.Collections.Generic;
    using System.Management;
    public class Comm_UART_Module
    {
        /// <summary>
        /// Keeps UpdatedPortsList current: the constructor subscribes to the watcher, starts it and
        /// fills the list once, and each matching event refills it. Call Dispose to stop the
        /// watcher and detach the handler.
        /// </summary>
        public class UartDeviceAutoHandler : IDisposable
        {
            public List<string> UpdatedPortsList;
            /// <summary>
            /// The WQL query passes only device-change events whose EventType is 2 or 3; each one
            /// triggers CheckPorts.
            /// </summary>
            private readonly ManagementEventWatcher _deviceWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));
            public UartDeviceAutoHandler()
            {
                _deviceWatcher.EventArrived += _deviceWatcher_EventArrived;
                _deviceWatcher.Start();
                CheckPorts();
            }

            public void Dispose()
            {
                _deviceWatcher.Stop();
                _deviceWatcher.EventArrived -= _deviceWatcher_EventArrived;
                _deviceWatcher.Dispose();
            }

            /// <summary>
            /// ManagementEventWatcher raises EventArrived on a background thread, so the list can
            /// be replaced while another thread is reading it.
            /// </summary>
            void _deviceWatcher_EventArrived(object sender, EventArrivedEventArgs e)
            {
                CheckPorts();
            }

            void CheckPorts()
            {
                // Readers must check for null: the field is null between these two lines, and
                // GetActivePortsFullName also returns null when its WMI query fails.
                UpdatedPortsList = null;
                UpdatedPortsList = Comm_UART_Module.GetActivePortsFullName();
            }
        }
        private SerialPort uartDevice;
        /// <summary>
        /// Holds the most recent failure. Only ReadByte resets it to null, so after other calls it
        /// may still hold an older exception even when the call succeeded.
        /// </summary>
        public Exception lastException;
        public bool IsDeviceCreated
        {
            get
            {
                return uartDevice != null;
            }
        }

        public Comm_UART_Module()
        {
            uartDevice = null;
            lastException = null;
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread and closes and disposes the port through
        /// Dispose.
        /// </summary>
        ~Comm_UART_Module()
        {
            this.Dispose();
        }

        /// <summary>
        /// Closes and disposes any current port before adopting sp, so the module then owns sp and
        /// disposes it in Close.
        /// </summary>
        public void SetLink(SerialPort sp)
        {
            if (uartDevice != null)
            {
                uartDevice.Close();
                uartDevice.Dispose();
                uartDevice = null;
            }

            uartDevice = sp;
        }

        /// <summary>
        /// A missing port counts as success. The discard calls throw when the port is not open, and
        /// that case returns false with lastException set.
        /// </summary>
        public bool ClearTxRxBuffer()
        {
            if (uartDevice == null) return true;

            try
            {
                uartDevice.DiscardInBuffer();
                uartDevice.DiscardOutBuffer();
            }
            catch (Exception ex)
            {
                lastException = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the byte (0 to 255) on success, -2 with no port, -3 on timeout and -4 on any
        /// other read failure. A closed port is opened first, and an exception from that Open is
        /// outside the try and reaches the caller.
        /// </summary>
        public int ReadByte()
        {
            int b;

            lastException = null;

            if (uartDevice == null) return -2;

            if (!uartDevice.IsOpen)
            {
                uartDevice.Open();
            }

            try
            {
                b = uartDevice.ReadByte();
            }
            catch (TimeoutException ex)
            {
                lastException = ex;
                return -3;
            }
            catch (Exception ex)
            {
                lastException = ex;
                return -4;
            }

            return b;
        }
        public bool IsOpen()
        {
            if (uartDevice == null) return false;

            return  uartDevice.IsOpen;
        }
        /// <summary>
        /// Requires a created port. The default tomsW of -1 is SerialPort.InfiniteTimeout, so
        /// writes then wait indefinitely.
        /// </summary>
        public void SetTimeout(int tomsR, int tomsW = -1)
        {
            uartDevice.ReadTimeout = tomsR;
            uartDevice.WriteTimeout = tomsW;
        }
        /// <summary>
        /// Reads 0 when there is no port. The setter ignores values of zero or less and values
        /// equal to the current rate, and records rather than throws an exception from the driver.
        /// </summary>
        public int BaudRate
        {
            get
            {
                if (uartDevice == null) return 0;
                return uartDevice.BaudRate;
            }
            set
            {
                if (uartDevice != null)
                {
                    if ((value > 0) && (uartDevice.BaudRate != value))
                    {
                        try
                        {
                            uartDevice.BaudRate = value;
                        }
                        catch (Exception ex)
                        {
                            lastException = ex;
                            
                        }
                        
                    }
                }
                
            }
        }
        public SerialPort GetDevice()
        {
            return uartDevice;
        }
        /// <summary>
        /// Replaces any existing port through Dispose, which closes it. The new port is not opened
        /// here. For example, Create("COM3", 115200) gives 8 data bits, no parity and one stop bit.
        /// If the constructor throws, the method returns false and uartDevice stays null.
        /// </summary>
        public bool Create(string portName, int baud, int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One)
        {
            try
            {
                if (uartDevice != null)
                {
                    Dispose();
                    uartDevice = null;
                } 

                uartDevice = new SerialPort(portName, baud, parity, dataBits, stopBits);
                return true;
            }
            catch (Exception ex)
            {
                lastException = ex;
                if (uartDevice != null)
                {
                    uartDevice = null;
                }
            }
            return false;
        }

        public bool Open()
        {
            if (uartDevice == null) return false;
            try
            {
                uartDevice.Open();
                return true;
            }
            catch (Exception ex)
            {
                lastException = ex;
            }
            return false;
        }

        /// <summary>
        /// Returns true when there is no port. The result of ClearTxRxBuffer is ignored, so a
        /// failed discard on a closed port does not stop the close. On success the port is disposed
        /// and the field cleared; on an exception the method returns false.
        /// </summary>
        public bool Close()
        {
            if (uartDevice == null) return true;

            try
            {
                ClearTxRxBuffer();

                if (myHandler != null)
                {
                    uartDevice.DataReceived -= myHandler;
                }
                
                uartDevice.Close();
                uartDevice.Dispose();
                uartDevice = null;
                return true;
            }
            catch (Exception ex)
            {
                lastException = ex;
            }
            return false;
        }

        /// <summary>
        /// Goes through Close, then clears uartDevice even if Close failed.
        /// </summary>
        public void Dispose()
        {
            if (uartDevice == null) return;

            Close();

            uartDevice = null;
            return;
        }

        SerialDataReceivedEventHandler myHandler = null;
        /// <summary>
        /// Does nothing without a port. Each call adds another subscription, so calling it twice
        /// runs the handler twice per event. The last process is kept in myHandler, which Close
        /// uses when detaching.
        /// </summary>
        public void SetRxHandler(SerialDataReceivedEventHandler process)
        {
            if (uartDevice == null) return;

            myHandler = process;

            uartDevice.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(process.Invoke);
        }
        public void SetErrorHandler(SerialErrorReceivedEventHandler process)
        {
            if (uartDevice == null) return;

            
            uartDevice.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(process.Invoke);
        }
        /// <summary>
        /// The text is written as chars in the port's Encoding. When endCode is 0 or more, one
        /// extra byte follows, made from the low 8 bits of endCode: endCode 13 appends 0x0D. A port
        /// that exists but is closed returns false without writing.
        /// </summary>
        public bool SendText(string text, int endCode = -1)
        {
            char[] b;
            byte[] endM = {(byte)endCode, 0};
            if (uartDevice == null) return false;

            b = text.ToCharArray(0, text.Length);

            if (uartDevice.IsOpen)
            {
                try
                {
                    uartDevice.Write(b, 0, text.Length);
                    if (endCode >= 0)  uartDevice.Write(endM, 0, 1);

                    return true;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    return false;
                }
                
            }
            else
                return false;
        }

        public bool SendString(string text)
        {
            if (uartDevice == null) return false;

            if (uartDevice.IsOpen)
            {
                try
                {
                    uartDevice.Write(text);
                    return true;
                }
                catch(Exception ex)
                {
                    lastException = ex;
                    return false;
                }
                
            }
            else
                return false;
        }

        /// <summary>
        /// Only argument and timeout exceptions are caught and turned into false; other exceptions
        /// from Write reach the caller.
        /// </summary>
        public bool SendBinary(byte[] data, int offset, int len)
        {
            if (uartDevice == null) return false;

            if (uartDevice.IsOpen)
            {
                try
                {
                    uartDevice.Write(data, offset, len);
                    return true;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    lastException = ex;
                    return false;
                }
                catch (ArgumentException ex)
                {
                    lastException = ex;
                    return false;
                }
                catch (TimeoutException ex)
                {
                    lastException = ex;
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns an empty string when there is no port or the read fails. ReadLine waits, up to
        /// ReadTimeout, for the port's NewLine sequence.
        /// </summary>
        public string GetLine()
        {
            string recMsg;

            recMsg = string.Empty;
            if (uartDevice == null) return recMsg;

            try
            {
                recMsg = uartDevice.ReadLine();
            }
            catch (TimeoutException ex)
            {
                lastException = ex;
            }
            catch (Exception ex)
            {
                lastException = ex;
                
            }
            return recMsg;
        }

        /// <summary>
        /// Reads one char at a time until count chars have arrived, the char equals endCode, or a
        /// read throws. The count check runs first, and the terminator is kept in the result. For
        /// example, with endCode '\n', input "OK\n" returns "OK\n". With count 0 and endCode -1,
        /// only an exception such as a timeout ends the loop, and the text read so far is returned.
        /// </summary>
        public string GetText(int endCode = -1, int count = 0)
        {
            bool endMsg;
            char c;
            string recMsg;
            int rpos;

            recMsg = string.Empty;
            endMsg = false;
            if (uartDevice != null)
            {
                rpos = 0;
                do
                {
                    try
                    {
                        c = (char)uartDevice.ReadChar();
                        recMsg += c.ToString();
                        rpos++;
                        if ((count > 0) && (count == rpos))
                        {
                            endMsg = true;
                            break;
                        }
                        if ((endCode >= 0) && (c == endCode))
                        {
                            endMsg = true;
                            break;
                        }
                    }
                    catch (TimeoutException ex)
                    {
                        lastException = ex;
                        endMsg = true;
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        endMsg = true;
                    }

                } while (endMsg != true);
            }
            return recMsg;
        }


        /// <summary>
        /// Stores bytes from buf[offset] onward and returns how many were stored. It returns -1
        /// when nothing arrived before a timeout or end of stream, -2 for a full buffer or for
        /// another exception before any byte, and -3 with no port. For example, with endCode 0x0D,
        /// offset 0, a 16-byte buffer and input 'A','B',0x0D, it returns 3 with the terminator
        /// stored.
        /// </summary>
        public int GetByte(ref byte[] buf, int offset, int endCode = -1, int count = 0)
        {
            bool endMsg;

            int rx;
            int recCount;

            rx = 0;
            recCount = 0;

            endMsg = false;
            if (uartDevice == null)
            {
                return -3;
            }

            do
            {
                try
                {
                    rx = uartDevice.ReadByte();
                    // SerialPort.ReadByte returns -1 at the end of the stream. Bytes already
                    // stored are counted, and an empty read becomes -1.
                    if (rx == -1)
                    {
                        endMsg = true;
                        if (recCount <= 0)
                        {
                            recCount = -1;
                        }
                        break;
                    }

                    buf[offset + recCount] = (byte)rx;
                    recCount++;

                    // The buffer is full when offset + recCount reaches buf.Length. With a 4-byte
                    // buffer and offset 0, the fourth byte gives -2 even though all four were
                    // stored. This check also runs before the count check.
                    if (offset + recCount >= buf.Length)
                    {
                        recCount = -2;
                        endMsg = true;
                        break;
                    }

                    if ((count > 0) && (count == recCount))
                    {
                        endMsg = true;
                        break;
                    }
                    else if ((endCode >= 0) && (rx == endCode))
                    {
                        endMsg = true;
                        break;
                    }
                    
                    
                }
                catch (TimeoutException ex)
                {

                    lastException = ex;
                    endMsg = true;
                    // After a timeout, bytes already received keep their positive count, so
                    // partial data is returned.
                    if (recCount <= 0)
                    {
                        recCount = -1;
                    }
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    endMsg = true;
                    if (recCount <= 0)
                    {
                        recCount = -2;
                    }
                }

            } while (endMsg != true);
            return recCount;
        }
        /// <summary>
        /// Polls ReadByte until it returns endCode (default 0x45) and then returns true. Any result
        /// below -1 (no port, timeout, other error) returns false at once, so one timeout ends the
        /// wait. Byte 0 is skipped, so endCode 0 never matches. With loops 100 the loop breaks
        /// after 99 reads, and with waitforResponse false it makes one read. Thread.Sleep(0) yields
        /// the rest of the time slice between reads.
        /// </summary>
        bool CheckResponse(bool waitforResponse = true, int loops = 100, int endCode = 0x45)
        {
            do
            {
                Thread.Sleep(0);
                int ret = ReadByte();

                if (ret < (-1))
                {
                    return false;
                }
                else
                if (ret > 0)
                {
                    if (ret == endCode) return true;
                }

                loops--;
                if (loops <= 1) break;
            } while (waitforResponse != false);

            return false;
        }
        /// <summary>
        /// Returns the framework's port names, such as "COM3", or null if the lookup throws.
        /// </summary>
        public static List<string> GetActivePortsShortName()
        {
            List<string> ports = new List<string>();
            try
            {
                foreach (string name in System.IO.Ports.SerialPort.GetPortNames())
                {
                    ports.Add(name);
                }
            }
            catch (Exception)
            {
                ports.Clear();
                ports = null;
            }
            return ports;
        }

        /// <summary>
        /// Searches Win32_PnPEntity for names containing "COM" and keeps only captions containing
        /// "(COM", such as "USB Serial Device (COM4)". Each ManagementObject is disposed after its
        /// caption is read. Any WMI failure returns null instead of a partial list.
        /// </summary>
        public static List<string> GetActivePortsFullName()
        {
            List<string> ports = new List<string>{};

            object o = null;
            
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%COM%'");
                using ManagementObjectCollection mos = searcher.Get();
                foreach (ManagementObject mo in mos)
                {
                    o = mo["Caption"];
                    if (o != null )
                        {
                            if (o.ToString().Contains("(COM")) { ports.Add(mo["Caption"].ToString()); }
                        }
                    mo.Dispose();
                }
            }
            catch(Exception)
            {
                ports.Clear();
                ports = null;
            }

            
            return ports;
        }
        }
}
