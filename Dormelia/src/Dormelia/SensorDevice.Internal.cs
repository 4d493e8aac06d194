/*
 * Turns device commands for sampling, sample and temperature simulation, battery voltage, alerts,
 * locking and erasing into methods on SensorDevice, and defines classes that hold decoded device
 * records. Each method that talks to the device follows one order: it throws unless connected,
 * builds a payload, sends it through ExecuteFunction with an opcode constant, logs the raw reply
 * with hexprint, and throws TTR_Exception unless the reply has exactly the length that command
 * expects. Only after that check does it decode bytes with the Extract helpers. DeviceOrientation
 * keeps six axis flags in one byte. MonitorStatus and DeviceStatus first copy a fixed-size slice
 * of a buffer into Data, then read fields from it at fixed offsets.
 */
using System;
using System.Text;
using System.Threading;

using System.Collections.Generic;

namespace Dormelia
{
	public partial class SensorDevice : sdcomm
	{
		#region "Internal Device member functions"
		//=====================================
		// Internal device functions
		//=====================================
		// GetCurrentSample()
		public void GetCurrentSample(out double X, out double Y, out double Z)
		{
			// RespData starts as an empty array because C# requires a ref argument to be assigned
			// before the call; ExecuteFunction hands back the real reply through it.
			byte[] RespData = new byte[0];
			byte[] CmdData;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetSamples: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_CURRENT_SAMPLE, CmdData, ref RespData);
			// The raw reply is logged before its length is checked, so a malformed reply still
			// appears in the level-2 debug output before the exception is thrown.
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetSamples", RespData);

			// process the response
			if (RespData.Length != 6)
				throw new TTR_Exception("GetSamples: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Each axis is a 16-bit count at offsets 0, 2 and 4, reduced by 0x3FDC (16348) and
			// divided by 1000: a raw 17348 gives 1.0 and 15348 gives -1.0. The subtraction is done
			// in int, so counts below 0x3FDC give negative values instead of wrapping.
			X = ((double)(ExtractU16(RespData, 0) - 0x3FDC)) / 1000.0;
			Y = ((double)(ExtractU16(RespData, 2) - 0x3FDC)) / 1000.0;
			Z = ((double)(ExtractU16(RespData, 4) - 0x3FDC)) / 1000.0;
		}

		// SampleStreamingEnable()
		public bool SampleStreamingEnable(bool Enable)
		{
			byte[] RespData = new byte[0];
			// The payload is a single flag byte, 1 for enable and 0 for disable.
			byte[] CmdData = new byte[1];

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("SampleStreamingEnable: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			if (Enable)
				CmdData[0] = 1;
			else
				CmdData[0] = 0;

			// send the command
			ExecuteFunction(CMD_STREAMING_ENABLE, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "SampleStreamingEnable", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("SampleStreamingEnable: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Returns true only when the single reply byte is zero; any other value gives false.
			return RespData[0] == 0;
		}

		// SimulateSamplesEnable()
		public void SimulateSamplesEnable(bool Enable)
		{
			byte[] RespData = new byte[0];
			// This command sends one flag byte and expects an empty reply, so any returned byte is
			// treated as an invalid response.
			byte[] CmdData = new byte[1];

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("SimulateSamplesEnable: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			if (Enable)
				CmdData[0] = 1;
			else
				CmdData[0] = 0;

			// send the command
			ExecuteFunction(CMD_SIMULATE_SAMPLES_ENABLE, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "SimulateSamplesEnable", RespData);

			// process the response
			if (RespData.Length != 0)
				throw new TTR_Exception("SimulateSamplesEnable: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
		}

		// GetSimulateSamplesEnable()
		public bool GetSimulateSamplesEnable()
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetSimulateSamplesEnable: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_GET_SIMULATE_SAMPLES_ENABLE, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetSimulateSamplesEnable", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("GetSimulateSamplesEnable: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// The single reply byte is read with ExtractBoolU8, matching the one flag byte that
			// SimulateSamplesEnable sends.
			return ExtractBoolU8(RespData, 0);
		}

		// SimulateSamples()
		public int SimulateSamples(RawDataRecord data)
		{
			// Wraps one record in a list so that the batch overload does all encoding; its result
			// is passed back unchanged.
			List<RawDataRecord> dataList = new List<RawDataRecord>();

			dataList.Add(data);
			return SimulateSamples(dataList);
		}

		/// <summary>
		/// Sends at most the first 25 records in one command, each as three 16-bit counts in X, Y,
		/// Z order, so the payload is at most 150 bytes. Records past the 25th are not sent, and a
		/// caller with more must send them in later calls. An empty list still sends the command
		/// with no payload.
		/// </summary>
		public int SimulateSamples(List<RawDataRecord> data)
		{
			cmdmaker CmdData = new cmdmaker();
			byte[] RespData = new byte[0];
			// data.Count is read before the connection check, so a null list throws
			// NullReferenceException even when the device is not connected.
			int records = Math.Min(data.Count, 25);

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("SimulateSamples: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			for (int idx = 0; idx < records; idx++)
			{
				// cmdmaker appends fields in call order; with 2 records the payload is X0 Y0 Z0 X1
				// Y1 Z1, 12 bytes in all.
				CmdData.add_u16(data[idx].XCount);
				CmdData.add_u16(data[idx].YCount);
				CmdData.add_u16(data[idx].ZCount);
			}

			// send the command
			ExecuteFunction(CMD_SIMULATE_SAMPLES, CmdData.ToArray(), ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "SimulateSamples", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("SimulateSamples: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// The one reply byte is widened to int unchanged, so the return value always lies in 0
			// to 255.
			return RespData[0];
		}


		// SimulateTemperature()
		public void SimulateTemperature(bool Enable, double Temperature)
		{
			byte[] RespData = new byte[0];
			// Payload layout: a flag byte, then the 16-bit signed temperature count with the high
			// byte first.
			byte[] CmdData = new byte[3];

			// Convert degrees C to counts (format is xxxxxxxx.xxxxxxxx)
			// 1 C = 128 counts
			short Counts = (short)Math.Round(Temperature * 128.0);

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("SimulateTemperature: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			if (Enable)
				CmdData[0] = 1;
			else
				CmdData[0] = 0;

			// counts
			CmdData[1] = (byte)(Counts >> 8 & 0xFF);
			// Counts is a short, so >> 8 keeps the sign: -1.0 C gives -128, sent as 0xFF then
			// 0x80, and 25.5 C gives 3264, sent as 0x0C then 0xC0. Temperatures beyond about ±256
			// C do not fit in the 16-bit count.
			CmdData[2] = (byte)(Counts & 0xFF);

			// send the command
			ExecuteFunction(CMD_SIMULATE_TEMPERATURE, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "SimulateTemperature", RespData);

			// process the response
			if (RespData.Length != 0)
				throw new TTR_Exception("SimulateTemperature: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
		}

		// GetSimulateTemperature()
		public bool GetSimulateTemperature(out double Temperature)
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetSimulateTemperature: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_GET_SIMULATE_TEMPERATURE, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetSimulateTemperature", RespData);

			// process the response
			if (RespData.Length != 3)
				throw new TTR_Exception("GetSimulateTemperature: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Convert counts to degrees C (format is xxxxxxxx.xxxxxxxx)
			// 1 C = 128 counts
			Temperature = ConvertTemperature(ExtractS16(RespData, 1));

			// Byte 0 is the enable flag and bytes 1 and 2 the signed count, the same layout
			// SimulateTemperature sends; the out value is set before the flag is returned.
			return ExtractBoolU8(RespData, 0);
		}


		// GetSampleFrontEnd()
		public SampleFrontEnd GetSampleFrontEnd()
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;
			SampleFrontEnd FrontEnd = new SampleFrontEnd();

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetSampleFrontEnd: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_SAMPLE_FRONT_END, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetSampleFrontEnd", RespData);

			// process the response
			if (RespData.Length != 20)
				throw new TTR_Exception("GetSampleFrontEnd: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Parsing is handed to SampleFrontEnd only after the length check, so
			// ParseSampleFrontEnd always receives exactly 20 bytes.
			FrontEnd.ParseSampleFrontEnd(RespData);
			return FrontEnd;
		}


		// GetSampleBufferInfo()
		public SampleBufferInfo GetSampleBufferInfo()
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;
			SampleBufferInfo BufferInfo = new SampleBufferInfo();

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetSampleBufferInfo: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_SAMPLE_BUFFER_INFO, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetSampleBufferInfo", RespData);

			// process the response
			if (RespData.Length != 8)
				throw new TTR_Exception("GetSampleBufferInfo: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// As with the front end, ParseSampleBufferInfo only ever receives a reply of exactly 8
			// bytes.
			BufferInfo.ParseSampleBufferInfo(RespData);
			return BufferInfo;
		}

		/// <summary>
		/// Maps battery voltage linearly to a fraction from 0.0 to 1.0, not 0 to 100, after
		/// clamping it to 1.8 to 3.0 V. It sends a device command through GetVBat, so it throws the
		/// same exceptions GetVBat does.
		/// </summary>
		public double GetPercentBat()
		{
			double voltage = GetVBat();

			// The slope is 1 / (3.0 - 1.8), so the 1.2 V span covers the whole 0 to 1 range.
			double slope = 0.8333333333333334;

			// The intercept is 1 - 2.5 = -1.5, which puts 3.0 V at 1.0 and 1.8 V at 0.0; for
			// example 2.4 V gives 2.0 - 1.5 = 0.5.
			double intercept = 1.0 - slope * 3;
			// Clamping keeps the result inside 0 to 1 even when the measured voltage falls outside
			// the linear range.
			if (voltage < 1.8) voltage = 1.8;
			if (voltage > 3.0) voltage = 3.0;

			return slope*voltage + intercept;
		}


		// GetVBat()
		public double GetVBat()
		{
			byte[] RespData = new byte[0];

			int Counts = 0;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetVBat: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// send the command
			ExecuteFunction(CMD_VBAT, new byte[0], ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetVBat", RespData);

			// process the response
			if (RespData.Length != 2)
				throw new TTR_Exception("GetVBat: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// The reply is a single 16-bit count.
			Counts = ExtractU16(RespData, 0);

			// ConvertBatteryVoltage scales so that 4095 counts is 3 V: 4095 gives 3.0 V and 2730
			// gives 2.0 V.
			return ConvertBatteryVoltage(Counts);
		}


		// ConvertBatteryVoltage()
		// convert from counts to battery_voltage
		private static double ConvertBatteryVoltage(int counts)
		{
		    // 1 count = 3V/4095
		    return (counts / 4095.0 * 3);

		}


		// ConvertBatteryCounts()
		// convert battery voltage to counts
		private static int ConvertBatteryCounts(double voltage)
		{
		    // 1 count = 3V/4095
		    return((int)Math.Round(voltage * 4095 / 3.0));
		}


		// GetAlerts()
		public DeviceAlerts GetAlerts()
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;
			DeviceAlerts Alerts = new DeviceAlerts();

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetAlerts: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// send the command
			ExecuteFunction(CMD_ALERT, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetAlerts", RespData);

			// process the response
			if (RespData.Length != 6)
				throw new TTR_Exception("GetAlerts: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// The reply holds three 16-bit words in fixed order: global, primary, then secondary
			// alerts.
			Alerts.Alerts_Global = ExtractU16(RespData, 0);
			Alerts.PrimaryAlerts = ExtractU16(RespData, 2);
			Alerts.SecondaryAlerts = ExtractU16(RespData, 4);

			return Alerts;
		}


		// GetLockStatus()
		public bool GetLockStatus()
		{
			byte[] RespData = new byte[0];
			// GetLockStatus, LockDevice and UnlockDevice all send CMD_PASSWORD with a 17-byte
			// payload. Byte 0 selects the operation (0 here, 2 in LockDevice, 1 in UnlockDevice),
			// and bytes 1 to 16 hold the password, which stay zero here.
			byte[] CmdData = new byte[17];

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("GetLockStatus: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData[0] = 0;

			// send the command
			ExecuteFunction(CMD_PASSWORD, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "GetLockStatus", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("GetLockStatus: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Any nonzero reply byte yields true. UnlockDevice uses the opposite sense and returns
			// true only for zero.
			if (RespData[0] == 0) return false;
			return true;
		}


		// LockDevice()
		public bool LockDevice()
		{
			byte[] RespData = new byte[0];
			// Only byte 0 is set; bytes 1 to 16 stay zero, so no password goes with a lock
			// request.
			byte[] CmdData = new byte[17];

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("LockDevice: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData[0] = 2;

			// send the command
			ExecuteFunction(CMD_PASSWORD, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "LockDevice", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("LockDevice: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// As in GetLockStatus, a nonzero reply byte maps to true.
			if (RespData[0] == 0) return false;
			return true;
		}


		// UnlockDevice()
		public bool UnlockDevice(string password)
		{
			byte[] RespData = new byte[0];
			byte[] CmdData = new byte[17];

			// ASCIIEncoding writes '?' for any character outside 7-bit ASCII, so such characters
			// reach the device as that byte. password.Length is read before the connection check,
			// so a null password throws NullReferenceException.
			ASCIIEncoding enc = new ASCIIEncoding();

			// the password can only be 16 bytes...so truncate it
			int numchar = 16 > password.Length ? password.Length : 16;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("UnlockDevice: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			for (int n = 0; n < 17; n++)
				CmdData[n] = 0;

			// Byte 0 = 1 selects unlock. The password bytes start at index 1, and a password
			// shorter than 16 characters leaves the rest of the 16-byte field zero.
			CmdData[0] = 1;

			// convert the string password into a byte array
			enc.GetBytes(password, 0, numchar, CmdData, 1);

			// send the command
			ExecuteFunction(CMD_PASSWORD, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "UnlockDevice", RespData);

			// process the response
			if (RespData.Length != 1)
				throw new TTR_Exception("UnlockDevice: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

			// Returns true only when the reply byte is zero; any other value gives false.
			if (RespData[0] == 0) return true;
			return false;
		}


		// EraseData()
		public void EraseData()
		{
			byte[] RespData = new byte[0];
			byte[] CmdData;

			// Make sure we have a command handler and its connected
			if (!connected)
				throw new TTR_Exception("EraseData: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

			// build up the command
			CmdData = new byte[0];

			// The cache is flushed before the erase command is sent, so it is already empty even
			// if the command then fails or the reply length is wrong.
			DeviceCache.flush();

			// send the command
			ExecuteFunction(CMD_ERASE_DATA, CmdData, ref RespData);
			hexprint(KERNEL_DEBUG_LEVEL_2, "EraseData", RespData);

			// process the response
			if (RespData.Length != 0)
				throw new TTR_Exception("EraseData: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

		}


		#endregion

		#region "Internal Device Class Definitions"
		//=====================================
		// Internal device Class Definitions
		//=====================================

		// DeviceOrientation : Class to read and write Device Orient
		[Serializable()]
		public class DeviceOrientation
		{
			// Constants
			public const byte ORTAXIS_X_POS = 0x01;
			/// <summary>
			/// Each axis direction owns one bit of OrtBits, 0x01 through 0x20; bits 0x40 and 0x80
			/// have no named flag.
			/// </summary>
			public const byte ORTAXIS_X_NEG = 0x02;
			public const byte ORTAXIS_Y_POS = 0x04;
			public const byte ORTAXIS_Y_NEG = 0x08;
			public const byte ORTAXIS_Z_POS = 0x10;
			public const byte ORTAXIS_Z_NEG = 0x20;

			/// <summary>
			/// The ORT_ values are a separate numbering from 0 to 6. OrtValue uses them to name a
			/// single orientation; they are not bit masks.
			/// </summary>
			public const int ORT_X_NONE     = 0;
			public const int ORT_X_POSITIVE = 1;
			public const int ORT_X_NEGATIVE = 2;
			public const int ORT_Y_POSITIVE = 3;
			public const int ORT_Y_NEGATIVE = 4;
			public const int ORT_Z_POSITIVE = 5;
			public const int ORT_Z_NEGATIVE = 6;

			// private
			private byte OrtBits = 0;

			// public
			public int OrtCount
			{
				get
				{
					// Counts how many of the six direction bits are set; 0x05 (X+ and Y+) gives 2.
					// Bits 0x40 and 0x80 are not counted.
					int count = 0;
					if (XPositive) count++;
					if (XNegative) count++;
					if (YPositive) count++;
					if (YNegative) count++;
					if (ZPositive) count++;
					if (ZNegative) count++;
					return count;
				}
			}

			public int OrtValue
			{
				get
				{
					// When several bits are set, the first match in the order X+, X-, Y+, Y-, Z+,
					// Z- wins, so 0x05 reads as ORT_X_POSITIVE. With none set the result is
					// ORT_X_NONE (0).
					if (XPositive)
						return ORT_X_POSITIVE;
					if (XNegative)
						return ORT_X_NEGATIVE;
					if (YPositive)
						return ORT_Y_POSITIVE;
					if (YNegative)
						return ORT_Y_NEGATIVE;
					if (ZPositive)
						return ORT_Z_POSITIVE;
					if (ZNegative)
						return ORT_Z_NEGATIVE;

					return ORT_X_NONE;
				}

				set
				{
					// The setter clears all bits first, so at most one flag remains. Any value
					// outside 1 to 6, including ORT_X_NONE, leaves OrtBits at 0. Setting
					// ORT_Y_NEGATIVE (4) gives OrtBits 0x08.
					OrtBits = 0;
					switch (value)
					{
						case ORT_X_POSITIVE:
							XPositive = true;
							break;

						case ORT_X_NEGATIVE:
							XNegative = true;
							break;

						case ORT_Y_POSITIVE:
							YPositive = true;
							break;

						case ORT_Y_NEGATIVE:
							YNegative = true;
							break;

						case ORT_Z_POSITIVE:
							ZPositive = true;
							break;

						case ORT_Z_NEGATIVE:
							ZNegative = true;
							break;
					}
				}
			}


			public byte Ort
			{
				// Ort passes the byte through unchecked, so it can set several axis bits at once
				// or set bits 0x40 and 0x80.
				get { return OrtBits; }
				set { OrtBits = value; }
			}

			public bool XPositive
			{
				get { return (OrtBits & ORTAXIS_X_POS) != 0; }
				// To clear a flag, the complement is taken in int and masked to one byte before
				// the cast: ~0x01 & 0xFF is 0xFE, which clears only this bit. The other five
				// setters work the same way.
				set
				{
					if (value)
						OrtBits |= ORTAXIS_X_POS;
					else
						OrtBits &= (byte)(~ORTAXIS_X_POS & 0xFF);
				}
			}

			public bool XNegative
			{
				get { return (OrtBits & ORTAXIS_X_NEG) != 0; }
				set
				{
					if (value)
						OrtBits |= ORTAXIS_X_NEG;
					else
						OrtBits &= (byte)(~ORTAXIS_X_NEG & 0xFF);
				}
			}

			public bool YPositive
			{
				get { return (OrtBits & ORTAXIS_Y_POS) != 0; }
				set
				{
					if (value)
						OrtBits |= ORTAXIS_Y_POS;
					else
						OrtBits &= (byte)(~ORTAXIS_Y_POS & 0xFF);
				}
			}

			public bool YNegative
			{
				get { return (OrtBits & ORTAXIS_Y_NEG) != 0; }
				set
				{
					if (value)
						OrtBits |= ORTAXIS_Y_NEG;
					else
						OrtBits &= (byte)(~ORTAXIS_Y_NEG & 0xFF);
				}
			}

			public bool ZPositive
			{
				get { return (OrtBits & ORTAXIS_Z_POS) != 0; }
				set
				{
					if (value)
						OrtBits |= ORTAXIS_Z_POS;
					else
						OrtBits &= (byte)(~ORTAXIS_Z_POS & 0xFF);
				}
			}

			public bool ZNegative
			{
				get { return (OrtBits & ORTAXIS_Z_NEG) != 0; }
				set
				{
					if (value)
						OrtBits |= ORTAXIS_Z_NEG;
					else
						OrtBits &= (byte)(~ORTAXIS_Z_NEG & 0xFF);
				}
			}

			// Constructor to set everything false
			public DeviceOrientation()
			{
				// Starts with no direction set, so OrtValue reads ORT_X_NONE and OrtString returns
				// "None".
				OrtBits = 0;
			}

			// public methods

			// ToString()
			// This is for debugging
			public override string ToString()
			{
				// Builds a multi-line dump: the raw byte as two hex digits, then each flag on its
				// own line.
				string s = "";

				s += string.Format("OrtBits   = {0:X2}\n", OrtBits);
				s += string.Format("XPositive = {0}\n", XPositive);
				s += string.Format("XNegative = {0}\n", XNegative);
				s += string.Format("YPositive = {0}\n", YPositive);
				s += string.Format("YNegative = {0}\n", YNegative);
				s += string.Format("ZPositive = {0}\n", ZPositive);
				s += string.Format("ZNegative = {0}\n", ZNegative);

				return s;
			}

			// OrtString()
			// Return orientation as a string
			public string OrtString()
			{
				string s = "";

				// Only an all-zero byte gives "None"; if only bits 0x40 or 0x80 are set, the
				// result is an empty string. Otherwise each set direction adds its label and a
				// trailing space, so 0x05 gives "X+ Y+ ".
				if (OrtBits == 0) return "None";
				if (XPositive) s += "X+ ";
				if (XNegative) s += "X- ";
				if (YPositive) s += "Y+ ";
				if (YNegative) s += "Y- ";
				if (ZPositive) s += "Z+ ";
				if (ZNegative) s += "Z- ";

				return s;
			}
		}

		/// <summary>
		/// Holds one decoded 18-byte record; ParseMonitorStatus fills Data first and then sets
		/// every field from it.
		/// </summary>
		public class MonitorStatus
		{
			// public data
			public byte[]  Data;
			public uint    Time_Seconds                = 0;
			public int     Time_Ticks                  = 0;
			public bool    Remote_Start                = false;
			public uint    Delayed_Start               = 0;
			public int     Preprocessing_Time          = 0;
			public int     Seconds_Till_Epoch          = 0;
			public int     Data_Flash_Page             = 0;
			public int     Event_Flash_Page            = 0;
			public int     Monitor_Info_Count          = 0;

			// constuctor
			public MonitorStatus()
			{
			}

			// for debugging
			public override string ToString()
			{
				string s = "";
				s += string.Format("Time Seconds         = {0}\n", Time_Seconds);
				s += string.Format("Time Ticks           = {0}\n", Time_Ticks);
				s += string.Format("Remote Start         = {0}\n", Remote_Start);
				s += string.Format("Delayed Start        = {0}\n", Delayed_Start);
				s += string.Format("Preprocessing Time   = {0}\n", Preprocessing_Time);
				s += string.Format("Seconds Till Epoch   = {0}\n", Seconds_Till_Epoch);
				s += string.Format("Data Flash Page      = {0}\n", Data_Flash_Page);
				s += string.Format("Event Flash Page     = {0}\n", Event_Flash_Page);
				s += string.Format("Monitor Info Count   = {0}\n", Monitor_Info_Count);

				return s;
			}


			public void StoreData(byte[] data, int idx, int count)
			{
				// Throws ERR_INVALIDPARAMETER when fewer than count bytes remain after idx.
				// Negative arguments pass this check and are left to the array allocation or
				// Array.Copy, which throw their own exceptions.
				if ((data.Length - idx - count) < 0)
					throw new TTR_Exception("StoreData: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);

				// Data gets a fresh copy, so later changes to the caller's buffer do not change
				// the stored record.
				this.Data = new byte[count];
				Array.Copy(data, idx, this.Data, 0, count);
			}

			public void ParseMonitorStatus(byte[] data)
			{
				// Parses from the start of the buffer.
				ParseMonitorStatus(data, 0);
			}


			// ParseMonitorStatus()
			public void ParseMonitorStatus(byte[] pdata, int idx)
			{
				int cidx = 0;

				// Copies 18 bytes starting at idx into Data; from here on, offsets count from 0 in
				// Data, not from idx in pdata.
				StoreData(pdata, idx, 18);

				// Layout: 4-byte seconds, 1 tick byte, 1 remote-start flag, 4-byte delayed start,
				// 1 preprocessing byte, three 16-bit values and a final count byte:
				// 4+1+1+4+1+2+2+2+1 = 18.
				Time_Seconds       = ExtractU32(Data, cidx); cidx += 4;
				Time_Ticks         = Data[cidx];        cidx++;
				Remote_Start       = ExtractBoolU8(Data, cidx);        cidx++;
				Delayed_Start      = ExtractU32(Data, cidx); cidx += 4;
				Preprocessing_Time = Data[cidx];        cidx++;
				Seconds_Till_Epoch = ExtractU16(Data, cidx); cidx += 2;
				Data_Flash_Page    = ExtractU16(Data, cidx); cidx += 2;
				Event_Flash_Page   = ExtractU16(Data, cidx); cidx += 2;
				Monitor_Info_Count = Data[cidx];       cidx++;
			}
		}


		// DeviceStatus
		public class DeviceStatus
		{
			// public data
			public byte[]      Data                        = null;
			/// <summary>
			/// State stays Idle until ParseDeviceStatus overwrites it.
			/// </summary>
			public MonitorState State                      = MonitorState.Idle;
			public int         Data_Flash_Count            = 0;
			public int         Data_Sample_Count           = 0;
			public int         Event_Flash_Count           = 0;
			public int         Event_Sample_Count          = 0;

			// constructor
			public DeviceStatus()
			{
			}

			// ToString()
			// This is for debugging
			public override string ToString()
			{
				string s = "";
				s += string.Format("State               = {0}\n", State.ToString());
				s += string.Format("Data Flash Count    = {0}\n", Data_Flash_Count);
				s += string.Format("Data Sample Count   = {0}\n", Data_Sample_Count);
				s += string.Format("Event Flash Count   = {0}\n", Event_Flash_Count);
				s += string.Format("Event Sample Count  = {0}\n", Event_Sample_Count);

				return s;
			}

			/// <summary>
			/// Uses the same bounds rule as MonitorStatus.StoreData and likewise stores its own
			/// copy of the slice.
			/// </summary>
			public void StoreData(byte[] data,int idx, int count)
			{
				if ((data.Length - idx - count) < 0)
	                throw new TTR_Exception("StoreData: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);

				this.Data = new byte[count];
				Array.Copy(data, idx, this.Data, 0, count);
			}

			public void ParseDeviceStatus(byte[] data)
			{
				// Parses from the start of the buffer.
				ParseDeviceStatus(data, 0);
			}


			// ParseDeviceStatus()
			public void ParseDeviceStatus(byte[] pdata, int idx)
			{
				int cidx = 0;

				// Copies a 9-byte slice: one state byte followed by four 16-bit counters, 1 + 4×2
				// = 9.
				StoreData(pdata, idx, 9);

				// The byte is cast to MonitorState without a range check. A value with no named
				// member is kept as its number, and ToString prints that number.
				State              = (MonitorState)Data[cidx]; cidx++;
				Data_Flash_Count   = ExtractU16(Data, cidx);   cidx += 2;
				Data_Sample_Count  = ExtractU16(Data, cidx);   cidx += 2;
				Event_Flash_Count  = ExtractU16(Data, cidx);   cidx += 2;
				Event_Sample_Count = ExtractU16(Data, cidx);   cidx += 2;
			}
		}


		// MeasurementData
		public partial class MeasurementData
		{
			// Constants
			public const int MEASUREMENTDATA_EPOCH              =  1;
			/// <summary>
			/// Identifiers 2 to 16 follow EPOCH = 1 without gaps, one per measurement kind.
			/// </summary>
			public const int MEASUREMENTDATA_XAS                =  2;
			public const int MEASUREMENTDATA_YAS                =  3;
			public const int MEASUREMENTDATA_ZAS                =  4;
			public const int MEASUREMENTDATA_VM                 =  5;
			public const int MEASUREMENTDATA_ORT                =  6;
			public const int MEASUREMENTDATA_NZG                =  7;
			public const int MEASUREMENTDATA_PW                 =  8;
			public const int MEASUREMENTDATA_TEMP               =  9;
			public const int MEASUREMENTDATA_BUTTON             = 10;
			public const int MEASUREMENTDATA_VBAT               = 11;
			public const int MEASUREMENTDATA_CALIBRATION        = 12;
			public const int MEASUREMENTDATA_EVENT              = 13;
			public const int MEASUREMENTDATA_EVENTBUFFER_X      = 14;
			public const int MEASUREMENTDATA_EVENTBUFFER_Y      = 15;
			public const int MEASUREMENTDATA_EVENTBUFFER_Z      = 16;

			// public data
			public byte[]      Data                        = null;
			/// <summary>
			/// Measurement is a plain int, so nothing limits it to the MEASUREMENTDATA_ constants;
			/// its default 0 matches none of them.
			/// </summary>
			public int         Measurement                 = 0;

			// Epoch data
			public ushort      Alert_Flags1                = 0;
			public ushort      Alert_Flags2                = 0;
			public int         Epoch_Count                 = 0;
			public int         Epoch_Sample_Count          = 0;
			public int         Epoch_Data_Buffer_Byte      = 0;
			public int         Epoch_Data_Buffer_Bit       = 0;
			public int         Epoch_Record_Size           = 0;
			public bool        Epoch_First_Sample          = false;

			// Epoch XAS Data
			public double      XAS_Epoch_Value             = 0;
			public double      XAS_Epoch_Servo_Level       = 0;
			public double      XAS_Epoch_Sum               = 0;
			public double      XAS_Epoch_Average           = 0;
			public double      XAS_Epoch_Min               = 0;
			public double      XAS_Epoch_Max               = 0;
			public double      XAS_Epoch_TC_Max_Duration   = 0;
			public double      XAS_Epoch_TC_Min_Duration   = 0;
			public int         XAS_Epoch_TC_Count          = 0;

			// Epoch YAS Data
			public double      YAS_Epoch_Value             = 0;
			public double      YAS_Epoch_Servo_Level       = 0;
			public double      YAS_Epoch_Sum               = 0;
			public double      YAS_Epoch_Average           = 0;
			public double      YAS_Epoch_Min               = 0;
			public double      YAS_Epoch_Max               = 0;
			public double      YAS_Epoch_TC_Max_Duration   = 0;
			public double      YAS_Epoch_TC_Min_Duration   = 0;
			public int         YAS_Epoch_TC_Count          = 0;

			// Epoch ZAS Data
			public double      ZAS_Epoch_Value             = 0;
			public double      ZAS_Epoch_Servo_Level       = 0;
			public double      ZAS_Epoch_Sum               = 0;
			public double      ZAS_Epoch_Average           = 0;
			public double      ZAS_Epoch_Min               = 0;
			public double      ZAS_Epoch_Max               = 0;
			public double      ZAS_Epoch_TC_Max_Duration   = 0;
			public double      ZAS_Epoch_TC_Min_Duration   = 0;
			public int         ZAS_Epoch_TC_Count          = 0;

			// Epoch VM Data
			public double      VM_Epoch_AccelV             = 0;
			public double      VM_Epoch_Max                = 0;
			public double      VM_Epoch_Sum                = 0;
			public double      VM_Epoch_Average            = 0;
			public double      VM_Epoch_TC_Duration        = 0;
			public int         VM_Epoch_TC_Count           = 0;

			// Epoch Orientation Data
			public double      ORT_Epoch_Sample_XLP_G      = 0;
			public double      ORT_Epoch_Sample_YLP_G      = 0;
			public double      ORT_Epoch_Sample_ZLP_G      = 0;
			/// <summary>
			/// Each orientation field gets its own DeviceOrientation instance, so changing one
			/// never alters another.
			/// </summary>
			public DeviceOrientation ORT_Epoch_Orientation = new DeviceOrientation();
			public DeviceOrientation ORT_Epoch_Current     = new DeviceOrientation();
			public DeviceOrientation ORT_Epoch_Old         = new DeviceOrientation();
			public DeviceOrientation ORT_Epoch_Stable      = new DeviceOrientation();
			public DeviceOrientation ORT_Epoch_First       = new DeviceOrientation();
			public double      ORT_Epoch_Durration         = 0;

			// Epoch NZG Data
			public double      NZG_Epoch_Durration         = 0;
			public int         NZG_Epoch_Count             = 0;
			public double      NZG_Epoch_MaxDurration      = 0;

			// Epoch PW Data
			public double      PW_Epoch_AccelV             = 0;
			public double      PW_Epoch_NZG_Durration      = 0;
			public double      PW_Epoch_NZG_Time           = 0;
			public bool        PW_Epoch_InPW               = false;
			public bool        PW_Epoch_Alert              = false;
			public bool        PW_Epoch_Alert_Peak         = false;
			public bool        PW_Epoch_Alert_Durration    = false;
			public bool        PW_Epoch_Alert_DeltaV       = false;
			public double      PW_Epoch_Peak               = 0;
			public double      PW_Epoch_Durration          = 0;
			public double      PW_Epoch_DeltaV             = 0;
			public bool        PW_Epoch_NZG_Accociate      = false;
			public bool        PW_Epoch_Sig_Update         = false;
			public double      PW_Epoch_Sig_Peak           = 0;
			public double      PW_Epoch_Sig_Durration      = 0;
			public double      PW_Epoch_Sig_DeltaV         = 0;
			public bool        PW_Epoch_Sig_NZG_Accociate  = false;

			public int         X_Offset                    = 0;
			public int         Y_Offset                    = 0;
			public int         Z_Offset                    = 0;
			public int         X_Slope                     = 0;
			public int         Y_Slope                     = 0;
			public int         Z_Slope                     = 0;

			// Event Data
			public uint        ER_Event_Start_Time         = 0;
			public int         ER_Event_Start_Ticks        = 0;
			public bool        ER_Event_Trigered           = false;
			public bool        ER_Event_Last_Trigered      = false;
			public int         ER_Event_Time               = 0;
			public int         ER_Event_Motion_Durration   = 0;
			public int         ER_Event_PreBuffer_Head     = 0;
			public int         ER_Event_PreBuffer_Count    = 0;
			public int         ER_Event_PreBuffer_Tail     = 0;

			/// <summary>
			/// Each pre-buffer holds 100 samples. The Head, Tail and Count fields above are plain
			/// ints, and nothing here ties them to that length.
			/// </summary>
			public ushort[]    ER_Event_PreBuffer_X        = new ushort[100];
			public ushort[]    ER_Event_PreBuffer_Y        = new ushort[100];
			public ushort[]    ER_Event_PreBuffer_Z        = new ushort[100];

			// constructor
			public MeasurementData()
			{
				// The loop runs to X's length and indexes Y and Z with the same i, so Y and Z must
				// be at least as long as X. New arrays already start at zero, so after
				// construction all 300 entries are 0.
				int i;

				// clear the event buffer
				for (i = 0; i < ER_Event_PreBuffer_X.Length; i++)
				{
					ER_Event_PreBuffer_X[i] = 0;
					ER_Event_PreBuffer_Y[i] = 0;
					ER_Event_PreBuffer_Z[i] = 0;
				}
			}
		}

		#endregion
	}
}
