using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace d2xx
{
    /// <summary>
    /// Thin wrapper over FTDI's D2XX library (ftd2xx.dll on Windows, libftd2xx.so on Linux). It
    /// holds one open handle at a time. Every FT_* status other than FT_OK is thrown as a
    /// D2xx_Exception.
    /// </summary>
    public class D2xxDriver
    {
        private const string D2XX = "ftd2xx";
        private const uint FT_OK = 0;

        [DllImport(D2XX)] private static extern uint FT_CreateDeviceInfoList(ref uint numdevs);
        [DllImport(D2XX)] private static extern uint FT_GetDeviceInfoDetail(uint index, ref uint flags, ref uint type, ref uint id, ref uint locid, byte[] serialnumber, byte[] description, ref IntPtr handle);
        [DllImport(D2XX)] private static extern uint FT_Open(int index, ref IntPtr handle);
        [DllImport(D2XX)] private static extern uint FT_Close(IntPtr handle);
        [DllImport(D2XX)] private static extern uint FT_GetDeviceInfo(IntPtr handle, ref uint type, ref uint id, byte[] serialnumber, byte[] description, IntPtr dummy);
        [DllImport(D2XX)] private static extern uint FT_ResetDevice(IntPtr handle);
        [DllImport(D2XX)] private static extern uint FT_SetBaudRate(IntPtr handle, uint baudrate);
        [DllImport(D2XX)] private static extern uint FT_SetDataCharacteristics(IntPtr handle, byte wordlength, byte stopbits, byte parity);
        [DllImport(D2XX)] private static extern uint FT_SetFlowControl(IntPtr handle, ushort flowcontrol, byte xon, byte xoff);
        [DllImport(D2XX)] private static extern uint FT_SetChars(IntPtr handle, byte eventchar, byte eventcharenabled, byte errorchar, byte errorcharenabled);
        [DllImport(D2XX)] private static extern uint FT_SetTimeouts(IntPtr handle, uint readtimeout, uint writetimeout);
        [DllImport(D2XX)] private static extern uint FT_SetLatencyTimer(IntPtr handle, byte latency);
        [DllImport(D2XX)] private static extern uint FT_SetUSBParameters(IntPtr handle, uint intransfersize, uint outtransfersize);
        [DllImport(D2XX)] private static extern uint FT_SetBitMode(IntPtr handle, byte mask, byte mode);
        [DllImport(D2XX)] private static extern uint FT_Purge(IntPtr handle, uint mask);
        [DllImport(D2XX)] private static extern uint FT_GetQueueStatus(IntPtr handle, ref uint rxbytes);
        [DllImport(D2XX)] private static extern uint FT_Read(IntPtr handle, byte[] buffer, uint toread, ref uint read);
        [DllImport(D2XX)] private static extern uint FT_Write(IntPtr handle, byte[] buffer, uint towrite, ref uint written);
        [DllImport(D2XX)] private static extern uint FT_EE_UASize(IntPtr handle, ref uint size);
        [DllImport(D2XX)] private static extern uint FT_EE_UARead(IntPtr handle, byte[] data, uint length, ref uint read);
        [DllImport(D2XX)] private static extern uint FT_EE_UAWrite(IntPtr handle, byte[] data, uint length);
        [DllImport(D2XX)] private static extern uint FT_GetDriverVersion(IntPtr handle, ref uint version);
        [DllImport(D2XX)] private static extern uint FT_GetLibraryVersion(ref uint version);

        private IntPtr handle = IntPtr.Zero;

        public class D2xx_Exception : Exception
        {
            public D2xx_Exception(string function, uint status)
                : base(String.Format("{0}: FT_STATUS {1}", function, status))
            {
            }
        }

        public class D2xx_DeviceList
        {
            public UInt32 Flags;
            public UInt32 ID;
            public UInt32 LocID;
            public string SerialNumber;
            public string Description;
            public UInt32 Index;
        }

        private static void Check(string function, uint status)
        {
            if (status != FT_OK)
                throw new D2xx_Exception(function, status);
        }

        private static string CString(byte[] data)
        {
            int n = Array.IndexOf(data, (byte)0);
            return Encoding.ASCII.GetString(data, 0, n < 0 ? data.Length : n);
        }

        public int D2xx_GetDeviceList(out List<D2xx_DeviceList> list)
        {
            uint n = 0;
            list = new List<D2xx_DeviceList>();
            Check("FT_CreateDeviceInfoList", FT_CreateDeviceInfoList(ref n));
            for (uint i = 0; i < n; i++)
            {
                D2xx_DeviceList dev = new D2xx_DeviceList();
                uint type = 0;
                byte[] serial = new byte[16], desc = new byte[64];
                IntPtr h = IntPtr.Zero;
                Check("FT_GetDeviceInfoDetail", FT_GetDeviceInfoDetail(i, ref dev.Flags, ref type, ref dev.ID, ref dev.LocID, serial, desc, ref h));
                dev.SerialNumber = CString(serial);
                dev.Description = CString(desc);
                dev.Index = i;
                list.Add(dev);
            }
            return (int)n;
        }

        public void D2xx_Connect(int index)
        {
            IntPtr h = IntPtr.Zero;
            Check("FT_Open", FT_Open(index, ref h));
            this.handle = h;
        }

        /// <summary>
        /// Closing without an open handle does nothing.
        /// </summary>
        public void D2xx_Disconnect()
        {
            if (this.handle == IntPtr.Zero)
                return;
            Check("FT_Close", FT_Close(this.handle));
            this.handle = IntPtr.Zero;
        }

        /// <summary>
        /// Same order as FT_GetDeviceInfo: the device type first, then the VID/PID word.
        /// </summary>
        public void D2xx_GetDeviceInfo(out UInt32 type, out UInt32 id, out string serialnumber, out string description)
        {
            uint t = 0, i = 0;
            byte[] serial = new byte[16], desc = new byte[64];
            Check("FT_GetDeviceInfo", FT_GetDeviceInfo(this.handle, ref t, ref i, serial, desc, IntPtr.Zero));
            type = t;
            id = i;
            serialnumber = CString(serial);
            description = CString(desc);
        }

        public void D2xx_ResetDevice()
        {
            Check("FT_ResetDevice", FT_ResetDevice(this.handle));
        }

        public void D2xx_SetBaudRate(int baudrate)
        {
            Check("FT_SetBaudRate", FT_SetBaudRate(this.handle, (uint)baudrate));
        }

        public void D2xx_SetDataCharacteristics(byte wordlength, byte stopbits, byte parity)
        {
            Check("FT_SetDataCharacteristics", FT_SetDataCharacteristics(this.handle, wordlength, stopbits, parity));
        }

        public void D2xx_SetFlowControl(ushort flowcontrol, byte xon, byte xoff)
        {
            Check("FT_SetFlowControl", FT_SetFlowControl(this.handle, flowcontrol, xon, xoff));
        }

        public void D2xx_SetChars(byte eventchar, byte eventcharenabled, byte errorchar, byte errorcharenabled)
        {
            Check("FT_SetChars", FT_SetChars(this.handle, eventchar, eventcharenabled, errorchar, errorcharenabled));
        }

        public void D2xx_SetTimeouts(uint readtimeout, uint writetimeout)
        {
            Check("FT_SetTimeouts", FT_SetTimeouts(this.handle, readtimeout, writetimeout));
        }

        public void D2xx_SetLatencyTimer(byte latency)
        {
            Check("FT_SetLatencyTimer", FT_SetLatencyTimer(this.handle, latency));
        }

        public void D2xx_SetUSBParameters(uint intransfersize, uint outtransfersize)
        {
            Check("FT_SetUSBParameters", FT_SetUSBParameters(this.handle, intransfersize, outtransfersize));
        }

        public void D2xx_SetBitMode(byte mask, byte mode)
        {
            Check("FT_SetBitMode", FT_SetBitMode(this.handle, mask, mode));
        }

        public void D2xx_Purge(uint mask)
        {
            Check("FT_Purge", FT_Purge(this.handle, mask));
        }

        public uint D2xx_GetQueueStatus()
        {
            uint n = 0;
            Check("FT_GetQueueStatus", FT_GetQueueStatus(this.handle, ref n));
            return n;
        }

        /// <summary>
        /// Returns the number of bytes read, 0 when the read timeout passed with nothing.
        /// </summary>
        public int D2xx_Read(byte[] buffer, int count)
        {
            uint n = 0;
            Check("FT_Read", FT_Read(this.handle, buffer, (uint)Math.Min(count, buffer.Length), ref n));
            return (int)n;
        }

        public int D2xx_Read(byte[] buffer)
        {
            return D2xx_Read(buffer, buffer.Length);
        }

        public int D2xx_Write(byte[] data, int count)
        {
            uint n = 0;
            Check("FT_Write", FT_Write(this.handle, data, (uint)count, ref n));
            return (int)n;
        }

        public int D2xx_EE_UASize()
        {
            uint n = 0;
            Check("FT_EE_UASize", FT_EE_UASize(this.handle, ref n));
            return (int)n;
        }

        public byte[] D2xx_EE_UARead()
        {
            uint n = 0;
            byte[] data = new byte[D2xx_EE_UASize()];
            Check("FT_EE_UARead", FT_EE_UARead(this.handle, data, (uint)data.Length, ref n));
            return data;
        }

        public void D2xx_EE_UAWrite(byte[] data)
        {
            Check("FT_EE_UAWrite", FT_EE_UAWrite(this.handle, data, (uint)data.Length));
        }

        /// <summary>
        /// D2XX packs a version as 0x00MMmmbb: major, minor and build.
        /// </summary>
        private static void SplitVersion(uint version, ref int major, ref int minor, ref int build)
        {
            major = (int)((version >> 16) & 0xFF);
            minor = (int)((version >> 8) & 0xFF);
            build = (int)(version & 0xFF);
        }

        public void D2xx_GetDriverVersion(ref int major, ref int minor, ref int build)
        {
            uint v = 0;
            Check("FT_GetDriverVersion", FT_GetDriverVersion(this.handle, ref v));
            SplitVersion(v, ref major, ref minor, ref build);
        }

        public void D2xx_GetDllVersion(ref int major, ref int minor, ref int build)
        {
            uint v = 0;
            Check("FT_GetLibraryVersion", FT_GetLibraryVersion(ref v));
            SplitVersion(v, ref major, ref minor, ref build);
        }
    }
}
