/*
 * Wraps a D2XX USB serial driver so callers can list, open, configure and exchange bytes with the
 * two device types whose IDs appear here, turning every driver error into a TTR_Exception with a
 * numeric code. A single Driver instance is shared by all members, and the connected flag and
 * _connecteddevice record which unit is open. Connect (any overload) must succeed before
 * ReceiveData, TransmittData or the user-area calls, which otherwise throw ERR_NOTCONNECTED.
 * cmdmaker builds big-endian payloads, optionally prefixed with a CRC from computecrc16, and the
 * static Extract helpers read the same layouts back from received bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading;
using d2xx;

namespace Dormelia
{
    public class ttrbase
    {
        /// <summary>
        /// Progress callback: progress is a fraction, and the bool result is passed back to whoever
        /// invoked the callback.
        /// </summary>
        public delegate bool DownloadProgress(double progress, object ctx);

        /// <summary>
        /// Context for DownloadProgress_SO_cb that maps one stage's 0..1 progress onto a slice of
        /// an overall range, using offset as the slice start and slope as its width.
        /// </summary>
        protected class DownloadProgress_SO_CTX
        {
            public DownloadProgress prog = null;
            public object ctx = null;
            public double offset = 0;
            public double slope = 0;
        }

        /// <summary>
        /// Exception raised for every failure in this class; ErrorCode holds one of the ERR_
        /// constants, and driver failures pass the driver exception as the extra object.
        /// </summary>
        public class TTR_Exception : Exception
        {
            public const int ERR_NONE = 0x0;
            public const int ERR_D2XX = 0x1;
            public const int ERR_TIMEOUT = 0x2;
            public const int ERR_INVALIDRESPONSE = 0x3;
            public const int ERR_DEVICENOTFOUND = 0x4;
            public const int ERR_BSL = 0x5;
            public const int ERR_INVALIDPARAMETER = 0x6;
            public const int ERR_CALCRCFAIL = 0x7;
            public const int ERR_CONFIGCRCFAIL = 0x8;
            public const int ERR_LOCKED = 0x9;
            public const int ERR_DATACORRUPT = 0xA;
            public const int ERR_NOTERASED = 0xB;
            public const int ERR_UNSUPPORTED = 0xC;
            public const int ERR_NOTCONNECTED = 0xD;
            public const int ERR_DEVICEINUSE = 0xE;
            public const int ERR_VERIFYFAILED = 0xF;
            public const int ERR_INFOCRCFAIL = 0x10;
            public const int ERR_INVALIDCONFIG = 0x11;
            public const int ERR_ABORT = 0x12;
            public const int ERR_INITTIMECRCFAIL = 0x13;
            public const int ERR_CRCFAIL = 0x14;

            /// <summary>
            /// Optional detail appended by ToString, usually the wrapped driver exception.
            /// </summary>
            private Object extraInfo;
            private int errcode;

            public int ErrorCode
            {
                get { return errcode; }
            }

            public TTR_Exception(string message, int code)
                : base(message)
            {
                this.extraInfo = null;
                this.errcode = code;
            }

            public TTR_Exception(string message, int code, Object extra)
                : base(message)
            {
                this.extraInfo = extra;
                this.errcode = code;
            }

            public override string ToString()
            {
                // The code is printed in decimal, so ERR_DATACORRUPT (0xA) appears as 10.
                string ret = "TTR_Exception: " + errcode.ToString() + " : " + Message;
                if (extraInfo != null)
                    ret += "\n" + extraInfo.ToString();
                return ret;
            }

        };

        /// <summary>
        /// Snapshot of one enumerated unit, filled by ListDevices and used by Connect to choose
        /// which index to open.
        /// </summary>
        public class TTRDevice
        {
            /// <summary>
            /// These values equal VIDPID and VIDPID2, so every device ListDevices returns maps to
            /// one of the two names in DeviceName.
            /// </summary>
            public const uint DeviceType_GP1 = 0x04025358;
            public const uint DeviceType_GP2 = 0x04025359;

            public int Index = 0;
            public string SerialNumber = "";
            public string Description = "";
            public UInt32 DevID = 0;
            public UInt32 LocID = 0;
            public bool Open = false;

            public TTRDevice() { }

            public TTRDevice(string SerialNumber, string Description, UInt32 DevID, UInt32 LocID, bool Open, int Index)
            {
                this.SerialNumber = SerialNumber;
                this.Description = Description;
                this.DevID = DevID;
                this.LocID = LocID;
                this.Open = Open;
                this.Index = Index;
            }

            public string DeviceName
            {
                get
                {
                    if (this.DevID == DeviceType_GP1) return "Dormelia GP1";
                    if (this.DevID == DeviceType_GP2) return "Dormelia GP2";
                    return "Unknown";
                }
            }

            public override string ToString()
            {
                string str = "";
                str += String.Format("SerialNumber = {0}\n", this.SerialNumber);
                str += String.Format("Description  = {0}\n", this.Description);
                str += String.Format("DevID        = {0:X8} - {1}\n", this.DevID, DeviceName);
                str += String.Format("LocID        = {0:X}\n", this.LocID);
                str += String.Format("Open         = {0}\n", this.Open);
                str += String.Format("Index        = {0}\n", this.Index);

                return str;
            }

            /// <summary>
            /// Compares all six fields, Index and Open included, so the same unit listed once while
            /// closed and again while open compares unequal. Two nulls are equal through
            /// ReferenceEquals, and exactly one null is unequal.
            /// </summary>
            static private bool comparequal(TTRDevice T1, TTRDevice T2)
            {
                if (Object.ReferenceEquals(T1, T2)) return true;
                if (((object)T1 == null) || ((object)T2 == null)) return false;
                if (T1.Index != T2.Index) return false;
                if (T1.SerialNumber != T2.SerialNumber) return false;
                if (T1.Description != T2.Description) return false;
                if (T1.DevID != T2.DevID) return false;
                if (T1.LocID != T2.LocID) return false;
                if (T1.Open != T2.Open) return false;

                return true;
            }

            static public bool operator ==(TTRDevice T1, TTRDevice T2)
            {
                return comparequal(T1, T2);
            }

            static public bool operator !=(TTRDevice T1, TTRDevice T2)
            {
                return !comparequal(T1, T2);
            }

            /// <summary>
            /// A non-null object of another type compares as null, so it is not equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return (this == (obj as TTRDevice));
            }

            public override int GetHashCode()
            {
                // Combines the same six fields that comparequal checks, so objects that compare
                // equal get the same hash.
                return HashCode.Combine(Index, SerialNumber, Description, DevID, LocID, Open);
            }

        };

        protected const UInt32 VIDPID = 0x04025358;
        protected const UInt32 VIDPID2 = 0x04025359;
        /// <summary>
        /// Baud rate applied in DeviceConnect.
        /// </summary>
        protected const int BAUD_TTR = 125000;

        /// <summary>
        /// Field widths in bytes, used to step through a stored block.
        /// </summary>
        public const int CrcSize = 2;
        public const int BoolType8Size = 1;
        public const int WordSize = 2;
        public const int ByteSize = 1;
        public const int LongSize = 4;

        /// <summary>
        /// Rescales a stage's progress before forwarding it, for example with offset 0.5, slope 0.5
        /// and progress 0.4 it reports 0.7. The result is capped at 1.0, and false is returned when
        /// ctx is not a DownloadProgress_SO_CTX or has no callback.
        /// </summary>
        protected bool DownloadProgress_SO_cb(double progress, Object ctx)
        {
            if (ctx is DownloadProgress_SO_CTX)
            {
                DownloadProgress_SO_CTX c = (DownloadProgress_SO_CTX)ctx;
                if (c.prog != null)
                {
                    return c.prog(Math.Min(c.offset + (c.slope * progress), 1.0), c.ctx);
                }
            }

            return false;
        }


        /// <summary>
        /// One driver instance per object, so each ttrbase holds at most one open device at a time.
        /// </summary>
        protected D2xxDriver Driver = new D2xxDriver();

        /// <summary>
        /// Accumulates a command payload byte by byte. Multi-byte values are written most
        /// significant byte first, matching the Extract helpers.
        /// </summary>
        public class cmdmaker
        {
            private List<byte> cmd = new List<byte>();

            public cmdmaker() { }

            public void Clear()
            {
                this.cmd.Clear();
            }

            /// <summary>
            /// Stores DateTime.ToBinary as eight bytes; ExtractDateTimeS64 reverses it with
            /// FromBinary.
            /// </summary>
            public void add_datetime_s64(DateTime date)
            {
                this.add_s64(date.ToBinary());
            }

            /// <summary>
            /// The invariant format is 19 characters long, so a shorter length cuts the text and
            /// ExtractDateTime will then fail to parse it.
            /// </summary>
            public void add_datetime(DateTime date, int length)
            {
                add_string(date.ToString("MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo), length);
            }

            /// <summary>
            /// Writes exactly length bytes, truncating or zero-padding: add_string("AB", 4) gives
            /// 41 42 00 00, and add_string("ABCDEF", 4) gives 41 42 43 44.
            /// </summary>
            public void add_string(string data, int length)
            {
                byte[] cstr = new byte[length];
                ASCIIEncoding a = new ASCIIEncoding();
                int l = length > data.Length ? data.Length : length;

                for (int i = 0; i < length; i++) cstr[i] = 0;

                a.GetBytes(data, 0, l, cstr, 0);
                this.add_array(cstr);
            }

            public void add_u8(byte data)
            {
                this.cmd.Add(data);
            }

            public void add_bool_u8(bool data)
            {
                this.cmd.Add(data ? (byte)1 : (byte)0);
            }

            /// <summary>
            /// Big-endian: 0x1234 becomes 0x12 then 0x34.
            /// </summary>
            public void add_u16(UInt16 data)
            {
                this.cmd.Add((byte)((data >> 8) & 0xFF));
                this.cmd.Add((byte)(data & 0xFF));
            }

            public void add_s16(Int16 data)
            {
                this.cmd.Add((byte)((data >> 8) & 0xFF));
                this.cmd.Add((byte)(data & 0xFF));
            }

            public void add_u32(UInt32 data)
            {
                this.cmd.Add((byte)((data >> 24) & 0xFF));
                this.cmd.Add((byte)((data >> 16) & 0xFF));
                this.cmd.Add((byte)((data >> 8) & 0xFF));
                this.cmd.Add((byte)(data & 0xFF));
            }

            public void add_s64(Int64 data)
            {
                this.cmd.Add((byte)((data >> 56) & 0xFF));
                this.cmd.Add((byte)((data >> 48) & 0xFF));
                this.cmd.Add((byte)((data >> 40) & 0xFF));
                this.cmd.Add((byte)((data >> 32) & 0xFF));
                this.cmd.Add((byte)((data >> 24) & 0xFF));
                this.cmd.Add((byte)((data >> 16) & 0xFF));
                this.cmd.Add((byte)((data >> 8) & 0xFF));
                this.cmd.Add((byte)(data & 0xFF));
            }

            public void add_array(byte[] data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    this.cmd.Add(data[i]);
                }
            }

            /// <summary>
            /// Copies at most count bytes and never reads past data, so a count larger than the
            /// array adds only data.Length bytes.
            /// </summary>
            public void add_array(byte[] data, int count)
            {
                for (int i = 0; i < Math.Min(data.Length, count); i++)
                {
                    this.cmd.Add(data[i]);
                }
            }

            public void add_pad(byte pad, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    this.cmd.Add(pad);
                }
            }

            public byte[] ToArray()
            {
                return this.cmd.ToArray();
            }

            /// <summary>
            /// Returns the two CRC bytes first, high byte first, followed by the payload. The CRC
            /// covers the payload only, which is the layout GetProcessString checks.
            /// </summary>
            public byte[] ToArrayCRC()
            {
                byte[] data = this.cmd.ToArray();
                byte[] dataout = new byte[data.Length + 2];
                ushort crc = computecrc16(data, 0);

                dataout[0] = (byte)((crc >> 8) & 0xFF);
                dataout[1] = (byte)(crc & 0xFF);

                Array.Copy(data, 0, dataout, 2, data.Length);

                return dataout;
            }
        };

        /// <summary>
        /// Any positive value makes TransmittData send one byte at a time; negative values are
        /// stored as 0.
        /// </summary>
        public int ByteGap
        {
            get
            {
                return this.bytegap;
            }
            set
            {
                if (value < 0)
                    this.bytegap = 0;
                else
                    this.bytegap = value;
            }
        }

        public bool Connected
        {
            get
            {
                return this.connected;
            }
        }

        public TTRDevice ConnectedDevice
        {
            get
            {
                return this._connecteddevice;
            }
        }

        protected TTRDevice _connecteddevice = new TTRDevice();
        protected bool connected = false;
        private int bytegap = 0;
        private int debuglevel = 0;

        /// <summary>
        /// Threshold for hexprint: receive and bulk-transmit dumps appear at 3 or higher,
        /// byte-paced transmit dumps at 2 or higher. Negative values clamp to 0.
        /// </summary>
        public int DebugLevel
        {
            get { return this.debuglevel; }
            set
            {
                if (value < 0)
                    debuglevel = 0;
                else
                    debuglevel = value;
            }
        }

        /// <summary>
        /// 16-entry lookup table for computecrc16, which handles each data byte as two 4-bit steps.
        /// </summary>
        private static UInt16[] crc16_table = {
		0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
		0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };


        /// <summary>
        /// Builds a string with both the driver and DLL versions.
        /// </summary>
        public string D2XXVersion()
        {
            string ret = "";
            int major = 0, minor = 0, build = 0;

            try
            {
                this.Driver.D2xx_GetDriverVersion(ref major, ref minor, ref build);
                ret += String.Format("Driver:{0}.{1}.{2}", major, minor, build);
                // Reset so the DLL triple starts from zero and not from the driver's values.
                major = 0; minor = 0; build = 0;
                this.Driver.D2xx_GetDllVersion(ref major, ref minor, ref build);
                ret += String.Format(" - Dll:{0}.{1}.{2}", major, minor, build);
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("D2XXVersion", TTR_Exception.ERR_D2XX, e);
            }

            return ret;
        }

        protected void Purge()
        {
            try
            {
                this.Driver.D2xx_Purge(3);
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("Purge", TTR_Exception.ERR_D2XX, e);
            }
        }

        /// <summary>
        /// Reads the identity of the device just opened and accepts it only if its ID is one of the
        /// two supported ones and both ID and serial number match what was listed, which catches a
        /// different unit appearing at the same index.
        /// </summary>
        private bool VerifyDevice(TTRDevice Device)
        {
            UInt32 type;
            UInt32 devid;
            string serialnumber;
            string desc;
            this.Driver.D2xx_GetDeviceInfo(out type, out devid, out serialnumber, out desc);
            if ((devid != VIDPID) && (devid != VIDPID2)) return false;
            if (Device.DevID != devid) return false;
            if (Device.SerialNumber != serialnumber) return false;
            return true;
        }

        /// <summary>
        /// Opens the first listed device whose ID and serial both match. An empty list and a list
        /// with no match both throw ERR_DEVICENOTFOUND, with different messages.
        /// </summary>
        public virtual void Connect(UInt32 DeviceType, string SerialNumber)
        {
            List<TTRDevice> TTRList = this.ListDevices();
            if (TTRList.Count == 0)
                throw new TTR_Exception("Connect: No TTR Devices Found", TTR_Exception.ERR_DEVICENOTFOUND);

            foreach (TTRDevice device in TTRList)
            {
                if ((device.DevID == DeviceType) && (device.SerialNumber == SerialNumber))
                {
                    this.Connect(device);
                    return;
                }
            }

            throw new TTR_Exception("Connect: Specified TTR Device Not Found", TTR_Exception.ERR_DEVICENOTFOUND);
        }

        /// <summary>
        /// Opens whichever supported device the driver lists first.
        /// </summary>
        public virtual void Connect()
        {
            List<TTRDevice> TTRList = this.ListDevices();

            if (TTRList.Count == 0)
                throw new TTR_Exception("Connect: No TTR Devices Found", TTR_Exception.ERR_DEVICENOTFOUND);

            this.Connect(TTRList[0]);
            return;
        }

        public virtual void Connect(TTRDevice Device)
        {
            this.DeviceConnect(Device);
        }

        /// <summary>
        /// When the same device, equal in all fields, is already open this returns without touching
        /// the link; a different one is disconnected first.
        /// </summary>
        protected void DeviceConnect(TTRDevice Device)
        {
            try
            {
                if (this.connected)
                {
                    if (this._connecteddevice == Device)
                        return;
                    else
                        this.Disconnect();
                }

                this.Driver.D2xx_Connect(Device.Index);
                // A TTR_Exception thrown here is not a D2xx_Exception, so it passes through the
                // catch below unchanged after the explicit disconnect.
                if (!VerifyDevice(Device))
                {
                    this.Driver.D2xx_Disconnect();
                    throw new TTR_Exception("Connect: Invalid TTR Device", TTR_Exception.ERR_DEVICENOTFOUND);
                }
                // Configures the port in this order, ending with a purge so no stale bytes are
                // read later. The connected state is recorded only after every step has succeeded.
                this.Driver.D2xx_ResetDevice();
                this.Driver.D2xx_SetBaudRate(BAUD_TTR);
                this.Driver.D2xx_SetDataCharacteristics(8, 1, 0);
                this.Driver.D2xx_SetFlowControl(0x0, 0x0, 0x0);
                this.Driver.D2xx_SetChars(0xF2, 0x00, 0xFF, 0x0);
                this.Driver.D2xx_SetTimeouts(1000, 1000);
                this.Driver.D2xx_SetLatencyTimer(1);
                this.Driver.D2xx_SetUSBParameters(4096, 4096);
                this.Driver.D2xx_SetBitMode(0x0, 0x0);
                this.Driver.D2xx_Purge(3);

                this._connecteddevice = Device;
                this.connected = true;
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                // A handle opened before the failing call is closed, so the unit is not left in use.
                this.Driver.D2xx_Disconnect();
                throw new TTR_Exception("Connect", TTR_Exception.ERR_D2XX, e);
            }
        }

        public int GetUASize()
        {
            if (!this.connected)
                throw new TTR_Exception("GetUASize: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

            return this.Driver.D2xx_EE_UASize();
        }

        public void SetProcessString(string procstr)
        {
            if (!this.connected)
                throw new TTR_Exception("SetProcessString: Device not connected", TTR_Exception.ERR_NOTCONNECTED);
            // The user area must hold 25 bytes: a 2-byte CRC plus the 23-byte string.
            if (this.GetUASize() < 25)
                throw new TTR_Exception("SetProcessString: FTDI User Area too small", TTR_Exception.ERR_INVALIDPARAMETER);

            cmdmaker cmd = new cmdmaker();
            // The string is cut or zero-padded to exactly 23 bytes before the CRC is added.
            cmd.add_string(procstr, 23);

            this.Driver.D2xx_EE_UAWrite(cmd.ToArrayCRC());
        }

        public string GetProcessString()
        {
            if (!this.connected)
                throw new TTR_Exception("GetProcessString: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

            byte[] data = this.Driver.D2xx_EE_UARead();
            // A stored CRC that does not match bytes 2..24 returns an empty string and no
            // exception, so unwritten or damaged areas read as "".
            if (computecrc16(data, 2, 23) != ExtractU16(data, 0))
                return "";

            return ExtractString(data, 2, 23);
        }

        /// <summary>
        /// The state fields are cleared only after the driver call returns, so a failing disconnect
        /// leaves Connected true.
        /// </summary>
        public virtual void Disconnect()
        {
            try
            {
                this.Driver.D2xx_Disconnect();
                this._connecteddevice = new TTRDevice();
                this.connected = false;
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("Disconnect", TTR_Exception.ERR_D2XX, e);
            }
        }

        /// <summary>
        /// Keeps reading until count bytes are in Data, with count cut to Data.Length. If any pass
        /// reads nothing it returns 0, even when earlier chunks were already copied, and a count of
        /// 0 also returns 0.
        /// </summary>
        public int ReceiveData(byte[] Data, int count)
        {
            byte[] Data1 = new byte[Math.Min(count, Data.Length)];
            int offset = 0;
            int ret = 0;

            if (Data.Length < count)
                count = Data.Length;

            do
            {
                ret = this.ReceiveData(Data1);
                if (ret == 0)
                    return 0;

                Array.Copy(Data1, 0, Data, offset, ret);
                offset += ret;
                // Shrinks the scratch buffer to the bytes still needed, so the next pass cannot
                // overrun Data: with count 10 and 4 bytes received it becomes 6 long.
                Array.Resize(ref Data1, count - offset);

            } while (offset < count);
            return offset;
        }

        /// <summary>
        /// Returns as soon as some bytes arrive and does not wait to fill Data. A count of 0 means
        /// the single-byte wait read nothing.
        /// </summary>
        public int ReceiveData(byte[] Data)
        {
            int read;
            byte[] Data1 = new byte[1];
            int i;
            int count = 0;

            if (!this.connected)
                throw new TTR_Exception("ReceiveData: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

            if (Data.Length < 1)
                return 0;

            try
            {
                // Bytes already queued are read directly, at most Data.Length of them.
                read = (int)this.Driver.D2xx_GetQueueStatus();
                if (read > 0)
                {
                    if (read > Data.Length)
                        read = Data.Length;
                    read = this.Driver.D2xx_Read(Data, read);
                    count += read;
                }
                else
                {
                    // With nothing queued, a one-byte read waits for the first byte; anything that
                    // arrived meanwhile is then read into the rest of Data.
                    read = this.Driver.D2xx_Read(Data1);
                    count += read;
                    if (read > 0)
                    {
                        Data[0] = Data1[0];
                        if (Data.Length > 1)
                        {
                            read = (int)this.Driver.D2xx_GetQueueStatus();
                            if (read > 0)
                            {
                                if (read > (Data.Length - 1))
                                    read = Data.Length - 1;
                                Data1 = new byte[read];
                                read = this.Driver.D2xx_Read(Data1);
                                count += read;
                                for (i = 0; i < read; i++)
                                {
                                    Data[i + 1] = Data1[i];
                                }
                            }
                        }
                    }
                }
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("ReceiveData", TTR_Exception.ERR_D2XX, e);
            }

            hexprint(3, "ReceiveData", Data, count);
            return count;
        }

        public int TransmittData(byte Data)
        {
            byte[] Data_array = new byte[1];
            Data_array[0] = Data;
            return this.TransmittData(Data_array, 1);
        }

        public int TransmittData(byte[] Data)
        {
            return this.TransmittData(Data, Data.Length);
        }

        /// <summary>
        /// Both paths throw ERR_D2XX when fewer bytes are written than requested and return count
        /// on success.
        /// </summary>
        public int TransmittData(byte[] Data, int count)
        {
            if (!this.connected)
                throw new TTR_Exception("TransmittData: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

            if (this.bytegap > 0)
            {
                return this.TransmittData_b(Data, count);
            }
            else
            {
                return this.TransmittData_p(Data, count);
            }
        }

        private int TransmittData_p(byte[] Data, int count)
        {
            int n = 0;

            try
            {
                hexprint(3, "TransmittData", Data, count);
                n = this.Driver.D2xx_Write(Data, count);
                if (n != count)
                    throw new TTR_Exception("TransmittData: Did not send all specified data", TTR_Exception.ERR_D2XX);
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("TransmittData", TTR_Exception.ERR_D2XX, e);
            }
            return n;
        }

        /// <summary>
        /// Writes each byte alone with a fixed 10 ms sleep after it; the ByteGap value only selects
        /// this path and does not set the pause.
        /// </summary>
        private int TransmittData_b(byte[] Data, int count)
        {
            int n = 0;
            int c = 0;
            int i;
            byte[] Data_array = new byte[1];

            try
            {
                hexprint(2, "TransmittData", Data, count);
                for (i = 0; i < count; i++)
                {
                    Data_array[0] = Data[i];
                    n = this.Driver.D2xx_Write(Data_array, 1);
                    if (n != 1)
                        throw new TTR_Exception("TransmittData: Did not send all specified data", TTR_Exception.ERR_D2XX);

                    c++;
                    Thread.Sleep(10);
                }

                if (c != count)
                    throw new TTR_Exception("TransmittData: Did not send all specified data", TTR_Exception.ERR_D2XX);
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("TransmittData", TTR_Exception.ERR_D2XX, e);
            }
            return c;
        }

        /// <summary>
        /// Keeps only entries whose ID matches VIDPID or VIDPID2 and returns an empty list when
        /// nothing matches. Bit 0 of the driver flags becomes Open.
        /// </summary>
        public List<TTRDevice> ListDevices()
        {
            int n = 0;
            List<D2xxDriver.D2xx_DeviceList> DeviceList = new List<D2xxDriver.D2xx_DeviceList>();
 
            List<TTRDevice> TTRList = new List<TTRDevice>();
            TTRDevice tmpTTR;

            try
            {
                n = this.Driver.D2xx_GetDeviceList(out DeviceList);
            }
            catch (D2xxDriver.D2xx_Exception e)
            {
                throw new TTR_Exception("ListDevices", TTR_Exception.ERR_D2XX, e);
            }

            if (n > 0)
            {
                foreach (D2xxDriver.D2xx_DeviceList device in DeviceList)
                {
                    if ((device.ID == VIDPID) || (device.ID == VIDPID2))
                    {
                        string SerialNumber = device.SerialNumber;
                        string Desc = device.Description;
                        UInt32 DevID = device.ID;
                        UInt32 LocID = device.LocID;
                        bool Open = ((device.Flags & 1) != 0) ? true : false;
                        int Index = (int)device.Index;

                        tmpTTR = new TTRDevice(SerialNumber, Desc, DevID, LocID, Open, Index);
                        TTRList.Add(tmpTTR);
                    }
                }
            }

            return TTRList;
        }

        protected void hexprint(int dbl, string function, byte[] Data)
        {
            hexprint(dbl, function, Data, 0, Data.Length);
        }

        protected void hexprint(int dbl, string function, byte[] Data, int count)
        {
            hexprint(dbl, function, Data, 0, count);
        }

        /// <summary>
        /// Prints count bytes starting at idx as hex, and only when DebugLevel is at least dbl.
        /// </summary>
        protected void hexprint(int dbl, string function, byte[] Data, int idx, int count)
        {
            if (this.debuglevel >= dbl)
            {
                int i;
                Console.Write("{0}({1}): ", function, count);
                for (i = 0; i < count; i++)
                {
                    Console.Write("{0:X2} ", Data[idx + i]);
                }
                Console.Write("\n");
            }
        }

        /// <summary>
        /// Returns false, with dt set to default, when the text is not exactly in the format
        /// add_datetime writes.
        /// </summary>
        protected static bool ExtractDateTime(byte[] Data, int index, int length, out DateTime dt)
        {
            string ts = ExtractString(Data, index, length);
            return DateTime.TryParseExact(ts, "MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt);
        }

        protected static DateTime ExtractDateTimeS64(byte[] Data, int index)
        {
            return DateTime.FromBinary(ExtractS64(Data, index));
        }

        /// <summary>
        /// Decodes length ASCII bytes and stops at the first zero byte, so the padding added by
        /// add_string is dropped.
        /// </summary>
        protected static string ExtractString(byte[] Data, int index, int length)
        {
            string str;
            int n = 0;
            ASCIIEncoding a = new ASCIIEncoding();

            str = a.GetString(Data, index, length);

            n = str.IndexOfAny("\0".ToCharArray());
            if (n >= 0)
            {
                str = str.Substring(0, n);
            }

            return str;
        }

        protected static byte[] ExtractArray(byte[] Data, int index, int length)
        {
            byte[] Array = new byte[length];
            System.Array.Copy(Data, index, Array, 0, length);
            return Array;
        }

        protected static bool ExtractBoolU8(byte[] Data, int index)
        {
            return (Data[index] != 0) ? true : false;
        }

        /// <summary>
        /// The byte pair is built as an int and then narrowed, so FF FE gives -2.
        /// </summary>
        protected static Int16 ExtractS16(byte[] Data, int index)
        {
            return (Int16)((Data[index + 0] << 8) | (Data[index + 1]));
        }

        protected static byte ExtractU8(byte[] Data, int index)
        {
            return Data[index + 0];
        }

        protected static UInt16 ExtractU16(byte[] Data, int index)
        {
            return (UInt16)((Data[index + 0] << 8) | (Data[index + 1]));
        }

        /// <summary>
        /// Bytes 80 00 00 01 give 0x80000001; ExtractS32 reads the same bytes as a negative value.
        /// </summary>
        protected static UInt32 ExtractU32(byte[] Data, int index)
        {
            return (UInt32)((Data[index + 0] << 24) | (Data[index + 1] << 16) | (Data[index + 2] << 8) | (Data[index + 3]));
        }

        protected static Int32 ExtractS32(byte[] Data, int index)
        {
            return (Data[index + 0] << 24) | (Data[index + 1] << 16) | (Data[index + 2] << 8) | (Data[index + 3]);
        }

        protected static Int64 ExtractS64(byte[] Data, int index)
        {
            // Each byte is widened to Int64 before shifting, so the 56- and 48-bit shifts keep
            // every bit.
            return (
                ((Int64)Data[index + 0] << 56) |
                ((Int64)Data[index + 1] << 48) |
                ((Int64)Data[index + 2] << 40) |
                ((Int64)Data[index + 3] << 32) |
                ((Int64)Data[index + 4] << 24) |
                ((Int64)Data[index + 5] << 16) |
                ((Int64)Data[index + 6] << 8) |
                ((Int64)Data[index + 7]));
        }

        /// <summary>
        /// CRC over everything from start to the end of the array.
        /// </summary>
        public static ushort computecrc16(byte[] data, int start)
        {
            return computecrc16(data, start, data.Length - start);
        }

        /// <summary>
        /// Starts at 0 and consumes each byte low nibble first, then high nibble: every step shifts
        /// the CRC right by 4 and XORs in table entries chosen by the old low nibble and the data
        /// nibble. An empty range returns 0.
        /// </summary>
        public static ushort computecrc16(byte[] data, int start, int count)
        {
            ushort CRC = 0;
            int temp;
            for (int i = start; i < (start + count); i++)
            {
                temp = crc16_table[CRC & 0xF];
                CRC = (ushort)((CRC >> 4) & 0xFFF);
                CRC = (ushort)(CRC ^ temp ^ crc16_table[(data[i] >> 0) & 0xF]);

                temp = crc16_table[CRC & 0xF];
                CRC = (ushort)((CRC >> 4) & 0xFFF);
                CRC = (ushort)(CRC ^ temp ^ crc16_table[(data[i] >> 4) & 0xF]);
            }

            return CRC;
        }

    };

};
