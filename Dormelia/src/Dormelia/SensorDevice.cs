/*
 * Wraps a sensor device's command protocol. Most device methods check the connection, pack their
 * arguments into a byte payload, send it with one command code through ExecuteFunction, log the
 * reply with hexprint, and throw a TTR_Exception when the reply length or status byte is not the
 * one expected. Hand-packed multi-byte values go out big-endian. Connecting goes through
 * Connect(TTRDevice, string): it opens the link, flushes DeviceCache, rejects firmware newer than
 * VERSIONSUPPORT and requires the password when LockDevice returns true, disconnecting on any
 * failure. The per-device query overloads reuse the open link when it already points at the given
 * device, and otherwise open a temporary SensorDevice for that one call.
 */
using System;
using System.Collections.Generic;

namespace Dormelia {
	public partial class SensorDevice : sdcomm {
        
        /// <summary>
        /// Command codes given to ExecuteFunction. Each method below sends its own command.
        /// CMD_FRAM_ERASE, CMD_FLASH_ERASE, CMD_FLASH_CONFIG and CMD_MONITOR_ENABLE are each shared
        /// by two methods that differ only in their payload.
        /// </summary>
        const byte CMD_TBR = 0x10;
        const byte CMD_FREE_RAM = 0x11;
        const byte CMD_LED = 0x12;
        const byte CMD_DATA_RECORD = 0x13;
        const byte CMD_FRAM_READ = 0x14;
        const byte CMD_FRAM_WRITE = 0x15;
        const byte CMD_FRAM_ERASE = 0x16;
        const byte CMD_FLASH_READ = 0x17;
        const byte CMD_FLASH_WRITE = 0x18;
        const byte CMD_FLASH_ERASE = 0x19;
        const byte CMD_TEMPERATURE = 0x1A;
        const byte CMD_SAMPLE_BUFFER_INFO = 0x1C;
        const byte CMD_VBAT = 0x1D;
        const byte CMD_ACCEL_G_RANGE = 0x1E;
        const byte CMD_SAMPLE_BUFFER_PURGE = 0x1F;
        const byte CMD_MONITOR_ENABLE = 0x20;
        const byte CMD_CHECK_CRC = 0x22;
        const byte CMD_FILT_LP = 0x24;
        const byte CMD_PAGE_BUFFER = 0x26;
        const byte CMD_FLASH_IS_PAGE_BLANK = 0x28;
        const byte CMD_MONITOR_STATUS = 0x2A;
        const byte CMD_FRAM_READSR = 0x2B;
        const byte CMD_FRAM_WRITESR = 0x2C;
        const byte CMD_ALERT = 0x2F;
        const byte CMD_ERASE_DATA = 0x31;
        const byte CMD_DEVICE_STATUS = 0x32;
        const byte CMD_PASSWORD = 0x33;
        const byte CMD_SOFTWARE_START = 0x34;
        const byte CMD_FLASH_WRITE_PROTECT = 0x35;
        const byte CMD_BUTTON = 0x37;
        const byte CMD_ACCEL_SLEEP = 0x38;
        const byte CMD_STREAM_SAMPLES = 0x39;
        const byte CMD_GET_ACCEL_G_RANGE = 0x3A;
        const byte CMD_CODE_CRC = 0x3B;
        const byte CMD_MEMORY_READ = 0x3C;
        const byte CMD_CURRENT_SAMPLE = 0x3D;
        const byte CMD_FILT_LP_ENABLE = 0x3E;
        const byte CMD_GET_FILT_LP_ENABLE = 0x3F;
        const byte CMD_STREAMING_ENABLE = 0x40;
        const byte CMD_SIMULATE_SAMPLES_ENABLE = 0x41;
        const byte CMD_GET_SIMULATE_SAMPLES_ENABLE = 0x42;
        const byte CMD_SIMULATE_SAMPLES = 0x43;
        const byte CMD_SIMULATE_TEMPERATURE = 0x44;
        const byte CMD_GET_SIMULATE_TEMPERATURE = 0x45;
        const byte CMD_SAMPLE_FRONT_END = 0x46;
        const byte CMD_MEASUREMENT_DATA = 0x47;
        const byte CMD_SINGLE_STEP_ENABLE = 0x48;
        const byte CMD_GET_SINGLE_STEP_ENABLE = 0x49;
        const byte CMD_SINGLE_STEP_RESET_EPOCH = 0x4A;
        const byte CMD_SIMULATE_BUTTON_PRESS = 0x4B;
        const byte CMD_GET_BUTTON_PRESS = 0x4C;
        const byte CMD_FLASH_TEST = 0x4D;
        const byte CMD_SPI_TEST = 0x4E;
        const byte CMD_FLASH_CONFIG = 0x4F;

        /// <summary>
        /// Level passed with every hexprint call in this file.
        /// </summary>
        const int KERNEL_DEBUG_LEVEL_2 = 2;
        
        /// <summary>
        /// FRAM addresses fit in 16 bits, the same width Fram_Read sends for its running address.
        /// </summary>
        const UInt16 FRAM_CONFIG_BASE = 0x0000;
        const UInt16 FRAM_INITTIME_BASE = 0x0400;
        const UInt16 FRAM_TIMESTAMP_BASE = 0x0480;
        const UInt16 FRAM_TRACKINFO_BASE = 0x0500;
        const UInt16 FRAM_PAGEBUFFER_BASE = 0x0600;
        const UInt16 FRAM_PASSWORD_BASE = 0x0900;
        const UInt16 FRAM_SCRATCH_BASE = 0x1400;
        const UInt16 FRAM_DEVINFO_BASE = 0x1800;
        const UInt16 FRAM_DEVCAPS_BASE = 0x1900;
        
        /// <summary>
        /// Every LED value fits in one byte, which is all SetLED sends for each of its arguments.
        /// </summary>
        public const int LED_CMD_NONE = 0x00;
        public const int LED_CMD_RESET = 0x01;
        public const int LED_CMD_OFF = 0x02;
        public const int LED_CMD_ON = 0x03;
        public const int LED_CMD_BLINK = 0x04;

        public const int LED_NONE = 0x00;
        public const int LED_RED = 0x01;
        public const int LED_GREEN = 0x02;
        public const int LED_YELLOW = 0x03;

        public const int LED_PRIO_IDLE = 0x00;
        public const int LED_PRIO_STATUS = 0x05;
        public const int LED_PRIO_POWERUP = 0x0A;
        public const int LED_PRIO_ANNOUNCE = 0x0F;
        public const int LED_PRIO_BUTTON = 0x14;
        public const int LED_PRIO_COMMAND = 0x19;

		/// <summary>
		/// Highest firmware version accepted. Connect disconnects and throws ERR_UNSUPPORTED when
		/// the device reports a version that compares greater than this one.
		/// </summary>
		private readonly VersionInfo VERSIONSUPPORT = new VersionInfo(1, 0, 0, 0);

        /// <summary>
        /// Cache for this instance's queries. It is flushed on every Connect(TTRDevice, string) and
        /// every Disconnect, and CacheEnabled reads or sets its overall enable flag.
        /// </summary>
        private InfoCache DeviceCache = new InfoCache();

		/// <summary>
		/// Starts with caching on: the overall flag is set and all_enable(true) is called.
		/// </summary>
		public SensorDevice() {
            DeviceCache.enable = true;
            DeviceCache.all_enable(true);
        }

        /// <summary>
        /// Toggles only DeviceCache.enable. Nothing is flushed when the value changes.
        /// </summary>
        public bool CacheEnabled {
            get {
                return DeviceCache.enable;
            }
            set {
                DeviceCache.enable = value;
            }
        }

        /// <summary>
        /// Connects to the first listed device whose DevID and SerialNumber both match. An empty
        /// list and a list with no match both throw ERR_DEVICENOTFOUND, each with its own message.
        /// With two devices of the same type, serials A1 and B2, asking for B2 skips A1 and
        /// connects the second.
        /// </summary>
        public void Connect(uint DeviceType, string SerialNumber, string Password) {
            List<ttrbase.TTRDevice> list = ListDevices();

            if (list.Count==0) throw new ttrbase.TTR_Exception("Connect: No TTR Devices Found", ttrbase.TTR_Exception.ERR_DEVICENOTFOUND);

            foreach (ttrbase.TTRDevice device in list  ) {

                if(device.DevID == DeviceType && device.SerialNumber == SerialNumber) {
                    Connect(device, Password);
                    return;
                }
            }
            throw new ttrbase.TTR_Exception("Connect: Specified TTR Device Not Found", ttrbase.TTR_Exception.ERR_DEVICENOTFOUND);            
        }
        /// <summary>
        /// Passes an empty password on to the password overload.
        /// </summary>
        public override void Connect(uint DeviceType, string SerialNumber) {
            Connect(DeviceType,SerialNumber,"");
        }
        /// <summary>
        /// Takes the first device ListDevices returns, with no type or serial filter and an empty
        /// password.
        /// </summary>
        public override void Connect() {
            List<ttrbase.TTRDevice> list = ListDevices();
            if(list.Count==0) throw new ttrbase.TTR_Exception("Connect: No TTR Devices Found", ttrbase.TTR_Exception.ERR_DEVICENOTFOUND);
            Connect(list[0],"");
        }
        public override void Connect(ttrbase.TTRDevice Device) {
            Connect(Device,"");
        }
        /// <summary>
        /// Order matters. The link must be open before GetFirmwareVersion and LockDevice can reach
        /// the device, and the cache is flushed before the first query on the new link.
        /// </summary>
        public void Connect(ttrbase.TTRDevice Device, string Password) {
            try {
                DeviceConnect(Device);
                DeviceCache.flush();
                // Only versions that compare greater than VERSIONSUPPORT are rejected; equal or
                // lower versions carry on to the lock check.
                if( GetFirmwareVersion() > VERSIONSUPPORT ) {
                    Disconnect();
                    throw new ttrbase.TTR_Exception("Unsupported firmware version, please update to a newer version of this software", ttrbase.TTR_Exception.ERR_UNSUPPORTED);
                }
                // Password is used only when LockDevice returns true; otherwise it is ignored.
                if (LockDevice()) {
                    if (!UnlockDevice(Password)) {
                        Disconnect();
                        throw new ttrbase.TTR_Exception("Device Locked, unlock with proper password", ttrbase.TTR_Exception.ERR_LOCKED);
                    }
                }
            }
            catch( Exception e ) {
                // Runs for every exception from the try block, including the ERR_UNSUPPORTED and
                // ERR_LOCKED cases that already called Disconnect, so the caller never gets an
                // open link after a failed connect.
                Disconnect();
                throw e;
            }
        }

        /// <summary>
        /// Flushes the cache first, then lets the base class close the link.
        /// </summary>
        public override void Disconnect() {
            DeviceCache.flush();
            base.Disconnect();
        }

        /// <summary>
        /// When this instance is already connected to Device, the open link is queried directly.
        /// Otherwise a temporary SensorDevice connects, calls LockDevice, reads the status and
        /// disconnects in finally, so its link is closed even when a call throws. This instance's
        /// own connection is left untouched either way.
        /// </summary>
        public bool IsDeviceLocked(ttrbase.TTRDevice Device) {
            bool result;
            
            if (connected && _connecteddevice == Device) {
                result = GetLockStatus();
            }
            else {
                SensorDevice tmp = new SensorDevice();
                try {
                    tmp.DeviceConnect(Device);
                    tmp.LockDevice();
                    result = tmp.GetLockStatus();
                    tmp.Disconnect();
                }
                finally {
                    tmp.Disconnect();
                }
            }

            return result;
        }

        public VersionInfo GetFirmwareVersion() {
            return Identify().FirmwareVersion;
        }

        /// <summary>
        /// Same reuse-or-temporary-connection pattern as IsDeviceLocked, returning only
        /// FirmwareVersion from Identify.
        /// </summary>
        public VersionInfo GetFirmwareVersion(ttrbase.TTRDevice Device) {
            DeviceIdentify ident;

            if (connected && _connecteddevice == Device) {
                ident = Identify();
            }
            else {
                SensorDevice tmp = new SensorDevice();
                try {
                    tmp.DeviceConnect(Device);
                    tmp.LockDevice();
                    ident = tmp.Identify();
                    tmp.Disconnect();
                }
                finally {
                    tmp.Disconnect();
                }
            }

            return ident.FirmwareVersion;
        }
        
        /// <summary>
        /// Same pattern again, returning the whole identify record.
        /// </summary>
        public DeviceIdentify Identify(ttrbase.TTRDevice Device) {

            DeviceIdentify ident;

            if (connected && _connecteddevice == Device) {
                ident = Identify();
            }
            else {
                SensorDevice tmp = new SensorDevice();
                try {
                    tmp.DeviceConnect(Device);
                    tmp.LockDevice();
                    ident = tmp.Identify();
                    tmp.Disconnect();
                }
                finally {
                    tmp.Disconnect();
                }
            }

            return ident;
        }

        /// <summary>
        /// Same pattern for the code CRC. It goes through the parameterless GetCodeCRC, so the
        /// device's verify flag is dropped.
        /// </summary>
        public UInt16 GetCodeCRC(ttrbase.TTRDevice Device) {
            UInt16 crc;

            if (connected && _connecteddevice == Device) {
                crc = GetCodeCRC();
            }
            else {
                SensorDevice tmp = new SensorDevice();
                try {
                    tmp.DeviceConnect(Device);
                    tmp.LockDevice();
                    crc = tmp.GetCodeCRC();
                    tmp.Disconnect();
                }
                finally {
                    tmp.Disconnect();
                }
            }

            return crc;
        }
        
        /// <summary>
        /// Reply must be 4 bytes. Bytes 0-1 form the returned value, big-endian, and bytes 2 and 3
        /// are written to dco and rsel. Example: reply 01 F4 07 03 returns 0x01F4 = 500 with dco 7
        /// and rsel 3.
        /// </summary>
        public int GetTBR(ref int dco, ref int rsel) {
	    	byte[] response = new byte[0];

	    	if(!connected) throw new ttrbase.TTR_Exception("GetTBR: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
	    	ExecuteFunction(CMD_TBR, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetTBR", response);
            if (response.Length != 4) throw new ttrbase.TTR_Exception("GetTBR: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

			dco = response[2];
			rsel = response[3];

            return (response[0] << 8) + response[1];
		}

		/// <summary>
		/// Two-byte big-endian reply: 03 20 returns 0x0320 = 800.
		/// </summary>
		public int GetFreeRAM() {
			byte[] response = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("GetFreeRAM: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(	CMD_FREE_RAM, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetFreeRAM", response);
            if (response.Length != 2) throw new ttrbase.TTR_Exception("GetFreeRAM: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

			return (response[0]<<8) + response[1];
		}

        /// <summary>
        /// Calls the out overload and discards the verify flag.
        /// </summary>
        public UInt16 GetCodeCRC()
        {
            bool verify;
            return(GetCodeCRC(out verify));
        }

        /// <summary>
        /// Reply must be 3 bytes. Bytes 0-1 are read by ttrbase.ExtractU16 as the returned CRC, and
        /// a nonzero byte 2 sets verify to true.
        /// </summary>
        public UInt16 GetCodeCRC(out bool verify)
        {
            byte[] response = new byte[0];

            if(!connected) throw new ttrbase.TTR_Exception("GetCodeCRC: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(CMD_CODE_CRC, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetCodeCRC", response);
            if (response.Length != 3) throw new ttrbase.TTR_Exception("GetCodeCRC: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
            
            verify = response[2] != 0;
            return( ttrbase.ExtractU16(response, 0));
        }
        
        /// <summary>
        /// Six one-byte fields are sent in argument order, each cut to its low 8 bits: on_count 300
        /// goes out as 44 and -1 as 255. The device must answer with an empty reply.
        /// </summary>
        public void SetLED(int command, int priority, int led, int on_count, int off_count, int cycles) {
            byte[] response = new byte[0];
            byte[] data = new byte[6];

	    	if(!connected) throw new ttrbase.TTR_Exception("SetLED: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)(command&0xFF);
            data[1] = (byte)(priority&0xFF);
            data[2] = (byte)(led&0xFF);
            data[3] = (byte)(on_count&0xFF);
            data[4] = (byte)(off_count&0xFF);
            data[5] = (byte)(cycles&0xFF);
            ExecuteFunction(CMD_LED, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "SetLED", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SetLED: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// One flag byte, 1 or 0, selects by event_data. The reply must be exactly 264 bytes and is
        /// returned unparsed.
        /// </summary>
        public byte[] GetPagebuffer(bool event_data) {
            byte[] response = new byte[0];
            byte[] data = new byte[1];

	    	if(!connected) throw new ttrbase.TTR_Exception("GetPagebuffer: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)(( event_data) ? 0x01 : 0x00);
            ExecuteFunction(CMD_PAGE_BUFFER, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetPagebuffer", response);
            if (response.Length != 264) throw new ttrbase.TTR_Exception("GetPagebuffer: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return response;
        }

		/// <summary>
		/// Empty payload. Only an 18-byte reply is handed to ParseMonitorStatus; any other length
		/// throws before parsing.
		/// </summary>
		public MonitorStatus GetMonitorStatus() {
			byte[] response = new byte[0];
			byte[] data = new byte[0];
            MonitorStatus ms = new MonitorStatus();

            if (!connected) throw new ttrbase.TTR_Exception("GetMonitorStatus: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(	CMD_MONITOR_STATUS, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetMonitorStatus", response);
            if (response.Length != 18) throw new ttrbase.TTR_Exception("GetMonitorStatus: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            ms.ParseMonitorStatus(response);

			return ms;
        }

		/// <summary>
		/// Same shape as GetMonitorStatus, with a 9-byte reply parsed by DeviceStatus.
		/// </summary>
		public DeviceStatus GetDeviceStatus() {
			byte[] response = new byte[0];
			byte[] data = new byte[0];
            DeviceStatus ds = new DeviceStatus();

            if (!connected) throw new ttrbase.TTR_Exception("GetDeviceStatus: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(	CMD_DEVICE_STATUS, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetDeviceStatus", response);
            if (response.Length != 9) throw new ttrbase.TTR_Exception("GetDeviceStatus: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            ds.ParseDeviceStatus(response);

			return ds;
        }

		/// <summary>
		/// meas is sent as one byte and also selects the expected reply length through
		/// MeasurementLength, so the length check and the parse depend on the same meas value.
		/// </summary>
		public MeasurementData GetMeasurementData(int meas) {
			byte[] response = new byte[0];
			byte[] data = new byte[1];
            MeasurementData md = new MeasurementData();

            if (!connected) throw new ttrbase.TTR_Exception("GetMeasurementData: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)(meas&0xFF);
            ExecuteFunction(	CMD_MEASUREMENT_DATA, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "GetMeasurementData", response);
            if (response.Length != md.MeasurementLength(meas)) throw new ttrbase.TTR_Exception("GetMeasurementData: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            md.ParseMeasurementData(meas, response);

			return md;
        }

		/// <summary>
		/// Sends 1 or 0 and expects an empty reply.
		/// </summary>
		public void SingleStepEnable(bool en) {
			byte[] data = new byte[1];
			byte[] response = new byte[0];

	    	if(!connected) throw new ttrbase.TTR_Exception("SingleStepEnable: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (en) ? (byte)0x01 : (byte)0x00 ;
            ExecuteFunction(CMD_SINGLE_STEP_ENABLE, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "SingleStepEnable", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SingleStepEnable: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// One-byte reply, read as a bool by ttrbase.ExtractBoolU8.
        /// </summary>
        public bool GetSingleStepEnabled() {
            byte[] response = new byte[0];
            byte[] data = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("GetSingleStepEnabled: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(CMD_GET_SINGLE_STEP_ENABLE, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "GetSingleStepEnabled", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("GetSingleStepEnabled: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return ttrbase.ExtractBoolU8(response, 0);
        }

        /// <summary>
        /// Same as passing force = false.
        /// </summary>
        public void SingleStepResetEpoch() {
            SingleStepResetEpoch( false);
        }

		public void SingleStepResetEpoch( bool force) {
			byte[] data = new byte[1];
			byte[] response = new byte[0];

	    	if(!connected) throw new ttrbase.TTR_Exception("SingleStepResetEpoch: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (force) ? (byte)0x01 : (byte)0x00 ;
            ExecuteFunction(CMD_SINGLE_STEP_RESET_EPOCH, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "SingleStepResetEpoch", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SingleStepResetEpoch: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

		/// <summary>
		/// Each coefficient goes out as a 16-bit big-endian word, so only its low 16 bits survive:
		/// 300 becomes 01 2C and -1 becomes FF FF.
		/// </summary>
		public void SetFilterLP(int alpha, int beta, int gamma) {
			byte[] response = new byte[0];
			byte[] data = new byte[6];

	    	if(!connected) throw new ttrbase.TTR_Exception("SetFilterLP: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)((alpha>>8)&0xFF);
            data[1] = (byte)((alpha)&0xFF);
            data[2] = (byte)((beta>> 8)&0xFF);
            data[3] = (byte)((beta)&0xFF);
            data[4] = (byte)((gamma>>8)&0xFF);
            data[5] = (byte)((gamma)&0xFF);
            ExecuteFunction(CMD_FILT_LP, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "SetFilterLP", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SetFilterLP: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

		/// <summary>
		/// Turns a cutoff frequency into three fixed-point integers scaled by DCO_AMPLITUDE (512),
		/// using an FS of 100 and a QVALUE of the square root of 2.
		/// </summary>
		public void SetFilterLP(double fc_lp) {

			const double DCO_AMPLITUDE = 512d;
			const double FS = 100d;
			double QVALUE = Math.Sqrt(2d);

			double omega = 0;
			double alpha = 0;

			double bFloat = 0;
			double gFloat = 0;

			int a = 0;
			int b = 0;
			int g = 0;

			// Example: fc_lp = 10 gives omega = 0.6283, sin 0.5878 and cos 0.8090. That yields
			// alpha = 0.5 * 0.5844 / 1.4156 = 0.2064, gFloat = 0.7064 * 0.8090 = 0.5715 and bFloat
			// = (0.7064 - 0.5715) / 4 = 0.0337.
			omega = 2.0d * Math.PI * fc_lp / FS;
			alpha = 0.5 * ((1d - 0.5 * QVALUE * Math.Sin(omega)) / (1d + 0.5 * QVALUE * Math.Sin(omega)));

			gFloat = (0.5 + alpha) * Math.Cos(omega);
			bFloat = (0.5 + alpha - gFloat) / 4d;
			
			// Scaling the example values by 512 gives g = 293, a = 106 and b = 17. Math.Round
			// rounds exact halves to even, so a product of 292.5 would give 292.
			g = (int)Math.Round(gFloat*DCO_AMPLITUDE);
			a = (int)Math.Round(alpha*DCO_AMPLITUDE);
			b = (int)Math.Round(bFloat*DCO_AMPLITUDE);

			// b is sent in the first two payload bytes, a in the next two and g in the last two.
			SetFilterLP(b,a,g);
        }

        /// <summary>
        /// Payload 0 selects this erase; Flash_EraseAll sends the same command with 1. Write
        /// protection is not changed here.
        /// </summary>
        public void Flash_Erase() {
            byte[] response = new byte[0];
            byte[] data = { 0 };

            if( !connected ) throw new ttrbase.TTR_Exception("Flash_Erase: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

			ExecuteFunction( CMD_FLASH_ERASE, data, ref response);

			hexprint( KERNEL_DEBUG_LEVEL_2, "Flash_Erase", response);
			if( response.Length !=0 ) throw new ttrbase.TTR_Exception("Flash_Erase: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}

		public void Flash_EraseAll() {
			byte[] response = new byte[0];
			// Payload 1 selects the full erase on the shared CMD_FLASH_ERASE command.
			byte[] data = { 1 };

	    	if(!connected) throw new ttrbase.TTR_Exception("Flash_EraseAll: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
	    	
            // A full erase runs with write protection lifted and then restores it, also when
            // ExecuteFunction throws. The response is checked only after protection has been
            // restored.
            Flash_Protect(false); 
            try {
	    	ExecuteFunction(CMD_FLASH_ERASE, data, ref response);
            } finally {
	        Flash_Protect(true);
            }
	    	
	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_EraseAll", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("Flash_EraseAll: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
    	}
    	
		/// <summary>
		/// Page number goes out as a 16-bit big-endian word. Any nonzero reply byte returns true.
		/// </summary>
		public bool Flash_IsPageBlank(int page) {
			byte[] response = new byte[0];
			byte[] data = new byte[2];

	    	if(!connected) throw new ttrbase.TTR_Exception("Flash_IsPageBlank: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)((page>>8)&0xFF);
            data[1] = (byte)((page)&0xFF);

	    	ExecuteFunction(CMD_FLASH_IS_PAGE_BLANK, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_PageBlank", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("Flash_PageBlank: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return (response[0]!=0) ? true : false;			
		}

        /// <summary>
        /// Payload is the 16-bit big-endian page number followed by data unchanged; page 5 with 264
        /// data bytes sends 266 bytes starting 00 05. The one-byte reply must be 1, and anything
        /// else throws ERR_VERIFYFAILED.
        /// </summary>
        public void Flash_Write(int page, byte[] data) {
            byte[] response = new byte[0];
            byte[] sent = new byte[data.Length + 2];

	    	if(!connected) throw new ttrbase.TTR_Exception("Flash_Write: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            sent[0] = (byte)((page >> 8) & 0xFF);
            sent[1] = (byte)((page) & 0xFF);
            Array.Copy(data, 0, sent, 2, data.Length);

	    	ExecuteFunction(CMD_FLASH_WRITE, sent, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_Write", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("Flash_Write: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
            if (response[0] != 1) throw new ttrbase.TTR_Exception("Flash_Write: Write Verify Failed", ttrbase.TTR_Exception.ERR_VERIFYFAILED);
		}

        /// <summary>
        /// Address and count go out as 16-bit big-endian words, so address 0x12345 is requested as
        /// 0x2345. The reply lands in the caller's array through ref and must be exactly count
        /// bytes long.
        /// </summary>
        public void Memory_Read(int address, int count, ref byte[] data) {
            byte[] send = new byte[4];

            if (!connected) throw new ttrbase.TTR_Exception("Memory_Read: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            send[0] = (byte)((address >> 8) & 0xFF);
            send[1] = (byte)((address) & 0xFF);
            send[2] = (byte)((count >> 8) & 0xFF);
            send[3] = (byte)((count) & 0xFF);

            ExecuteFunction(CMD_MEMORY_READ, send, ref data);

            hexprint(KERNEL_DEBUG_LEVEL_2, "Memory_Read", data);
            if (data.Length!=count) throw new ttrbase.TTR_Exception("Memory_Read: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// Address goes out as 32 bits and count as 16 bits, both big-endian. Address 792 with
        /// count 264 sends 00 00 03 18 01 08.
        /// </summary>
        public void Flash_Read_Address(int address, int count, ref byte[] data)
        {
            byte[] send = new byte[6];

            if (!connected) throw new ttrbase.TTR_Exception("Flash_Read_Address: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            send[0] = (byte)((address >> 24) & 0xFF);
            send[1] = (byte)((address >> 16) & 0xFF);
            send[2] = (byte)((address >> 8) & 0xFF);
            send[3] = (byte)((address) & 0xFF);
            send[4] = (byte)((count >> 8) & 0xFF);
            send[5] = (byte)((count) & 0xFF);

            ExecuteFunction(CMD_FLASH_READ, send, ref data);

            hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_Read", data);
            if (data.Length!=count) throw new ttrbase.TTR_Exception("Flash_Read: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

		/// <summary>
		/// Pages are 264 bytes apart, so page 3 reads bytes 792 through 1055.
		/// </summary>
		public void Flash_Read( int page, ref byte[] data) {
            Flash_Read_Address(page * 264, 264, ref data);
        }

		/// <summary>
		/// Sends 1 to protect or 0 to lift protection. Flash_EraseAll calls this on both sides of
		/// its erase.
		/// </summary>
		public void Flash_Protect( bool protect) {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("Flash_Protect: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)((protect) ? 0x01 : 0x00);

	    	ExecuteFunction(CMD_FLASH_WRITE_PROTECT, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_Protect", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("Flash_Protect: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}

        public Flash_Test_Result Flash_Test() {
            byte[] data = new byte[0];
            byte[] response = new byte[0];
            if (!connected) throw new ttrbase.TTR_Exception("Flash_Test: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            ExecuteFunction(CMD_FLASH_TEST, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "Flash_Test", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("Flash_Test: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
            // The reply byte is cast straight to Flash_Test_Result; as C# enums allow, a byte with
            // no named member still casts.
            return (Flash_Test_Result)response[0];
        }

		/// <summary>
		/// Echo check: returns true only when the device returns the same byte that was sent.
		/// </summary>
		public bool SPI_Test(byte data) {
			byte[] response = new byte[0];
			byte[] out_data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("SPI_Test: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            out_data[0] = data;

	    	ExecuteFunction(CMD_SPI_TEST, out_data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "SPI_Test", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("SPI_Test: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return (response[0]==data) ? true : false;			
		}

		/// <summary>
		/// Same command as Flash_VerifySectorProtection, with payload 1 instead of 0. Reply 0 is
		/// success, 2 throws ERR_VERIFYFAILED, 1 throws ERR_INVALIDCONFIG and any other value
		/// throws ERR_INVALIDRESPONSE.
		/// </summary>
		public void Flash_ConfigSectorProtection() {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("FLASH_ConfigSectorProtection: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = 1;

	    	ExecuteFunction(CMD_FLASH_CONFIG, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "FLASH_ConfigSectorProtection", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("FLASH_ConfigSectorProtection: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            if (response[0] == 2) throw new ttrbase.TTR_Exception("FLASH_ConfigSectorProtection: Verify Failed", ttrbase.TTR_Exception.ERR_VERIFYFAILED);
            if (response[0] == 1) throw new ttrbase.TTR_Exception("FLASH_ConfigSectorProtection: Unsupported Flash Device", ttrbase.TTR_Exception.ERR_INVALIDCONFIG);
            if (response[0] != 0) throw new ttrbase.TTR_Exception("FLASH_ConfigSectorProtection: Unknown Error", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}

        /// <summary>
        /// Payload 0: reply 0 returns true and 2 returns false. Reply 1 and any unknown code throw,
        /// as in Flash_ConfigSectorProtection.
        /// </summary>
        public bool Flash_VerifySectorProtection() {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("FLASH_VerifySectorProtection: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = 0;

	    	ExecuteFunction(CMD_FLASH_CONFIG, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "FLASH_VerifySectorProtection", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("FLASH_VerifySectorProtection: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            if (response[0] == 2) return false;
            if (response[0] == 1) throw new ttrbase.TTR_Exception("FLASH_VerifySectorProtection: Unsupported Flash Device", ttrbase.TTR_Exception.ERR_INVALIDCONFIG);
            if (response[0] != 0) throw new ttrbase.TTR_Exception("FLASH_VerifySectorProtection: Unknown Error", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return true;
		}

		/// <summary>
		/// Empty payload, and an empty reply is required.
		/// </summary>
		public void SoftwareTrigger() {
            byte[] response = new byte[0];
            byte[] data = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("SoftwareTrigger: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            ExecuteFunction(CMD_SOFTWARE_START, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "SoftwareTrigger", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SoftwareTrigger: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}

		/// <summary>
		/// Payload 0 selects this erase; Fram_EraseAll sends 1 with the same command.
		/// </summary>
		public void Fram_Erase() {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("Fram_Erase: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            data[0] = 0;
	    	ExecuteFunction(CMD_FRAM_ERASE, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_Erase", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("Fram_Erase: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}
		public void Fram_EraseAll() {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

			if(!connected) throw new ttrbase.TTR_Exception("Fram_EraseAll: Device not connected",ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            data[0] = 1;
	    	ExecuteFunction(CMD_FRAM_ERASE, data, ref response);

	    	hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_EraseAll", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("Fram_EraseAll: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
		}

        /// <summary>
        /// press true sends 1 and false sends 0. An empty reply is required.
        /// </summary>
        public void SimulateButtonPress(bool press) {
            byte[] response = new byte[0];
            byte[] data = new byte[1];

            if (!connected) throw new ttrbase.TTR_Exception("SimulateButtonPress: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            data[0] = (byte)((press) ? 0x01 : 0x00);
            ExecuteFunction(CMD_SIMULATE_BUTTON_PRESS, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "SimulateButtonPress", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("SimulateButtonPress: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// Returns the opposite of ExtractBoolU8 on the reply byte, unlike GetButtonPressed, which
        /// returns it unchanged.
        /// </summary>
        public bool GetButtonState() {
            byte[] response = new byte[0];
            byte[] data = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("GetButtonState: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(CMD_BUTTON, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "GetButtonState", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("GetButtonState: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return (ttrbase.ExtractBoolU8( response, 0) == false) ? true : false;
        }

        /// <summary>
        /// clear goes out as 1 or 0, and the one reply byte is returned as ExtractBoolU8 reads it.
        /// </summary>
        public bool GetButtonPressed( bool clear) {
            byte[] response = new byte[0];
            byte[] data = new byte[1];

            if (!connected) throw new ttrbase.TTR_Exception("GetButtonPressed: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            data[0] = (byte)(( clear) ? 0x01 : 0x00);
            ExecuteFunction(CMD_GET_BUTTON_PRESS, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "GetButtonPressed", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("GetButtonPressed: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return (ttrbase.ExtractBoolU8( response, 0) == false) ? false : true;
        }
        
        /// <summary>
        /// grange is cut to one byte. A reply byte other than 1 throws ERR_CALCRCFAIL.
        /// </summary>
        public void SetAccelRange(int grange) {
			byte[] response = new byte[0];
			byte[] data = new byte[1];

            if (!connected) throw new ttrbase.TTR_Exception("SetAccelRange: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data[0] = (byte)(grange & 0xFF);
            ExecuteFunction(CMD_ACCEL_G_RANGE, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "SetAccelRange", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("SetAccelRange: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            if (response[0] != 1) throw new ttrbase.TTR_Exception("SetAccelRange: Calibration CRC Fail", ttrbase.TTR_Exception.ERR_CALCRCFAIL);
		}

        /// <summary>
        /// Returns the raw reply byte, 0 to 255, with no mapping.
        /// </summary>
        public int GetAccelRange() {

            byte[] response = new byte[0];
            byte[] data = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("GetAccelRange: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);
            ExecuteFunction(CMD_GET_ACCEL_G_RANGE, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "GetAccelRange", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("GetAccelRange: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

            return response[0];
		}

        /// <summary>
        /// Sends 99 zero bytes, the same size as the u8, 32, 64 and u16 fields MonitorEnable packs.
        /// The leading 0 takes the place of MonitorEnable's 0x01. The one reply byte is
        /// length-checked, but its value is not.
        /// </summary>
        public void MonitorDisable() {
            byte[] response = new byte[0];
            byte[] data = new byte[1 + 32 + 64 + 2];

            if (!connected) throw new ttrbase.TTR_Exception("MonitorDisable: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            for (int i = 0; i < data.Length; i++) data[i] = 0x00;	// this should disable monitor

            ExecuteFunction(CMD_MONITOR_ENABLE, data, ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "MonitorDisable", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("MonitorDisable: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// No alignment, so the start offset is 0.
        /// </summary>
        public void MonitorEnable() {
            MonitorEnable(false, 0);
        }

        /// <summary>
        /// Stamps the current UTC time with an empty zone string. With AlignEpoch set, ste becomes
        /// the seconds until the next second-of-minute that is a multiple of Epoch, or until the
        /// next minute for multiples of 60. Epoch 10 at second 37 gives 3, and epoch 120 at second
        /// 37 gives 23. Epochs 7 and 90 give 0, since neither divides 60 nor is a multiple of it.
        /// At second 0 the result is a full Epoch or 60, not 0.
        /// </summary>
        public void MonitorEnable( bool AlignEpoch, int Epoch ) {
            InitTime tmp = new InitTime();

            // UtcNow is read once, so the payload time and the second used for alignment agree.
            tmp.Time_Date = DateTime.UtcNow;
            tmp.Zone_Info = "";

            int ste = 0;

            if( AlignEpoch ) {
                // Checked before the modulo below, where 60 % 0 would divide by zero.
                if( Epoch <= 0 ) throw new ttrbase.TTR_Exception("MonitorEnable: Epoch must be greater than 0",ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);

                if (Epoch >= 60) {
                    if (Epoch % 60 == 0) {
                        ste = 60 - tmp.Time_Date.Second;
                    }
                }
                else {
                    if (60 % Epoch == 0) {
                        ste = Epoch - (tmp.Time_Date.Second % Epoch);
                    }
                }
            }

            MonitorEnable( tmp, ste );
        }

        /// <summary>
        /// Payload is flag 0x01, the time, the zone string and ste narrowed to an unsigned 16-bit
        /// start, all packed by cmdmaker in that order.
        /// </summary>
        public void MonitorEnable( InitTime time, int ste) {
            byte[] response = new byte[0];
            ttrbase.cmdmaker data = new ttrbase.cmdmaker();
            UInt16 start = (UInt16)ste;

            if (!connected) throw new ttrbase.TTR_Exception("MonitorEnable: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            data.add_u8(0x01);
            data.add_datetime( time.Time_Date, 32);
            data.add_string( time.Zone_Info, 64);
            data.add_u16( start);

            ExecuteFunction(CMD_MONITOR_ENABLE, data.ToArray(), ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "MonitorEnable", response);
            if (response.Length != 1) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
            // Status mapping: 0 is success and 2 through 6 each name a failure. 1 or any value
            // above 6 falls through to the calibration error.
            if (response[0] == 6) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid Device Config parameters", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
            if (response[0] == 5) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid Init Timestamp", ttrbase.TTR_Exception.ERR_INITTIMECRCFAIL);
            if (response[0] == 4) throw new ttrbase.TTR_Exception("MonitorEnable: Device not erased", ttrbase.TTR_Exception.ERR_NOTERASED);
            if (response[0] == 3) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid Device Info", ttrbase.TTR_Exception.ERR_INFOCRCFAIL);
            if (response[0] == 2) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid Configuration", ttrbase.TTR_Exception.ERR_INVALIDCONFIG);
            if (response[0] !=0) throw new ttrbase.TTR_Exception("MonitorEnable: Invalid Calibration", ttrbase.TTR_Exception.ERR_CALCRCFAIL);
        }

        /// <summary>
        /// Empty payload, and an empty reply is required.
        /// </summary>
        public void AccelPurge() {
            byte[] response = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("AccelPurge: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            ExecuteFunction(CMD_SAMPLE_BUFFER_PURGE, new byte[0], ref response);

            hexprint(KERNEL_DEBUG_LEVEL_2, "AccelPurge", response);
            if (response.Length != 0) throw new ttrbase.TTR_Exception("AccelPurge: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);
        }

        /// <summary>
        /// Reads in requests of at most 264 bytes, advancing the address by each chunk, then copies
        /// the chunks in order into a new array of count bytes. Address 0x0100 with count 600 sends
        /// reads of 264 at 0x0100, 264 at 0x0208 and 72 at 0x0310.
        /// </summary>
        public void Fram_Read(int address, int count, ref byte[] data) {
            byte[] send = new byte[4];
            List<byte[]> parts = new List<byte[]>();
            int achunk = address;
            int tchunk = count;
            int bchunk;
            byte[] pdata = new byte[0];

            if (!connected) throw new ttrbase.TTR_Exception("Fram_Read: Device not connected", ttrbase.TTR_Exception.ERR_NOTCONNECTED);

            // The caller's array is replaced before any request, so a failing chunk leaves the
            // caller with an empty array rather than partial data.
            data = new byte[0];

            // do-while sends at least one request, so count 0 still sends one zero-length read and
            // expects an empty reply.
            do {
                bchunk = Math.Min(tchunk, 264);

                // Only the low 16 bits of the running address and chunk length are sent, both
                // big-endian.
                send[0] = (byte)((achunk >> 8) & 0xFF);
                send[1] = (byte)((achunk) & 0xFF);
                send[2] = (byte)((bchunk >> 8) & 0xFF);
                send[3] = (byte)((bchunk) & 0xFF);

                pdata = new byte[0];

                ExecuteFunction( CMD_FRAM_READ, send, ref pdata);

                hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_Read", pdata);
                // Every chunk must return exactly its requested size, so the parts add up to count
                // and the copy below fits.
                if (pdata.Length!=bchunk) throw new ttrbase.TTR_Exception("Fram_Read: Invalid response length", ttrbase.TTR_Exception.ERR_INVALIDRESPONSE);

                parts.Add(pdata);

                achunk += bchunk;
                tchunk -= bchunk;
            }
            while (tchunk>0);

            data = new byte[count];
            // bchunk is reused as the write offset into data while the parts are joined.
            bchunk = 0;
            
            foreach (byte[] part in parts) {
                System.Array.Copy( part, 0, data, bchunk, part.Length);
                bchunk += part.Length;
            }
        }        
	}
}
