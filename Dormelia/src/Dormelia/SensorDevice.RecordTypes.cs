/*
 * Decodes fixed-layout byte records read from a sensor device into nested record classes, and for
 * some of them encodes the values back into byte arrays. Most parsers copy or index a block whose
 * first two bytes hold a CRC16 of the bytes that follow, and set their fields and valid flag only
 * when that CRC matches. DeviceInfo and DeviceCaps also write themselves back as CRC-framed blocks
 * through cmdmaker. Several classes save and restore their fields through a version-tagged
 * BinaryWriter/BinaryReader stream. InfoCache holds one DeviceCal, DeviceCaps, DeviceIdentify,
 * DeviceConfig and DeviceInfo, each with its own enable and ok flags, and a master enable over all
 * of them.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Dormelia;

namespace Dormelia
{
public partial class SensorDevice : sdcomm
{

	#region MeasurementData class

	public partial class MeasurementData
	{

		/// <summary>
		/// meas picks the layout. StoreData is given MeasurementLength(meas) bytes starting at idx,
		/// and every field is then read from Data starting at offset 0. A measurement code that
		/// matches no case changes only Measurement, and the TEMP, BUTTON and VBAT cases decode no
		/// fields.
		/// </summary>
		public void ParseMeasurementData(int meas, byte[] pdata, int idx)
		{
			// i is the running offset into Data, and each read moves it by the field's width: 1, 2
			// or 4 bytes. t is only the loop index for the event buffers.
			int i = 0;
			int t;
			Measurement = meas;
			
			StoreData(pdata, idx, MeasurementLength(Measurement));
			switch (Measurement)
			{
			// The epoch layout is 2+2+2+2+2+1+2+1 = 14 bytes, so the reads must stay in exactly
			// this order.
			case MEASUREMENTDATA_EPOCH:
				Alert_Flags1 = ExtractU16(Data,i);i+=2;
				Alert_Flags2 = ExtractU16(Data,i);i+=2;
				Epoch_Count = ExtractU16(Data,i);i+=2;
				Epoch_Sample_Count = ExtractU16(Data, i);i+=2;
				Epoch_Data_Buffer_Byte = ExtractU16(Data, i); i += 2;
				Epoch_Data_Buffer_Bit = ExtractU8(Data, i); i += 1;
				Epoch_Record_Size = ExtractU16(Data, i); i += 2;
				Epoch_First_Sample = ExtractBoolU8(Data, i); i += 1;
				break;
			case MEASUREMENTDATA_XAS:
				// Signed 16-bit and 32-bit values are divided by 1000.0, so a raw -1500 becomes
				// -1.5. The two threshold-count durations are divided by 100.0, so a raw 250
				// becomes 2.5. The whole block is 18 bytes.
				XAS_Epoch_Value = ExtractS16(Data, i) / 1000.0; i += 2;
				XAS_Epoch_Servo_Level = ExtractS16(Data, i) / 1000.0; i += 2;
				XAS_Epoch_Sum = ExtractS32(Data, i) / 1000.0; i += 4;
				XAS_Epoch_Average = ExtractS16(Data, i) / 1000.0; i += 2;
				XAS_Epoch_Min = ExtractS16(Data, i) / 1000.0; i += 2;
				XAS_Epoch_Max = ExtractS16(Data, i) / 1000.0; i += 2;
				XAS_Epoch_TC_Max_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				XAS_Epoch_TC_Min_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				XAS_Epoch_TC_Count = ExtractU16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_YAS:
				// The Y-axis block has the same 18-byte layout and scaling as the X-axis block.
				YAS_Epoch_Value = ExtractS16(Data, i) / 1000.0; i += 2;
				YAS_Epoch_Servo_Level = ExtractS16(Data, i) / 1000.0; i += 2;
				YAS_Epoch_Sum = ExtractS32(Data, i) / 1000.0; i += 4;
				YAS_Epoch_Average = ExtractS16(Data, i) / 1000.0; i += 2;
				YAS_Epoch_Min = ExtractS16(Data, i) / 1000.0; i += 2;
				YAS_Epoch_Max = ExtractS16(Data, i) / 1000.0; i += 2;
				YAS_Epoch_TC_Max_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				YAS_Epoch_TC_Min_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				YAS_Epoch_TC_Count = ExtractU16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_ZAS:
				// The Z-axis block repeats the X-axis layout byte for byte.
				ZAS_Epoch_Value = ExtractS16(Data, i) / 1000.0; i += 2;
				ZAS_Epoch_Servo_Level = ExtractS16(Data, i) / 1000.0; i += 2;
				ZAS_Epoch_Sum = ExtractS32(Data, i) / 1000.0; i += 4;
				ZAS_Epoch_Average = ExtractS16(Data, i) / 1000.0; i += 2;
				ZAS_Epoch_Min = ExtractS16(Data, i) / 1000.0; i += 2;
				ZAS_Epoch_Max = ExtractS16(Data, i) / 1000.0; i += 2;
				ZAS_Epoch_TC_Max_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				ZAS_Epoch_TC_Min_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				ZAS_Epoch_TC_Count = ExtractU16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_VM:
				// AccelV, Max and Average are read as unsigned 16-bit values, while Sum is signed
				// 32-bit. The block is 13 bytes.
				VM_Epoch_AccelV = ExtractU16(Data, i) / 1000.0; i += 2;
				VM_Epoch_Max = ExtractU16(Data, i) / 1000.0; i += 2;
				VM_Epoch_Sum = ExtractS32(Data, i) / 1000.0; i += 4;
				VM_Epoch_Average = ExtractU16(Data, i) / 1000.0; i+=2;
				VM_Epoch_TC_Duration = ExtractU8(Data, i) / 100.0; i += 1;
				VM_Epoch_TC_Count = ExtractU16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_ORT:
				// Three signed g values come first, then five orientation bytes written into the
				// Ort member of the existing objects, then a duration byte scaled by 0.01 (raw 150
				// gives 1.5). The block is 12 bytes.
				ORT_Epoch_Sample_XLP_G = ExtractS16(Data, i) / 1000.0; i += 2;
				ORT_Epoch_Sample_YLP_G = ExtractS16(Data, i) / 1000.0; i += 2;
				ORT_Epoch_Sample_ZLP_G = ExtractS16(Data, i) / 1000.0; i += 2;
				ORT_Epoch_Orientation.Ort = ExtractU8(Data, i); i += 1;
				ORT_Epoch_Current.Ort = ExtractU8(Data, i); i += 1;
				ORT_Epoch_Old.Ort = ExtractU8(Data, i); i += 1;
				ORT_Epoch_Stable.Ort = ExtractU8(Data, i); i += 1;
				ORT_Epoch_First.Ort = ExtractU8(Data, i); i += 1;
				ORT_Epoch_Durration = ExtractU8(Data, i) * 0.01; i += 1;
				break;
			case MEASUREMENTDATA_NZG:
				// Three one-byte fields, with both durations scaled by 0.01.
				NZG_Epoch_Durration = ExtractU8(Data, i) * 0.01; i += 1;
				NZG_Epoch_Count = ExtractU8(Data, i); i += 1;
				NZG_Epoch_MaxDurration = ExtractU8(Data, i) * 0.01; i += 1;
				break;
			case MEASUREMENTDATA_PW:
				// The PW block is 28 bytes long. Its boolean flags are each read from one byte,
				// and its durations are 16-bit values scaled by 0.01.
				PW_Epoch_AccelV = ExtractU16(Data, i) / 1000.0; i += 2;
				PW_Epoch_NZG_Durration = ExtractU8(Data, i) * 0.01; i += 1;
				PW_Epoch_NZG_Time = ExtractU8(Data, i) * 0.01; i += 1;
				PW_Epoch_InPW = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Alert = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Alert_Peak = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Alert_Durration = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Alert_DeltaV = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Peak = ExtractU16(Data, i) / 1000.0; i += 2;
				PW_Epoch_Durration = ExtractU16(Data, i) * 0.01; i += 2;
				// The unsigned 32-bit value is divided by 1000 and then multiplied by 0.0981, so a
				// raw 10000 gives 10.0 and then 0.981.
				PW_Epoch_DeltaV = (ExtractU32(Data, i) / 1000.0) * 0.0981; i += 4;
				PW_Epoch_NZG_Accociate = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Sig_Update = ExtractBoolU8(Data, i); i += 1;
				PW_Epoch_Sig_Peak = ExtractU16(Data, i) / 1000.0; i += 2;
				PW_Epoch_Sig_Durration = ExtractU16(Data, i) * 0.01; i += 2;
				PW_Epoch_Sig_DeltaV = (ExtractU32(Data, i) / 1000.0) * 0.0981; i += 4;
				PW_Epoch_Sig_NZG_Accociate = ExtractBoolU8(Data, i); i += 1;
				break;
			case MEASUREMENTDATA_TEMP:
				break;
			case MEASUREMENTDATA_BUTTON:
				break;
			case MEASUREMENTDATA_VBAT:
				break;
			case MEASUREMENTDATA_CALIBRATION:
				// The six calibration values are kept as raw signed 16-bit numbers with no
				// scaling, 12 bytes in all.
				X_Offset = ExtractS16(Data, i); i += 2;
				Y_Offset = ExtractS16(Data, i); i += 2;
				Z_Offset = ExtractS16(Data, i); i += 2;
				X_Slope = ExtractS16(Data, i); i += 2;
				Y_Slope = ExtractS16(Data, i); i += 2;
				Z_Slope = ExtractS16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_EVENT:
				// The event header is 4+1+1+1+2+1+2+2+2 = 16 bytes.
				ER_Event_Start_Time = ExtractU32(Data, i); i += 4;
				ER_Event_Start_Ticks = ExtractU8(Data, i); i += 1;
				ER_Event_Trigered = ExtractBoolU8(Data, i); i += 1;
				ER_Event_Last_Trigered = ExtractBoolU8(Data, i); i += 1;
				ER_Event_Time = ExtractU16(Data, i); i += 2;
				ER_Event_Motion_Durration = ExtractU8(Data, i); i += 1;
				ER_Event_PreBuffer_Head = ExtractU16(Data, i); i += 2;
				ER_Event_PreBuffer_Count = ExtractU16(Data, i); i += 2;
				ER_Event_PreBuffer_Tail = ExtractU16(Data, i); i += 2;
				break;
			case MEASUREMENTDATA_EVENTBUFFER_X:
				// Each parse replaces the array with a new one and reads 100 consecutive 16-bit
				// values, which is 200 bytes.
				ER_Event_PreBuffer_X = new UInt16[100];
				for (t = 0; t < 100; t++)
				{
					ER_Event_PreBuffer_X[t] = ExtractU16(Data, i); i += 2;
				}
				break;
			case MEASUREMENTDATA_EVENTBUFFER_Y:
				// The Y buffer uses the same 200-byte layout as X.
				ER_Event_PreBuffer_Y = new UInt16[100];
				for (t = 0; t < 100; t++)
				{
					ER_Event_PreBuffer_Y[t] = ExtractU16(Data, i); i += 2;
				}

				break;
			case MEASUREMENTDATA_EVENTBUFFER_Z:
				// The Z buffer uses the same 200-byte layout as X.
				ER_Event_PreBuffer_Z = new UInt16[100];
				for (t = 0; t < 100; t++)
				{
					ER_Event_PreBuffer_Z[t] = ExtractU16(Data, i); i += 2;
				}

				break;
			}
		}
	}

	#endregion

	#region DevicePassword class

	/// <summary>
	/// A 19-byte record: a 2-byte CRC, one enabled byte and a 16-byte password string.
	/// </summary>
	public class DevicePassword
	{
		public bool valid;
		public bool enabled;
		public string password;


		public DevicePassword()
		{
			valid = false;
			enabled = false;
			password = "";
		}

		/// <summary>
		/// Builds one "name = value" line per field, each ending in a newline.
		/// </summary>
		public override string ToString()
		{
			string ss = "";
			ss += string.Format("valid    = {0}\n", valid);
			ss += string.Format("enabled  = {0}\n", enabled);
			ss += string.Format("password = {0}\n", password);
			return ss;
		}


		public void ParseDevicePassword(byte[] data)
		{
			ParseDevicePassword(data, 0);
		}

		/// <summary>
		/// Throws when fewer than 19 bytes remain after idx. The CRC is computed over the 17 bytes
		/// after the stored CRC. If the two do not match, every field, including valid, keeps its
		/// earlier value.
		/// </summary>
		public void ParseDevicePassword(byte[] data, int idx)
		{
			UInt16 calccrc;
			UInt16 storedcrc;

			if ((data.Length - idx - 19) < 0)
				throw new TTR_Exception("ParseDevicePassword: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);
			calccrc = computecrc16(data, idx+2, 17);
			storedcrc = ExtractU16(data, idx);
			if (storedcrc == calccrc)
			{
				// Any nonzero byte counts as enabled.
				enabled = (data[idx+2] != 0) ? true : false;
				password = ExtractString(data, idx + 3, 16);
				valid = true;
			}

		}

	}

	#endregion

	#region TimeStamp class

	/// <summary>
	/// An 8-byte record: a 2-byte CRC, a 4-byte Seconds_Since_Init and a 2-byte Seconds_Till_Epoch.
	/// </summary>
	public class TimeStamp
	{
		public bool valid;
		public UInt32 Seconds_Since_Init;
		public Int32 Seconds_Till_Epoch;



		public TimeStamp()
		{
			valid = false;
			Seconds_Since_Init = 0;
			Seconds_Till_Epoch = 0;
		}

		public override string ToString()
		{
			string ss = "";
			ss += string.Format("valid               = {0}\n", valid);
			ss += string.Format("Seconds Since Init  = {0}\n", Seconds_Since_Init);
			ss += string.Format("Seconds Till Epoch  = {0}\n", Seconds_Till_Epoch);
			return ss;
		}

		public void ParseTimeStamp(byte[] data)
		{
			ParseTimeStamp(data, 0);
		}

		/// <summary>
		/// Throws when fewer than 8 bytes remain after idx. The CRC covers the 6 bytes that follow
		/// it, and on a mismatch the fields and valid stay as they were.
		/// </summary>
		public void ParseTimeStamp(byte[] data, int idx)
		{
			UInt16 calccrc;
			UInt16 storedcrc;

			if ((data.Length - idx - 8) < 0)
				throw new TTR_Exception("ParseTimeStamp: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);
			calccrc = computecrc16(data, idx+2, 6);
			storedcrc = ExtractU16(data, idx);
			if (storedcrc == calccrc)
			{
				Seconds_Since_Init = ExtractU32(data, idx + 2);
				// The field is Int32, but it is filled from a 16-bit read, so a parsed value is
				// never negative.
				Seconds_Till_Epoch = ExtractU16(data, idx + 6);
				valid = true;
			}
		}



	}

	#endregion

	#region InitTime class

	/// <summary>
	/// Time_Date starts at the UTC time of construction until a parse or Deserialize replaces it.
	/// </summary>
	public class InitTime
	{
		public byte[] Data = null;
		public bool valid = false;
		public DateTime Time_Date = DateTime.UtcNow;
		public string Zone_Info = "";


		public InitTime()
		{
		}

		public override string ToString()
		{
			string ss = "";
			ss += string.Format("valid      = {0}\n", valid);
			// In this format string "/" and ":" are custom format characters, so the current
			// culture's separators appear in the output.
			ss += string.Format("Time Date  = {0}\n", Time_Date.ToString("MM/dd/yyyy HH:mm:ss"));
			ss += string.Format("Zone Info  = {0}\n", Zone_Info);
			return ss;
		}

		/// <summary>
		/// Stream layout: UInt16 version 0, the bool, DateTime.ToBinary as Int64, then the
		/// length-prefixed Zone_Info string. Deserialize must read the fields in this same order.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write((UInt16)0);
			bw.Write(valid);
			bw.Write(Time_Date.ToBinary());
			bw.Write(Zone_Info);
			bw.Flush();
		}

		/// <summary>
		/// Any version tag other than 0 throws before a single field is read.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			int version = br.ReadUInt16();
			if (version != 0) throw new SensorDevice.TTR_Exception("Deserialize: Unsupported serial stream", SensorDevice.TTR_Exception.ERR_UNSUPPORTED);
			valid = br.ReadBoolean();
			Time_Date = DateTime.FromBinary(br.ReadInt64());
			Zone_Info = br.ReadString();
		}


		/// <summary>
		/// Throws when fewer than count bytes remain after idx. Otherwise it copies those bytes
		/// into a new Data array and returns true only when the CRC over bytes 2..count-1 equals
		/// the 16-bit value at offset 0.
		/// </summary>
		public bool StoreData(byte[] data, int idx, int count)
		{
			if ((data.Length - idx - count) < 0)
				throw new TTR_Exception("StoreData: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);
			Data = new byte[count];
			Array.Copy(data, idx, Data, 0, count);
			if (computecrc16(Data, 2, count - 2) == ExtractU16(Data, 0))
				return true;
			else
				return false;
		}

		public void ParseInitTime(byte[] pdata)
		{
			ParseInitTime(pdata, 0);
		}

		/// <summary>
		/// Record is 98 bytes: a 2-byte CRC, a 32-byte date field and a 64-byte zone string. i
		/// starts at 2 to skip the CRC. On a CRC mismatch nothing changes.
		/// </summary>
		public void ParseInitTime(byte[] pdata, int idx)
		{
			int i = 2;

			if (StoreData(pdata, idx, 98) == true)
			{
				// If the date field does not decode, valid becomes false and Zone_Info keeps its
				// old value.
				if (ExtractDateTime(Data, i, 32, out Time_Date) == false)
				{
					valid = false;
					return;
				}
				i += 32;
				Zone_Info =	ExtractString(Data, i, 64);
				i += 64;
			
				valid = true;
			}
		}

	}

	#endregion

	#region DeviceInfo class

	/// <summary>
	/// Serialize writes version 1, which places DeviceType after valid.
	/// </summary>
	[Serializable()]
	public class DeviceInfo
	{
		public byte[] Data = null;
		public bool valid;
		public string SerialNumber;
		public string DateOfManufacture;
		public byte DeviceRev;
		public UInt16 DeviceType = 1;

		public DeviceInfo()
		{
			valid = false;
			SerialNumber = "";
			DateOfManufacture = "";
			DeviceRev = 0;
		}

		public override string ToString()
		{
			string ss = "";
			ss += string.Format("valid             = {0}\n", valid);
			ss += string.Format("DeviceType        = {0}\n", DeviceType);
			ss += string.Format("SerialNumber      = {0}\n", SerialNumber);
			ss += string.Format("DateOfManufacture = {0}\n", DateOfManufacture);
			ss += string.Format("DeviceRev         = {0}\n", DeviceRev);
			return ss;
		}

		public void Serialize(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write((UInt16)1);	// Version 1
			bw.Write(valid);
			bw.Write(DeviceType);
			bw.Write(SerialNumber);
			bw.Write(DateOfManufacture);
			bw.Write(DeviceRev);
			bw.Flush();
		}

		/// <summary>
		/// Version 0 streams carry no DeviceType, so it is set to 1 and the remaining fields are
		/// read at their version-0 positions.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			int version = br.ReadUInt16();
			if (version != 0 && version != 1) throw new SensorDevice.TTR_Exception("Deserialize: Unsupported serial stream", SensorDevice.TTR_Exception.ERR_UNSUPPORTED);
			valid = br.ReadBoolean();
			if (version == 1)
				DeviceType = br.ReadUInt16();
			else
				DeviceType = 1;
			SerialNumber = br.ReadString();
			DateOfManufacture = br.ReadString();
			DeviceRev = br.ReadByte();
		}

		public bool StoreData(byte[] data, int idx, int count)
		{
			if ((data.Length - idx - count) < 0)
				throw new TTR_Exception("StoreData: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);
			Data = new byte[count];
			Array.Copy(data, idx, Data, 0, count);
			if (computecrc16(Data, 2, count - 2) == ExtractU16(Data, 0))
				return true;
			else
				return false;
		}


		/// <summary>
		/// Builds two separately CRC-framed blocks and joins them. The first holds a 32-byte
		/// serial, a 32-byte date and a 1-byte revision, which is the 65-byte block ParseDeviceInfo
		/// checks. The second holds the 2-byte DeviceType.
		/// </summary>
		public byte[] CreateDeviceInfo()
		{
			cmdmaker pre = new cmdmaker();
			cmdmaker data = new cmdmaker();
			cmdmaker data2 = new cmdmaker();
			data.add_string(SerialNumber, 32);
			data.add_string(DateOfManufacture, 32);
			data.add_u8(DeviceRev);
			data2.add_u16(DeviceType);
            pre.add_array(data.ToArrayCRC());
            pre.add_array(data2.ToArrayCRC());

			return pre.ToArray();
		}


        public void ParseDeviceInfo(byte[] data)
        {
            ParseDeviceInfo(data, 0);
        }

		/// <summary>
		/// Reads 71 bytes: CRC, 65-byte block, CRC, 2-byte DeviceType. StoreData's single CRC over
		/// all 69 bytes is ignored, because each block is checked on its own here.
		/// </summary>
		public void ParseDeviceInfo(byte[] pdata, int idx)
		{
			int i = 0;

			StoreData(pdata, idx, 71);

			if (computecrc16(Data, i + 2, 65) == ExtractU16(Data, i))
			{
				i += 2;

				SerialNumber = ExtractString(Data, i, 32); i += 32;
				DateOfManufacture = ExtractString(Data, i, 32); i += 32;
				// Offset 66 is where i stands after the CRC and the two 32-byte strings (2+32+32).
				DeviceRev = ExtractU8(Data, 66);
				i++;
				// The second CRC sits at offset 67 and covers bytes 69 and 70. If that block
				// fails, the record still counts as valid, with DeviceType set to 1.
				if (computecrc16(Data, i + 2, 2) == ExtractU16(Data, i))
				{
					i += 2;
					DeviceType = ExtractU16(Data, i);
					i += 2;
				}
				else
					DeviceType = 1;

				valid = true;
			}
		}

	}

	#endregion

	#region InfoCache class

	/// <summary>
	/// Each of the five records keeps its stored object separately from its ok flag. Getters return
	/// the stored object even when ok is false, so callers have to check the matching *_ok
	/// property.
	/// </summary>
	public class InfoCache
	{
		private DeviceCal _cal;
		private DeviceCaps _caps;
		private DeviceIdentify _id;
		private DeviceConfig _config;
		private DeviceInfo _info;
		private bool _cal_ok;
		private bool _cal_enable;
		private bool _caps_ok;
		private bool _caps_enable;
		private bool _id_ok;
		private bool _id_enable;
		private bool _config_ok;
		private bool _config_enable;
		private bool _info_ok;
		private bool _info_enable;
		private bool _enable;

		public SensorDevice.DeviceInfo info
		{
			get { return _info; }
			// An assignment made while this record is disabled is dropped, and ok is left
			// unchanged.
			set
			{
				if (_info_enable)
				{
					_info = value;
					_info_ok = true;
				}
			}
		}
		public bool info_ok
		{
			// While the master enable is off this reports false without clearing _info_ok, so
			// turning enable back on restores the earlier state.
			get { return _enable ? _info_ok : false;}
		}
		public bool info_enable
		{
			get { return _info_enable; }
			set
			{
				_info_enable = value;
				// Disabling a record also marks its cached value stale. Enabling it does not mark
				// the value fresh.
				if (!value) _info_ok = false;
			}
		}
		/// <summary>
		/// Only marks the value stale. The stored object stays in place and is still returned by
		/// the getter.
		/// </summary>
		public void info_flush()
		{
			_info_ok = false;
		}

		public SensorDevice.DeviceConfig config
		{
			get { return _config; }
			// Same rule as info: the value is stored and marked ok only while config_enable is
			// true.
			set
			{
				if (_config_enable)
				{
					_config = value;
					_config_ok = true;
				}
			}
		}
		public bool config_ok
		{
			get { return _enable ? _config_ok : false;}
		}
		public bool config_enable
		{
			get { return _config_enable; }
			set
			{
				_config_enable = value;
				if (!value) _config_ok = false;
			}
		}
		public void config_flush()
		{
			_config_ok = false;
		}
		public DeviceIdentify id
		{
			get { return _id; }
			// Stored and marked ok only while id_enable is true.
			set
			{
				if (_id_enable)
				{
					_id = value;
					_id_ok = true;
				}
			}
		}
		public bool id_ok
		{
			get { return _enable ? _id_ok : false;}
		}
		public bool id_enable
		{
			get { return _id_enable; }
			set
			{
				_id_enable = value;
				if (!value) _id_ok = false;
			}
		}
		public void id_flush()
		{
			_id_ok = false;
		}
		public DeviceCaps caps
		{
			get { return _caps; }
			// Stored and marked ok only while caps_enable is true.
			set
			{
				if (_caps_enable)
				{
					_caps = value;
					_caps_ok = true;
				}
			}
		}
		public bool caps_ok
		{
			get { return _enable ? _caps_ok : false;}
		}
		public bool caps_enable
		{
			get { return _caps_enable; }
			set
			{
				_caps_enable = value;
				if (!value) _caps_ok = false;
			}
		}
		public void caps_flush()
		{
			_caps_ok = false;
		}
		public DeviceCal cal
		{
			get { return _cal; }
			// Stored and marked ok only while cal_enable is true.
			set
			{
				if (_cal_enable)
				{
					_cal = value;
					_cal_ok = true;
				}
			}
		}
		public bool cal_ok
		{
			get { return _enable ? _cal_ok : false; }
		}
		public bool cal_enable
		{
			get { return _cal_enable; }
			set
			{
				_cal_enable = value;
				if (!value) _cal_ok = false;
			}
		}
		public void cal_flush()
		{
			_cal_ok = false;
		}
		/// <summary>
		/// Marks all five records stale without changing any enable flag.
		/// </summary>
		public void flush()
		{
			cal_flush();
			caps_flush();
			id_flush();
			config_flush();
			info_flush();
		}
		public bool enable
		{
			get { return _enable; }
			set { _enable = value; }
		}
		/// <summary>
		/// Goes through the properties, so passing false also clears every ok flag. The master
		/// enable is left unchanged.
		/// </summary>
		public void all_enable(bool en)
		{
			cal_enable = en;
			caps_enable = en;
			id_enable = en;
			config_enable = en;
			info_enable = en;
		}
		/// <summary>
		/// Each record starts as a new default object, so the getters do not return null before the
		/// first assignment.
		/// </summary>
		public InfoCache()
		{
			enable = false;
			_cal = new DeviceCal();
			_cal_enable = false;
			_cal_ok = false;
			_caps = new DeviceCaps();
			_caps_enable = false;
			_caps_ok = false;
			_id = new DeviceIdentify();
			_id_enable = false;
			_id_ok = false;
			_config = new DeviceConfig();
			_config_enable = false;
			_config_ok = false;
			_info = new DeviceInfo();
			_info_enable = false;
			_info_ok = false;
		}
	}

	#endregion

	#region DeviceCaps class

	[Serializable()]
	public class DeviceCaps
	{
		/// <summary>
		/// These values are what the Accelerometer byte holds and what the switches below compare
		/// against.
		/// </summary>
		public const int ACCELEROMETER_MMA7260 = 0;
		public const int ACCELEROMETER_MMA7261 = 1;
        
        /// <summary>
        /// These values are what the FlashDevice byte holds.
        /// </summary>
        public const int FLASH_AT45DB081B = 0;
		public const int FLASH_AT45DB081D = 1;


        public byte[] Data = null;
		public bool valid;
		public byte Accelerometer;
		public byte FlashDevice;
        public UInt16 SampleRate;

		public DeviceCaps()
		{
			valid = false;
			Accelerometer = ACCELEROMETER_MMA7260;
			FlashDevice = FLASH_AT45DB081B;
			SampleRate = 100;
		}

		/// <summary>
		/// The accelerometer line lists its ranges separated by spaces, or omits the Ranges part
		/// when the list is empty. The leading "\n" of the flash line ends the accelerometer line.
		/// </summary>
		public override string ToString()
		{
			string ss = "";
			ss += string.Format("valid         = {0}\n", valid);
			ss += string.Format("Accelerometer = {0} - {1}",
				Accelerometer, AccelToString());
			List<string> ranges = AccelRanges();
			if (ranges.Count > 0)
			{
				ss += string.Format(" - Ranges = ");
				foreach (string data in ranges)
				{
					ss += string.Format("{0} ", data); 
				}
			}
			ss += string.Format("\nFlashDevice   = {0} - {1}\n",
				FlashDevice, FlashToString());
			ss += string.Format("SampleRate    = {0}\n", SampleRate);
			return ss;
		}

		/// <summary>
		/// Version 1 appends SampleRate after the two bytes.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write((UInt16)1);	// Version 1
			bw.Write(valid);
			bw.Write(Accelerometer);
			bw.Write(FlashDevice);
            bw.Write(SampleRate);
			bw.Flush();
		}

		/// <summary>
		/// A version 0 stream has no SampleRate, so it falls back to 100.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			int version = br.ReadUInt16();
			if (version != 0 && version != 1) throw new SensorDevice.TTR_Exception("Deserialize: Unsupported serial stream", SensorDevice.TTR_Exception.ERR_UNSUPPORTED);
			valid = br.ReadBoolean();
			Accelerometer = br.ReadByte();
			FlashDevice = br.ReadByte();
			if (version == 1)
				SampleRate = br.ReadUInt16();
			else
				SampleRate = 100;
		}


		/// <summary>
		/// The range is an index from 0 to 3 into the list that AccelRanges returns for the current
		/// accelerometer. An unrecognised accelerometer has no ranges, so every index is invalid.
		/// </summary>
		public string AccelRange(int range)
		{
			if (range<0 || range >= AccelRanges().Count) return "Invalid Range";
			return (AccelRanges())[range];
		}

		/// <summary>
		/// The arrays run parallel to the strings in AccelRanges. For example, MMA7261 with range 2
		/// returns 6.7. A range outside 0..3 or an unknown accelerometer returns 0.
		/// </summary>
		public double AccelRangeMaxValue(int range)
		{
			double[] rangemax_MMA7260 = {1.5, 2.0, 4.0, 6.0};
			double[] rangemax_MMA7261 = {2.5, 3.3, 6.7, 10.0};

			if (range < 0 || range > 3) return 0;
			switch (Accelerometer)
			{
				case ACCELEROMETER_MMA7260:
					return rangemax_MMA7260[range];
				case ACCELEROMETER_MMA7261:
					return rangemax_MMA7261[range];
                default:
					return 0;
			}
		}

		/// <summary>
		/// Builds a new list on every call: four entries for either known accelerometer, and empty
		/// for any other value.
		/// </summary>
		public List<string> AccelRanges()
		{
            List<string> lrgstring = new List<string>();
			switch (Accelerometer)
			{
				case ACCELEROMETER_MMA7260:
					lrgstring.Add("1.5");
					lrgstring.Add("2");
					lrgstring.Add("4");
					lrgstring.Add("6");
					break;
				case ACCELEROMETER_MMA7261:
					lrgstring.Add("2.5");
					lrgstring.Add("3.3");
					lrgstring.Add("6.7");
					lrgstring.Add("10");
					break;
                default:
					break;
			}
			return lrgstring;
		}


		private string AccelToString()
		{
			switch (Accelerometer)
			{
				case ACCELEROMETER_MMA7260:
					return "MMA7260 - Low G";
				case ACCELEROMETER_MMA7261:
					return "MMA7261 - High G";
                default:
					return "Unknown";
			}
		}

		private string FlashToString()
		{
			switch (FlashDevice)
			{
				case FLASH_AT45DB081B:
					return "AT45DB081B - 1MB";
				case FLASH_AT45DB081D:
					return "AT45DB081D - 1MB Enhanced";
                default:
					return "Unknown";
			}
		}

		public bool StoreData(byte[] data, int idx, int count)
		{
			if ((data.Length - idx - count) < 0)
				throw new TTR_Exception("StoreData: Invalid Parameter data length", TTR_Exception.ERR_INVALIDPARAMETER);
			Data = new byte[count];
			Array.Copy(data, idx, Data, 0, count);
			if (computecrc16(Data, 2, count - 2) == ExtractU16(Data, 0))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Two CRC-framed blocks: the accelerometer and flash bytes, then the 16-bit SampleRate.
		/// These are the two 2-byte blocks ParseDeviceCaps checks.
		/// </summary>
		public byte[] CreateDeviceCaps()
		{
			cmdmaker pre = new cmdmaker();
			cmdmaker data = new cmdmaker();
			cmdmaker data2 = new cmdmaker();
			data.add_u8(Accelerometer);
			data.add_u8(FlashDevice);
			data2.add_u16(SampleRate);
            pre.add_array(data.ToArrayCRC());
            pre.add_array(data2.ToArrayCRC());
			return pre.ToArray();
		}

		public void ParseDeviceCaps(byte[] data)
		{
			ParseDeviceCaps(data, 0);
		}

		/// <summary>
		/// Reads 8 bytes: CRC, 2 bytes, CRC, 2 bytes. StoreData's combined CRC result is ignored,
		/// and each block is checked on its own instead.
		/// </summary>
		public void ParseDeviceCaps(byte[] data, int idx)
		{
			int i = 0;

			StoreData(data, idx, 8);

			if (computecrc16(Data, i + 2, 2) == ExtractU16(Data, i) )
			{
				i += 2;

				Accelerometer = ExtractU8(Data, i); i++;
				FlashDevice = ExtractU8(Data, i); i++;

				// If the second block fails its CRC, the record is still valid with SampleRate
				// 100.
				if (computecrc16(Data, i + 2, 2) == ExtractU16(Data, i))
				{
					i += 2;
					SampleRate = ExtractU16(Data, i); i+=2;
				}
				else
					SampleRate = 100;

				valid = true;
			}
		}
	}

	#endregion

	#region DeviceAlerts class

	[Serializable()]
	public partial class DeviceAlerts
	{
		/// <summary>
		/// Single-bit masks for the PrimaryAlerts word, one per bit from 0x0001 up to 0x8000.
		/// </summary>
		public const UInt16 ALERT1_XAS_MAX         = 0x0001;
		public const UInt16 ALERT1_XAS_MIN         = 0x0002;
		public const UInt16 ALERT1_XAS_AVERAGE     = 0x0004;
		public const UInt16 ALERT1_YAS_MAX         = 0x0008;
		public const UInt16 ALERT1_YAS_MIN         = 0x0010;
		public const UInt16 ALERT1_YAS_AVERAGE     = 0x0020;
		public const UInt16 ALERT1_ZAS_MAX         = 0x0040;
		public const UInt16 ALERT1_ZAS_MIN         = 0x0080;
		public const UInt16 ALERT1_ZAS_AVERAGE     = 0x0100;
		public const UInt16 ALERT1_VM_MAX          = 0x0200;
		public const UInt16 ALERT1_VM_AVERAGE      = 0x0400;
		public const UInt16 ALERT1_ORIENTATION     = 0x0800;
		public const UInt16 ALERT1_TEMP_LOW        = 0x1000;
		public const UInt16 ALERT1_TEMP_HIGH       = 0x2000;
		public const UInt16 ALERT1_NZG             = 0x4000;
		public const UInt16 ALERT1_PW              = 0x8000;

		/// <summary>
		/// Single-bit masks used in SecondaryAlerts.
		/// </summary>
		public const UInt16 ALERT2_XAS_TC          = 0x0001;
		public const UInt16 ALERT2_YAS_TC          = 0x0002;
		public const UInt16 ALERT2_ZAS_TC          = 0x0004;
		public const UInt16 ALERT2_VM_TC           = 0x0008;

		/// <summary>
		/// Further single-bit masks, defined separately from the ALERT1 and ALERT2 sets.
		/// </summary>
		public const UInt16 GALERT1_FULL_DATA     = 0x0001;
		public const UInt16 GALERT1_FULL_EVENT    = 0x0002;
		public const UInt16 GALERT1_POWER         = 0x0004;


		/// <summary>
		/// Writes version 1 followed by the three UInt16 words in the order Deserialize reads them.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write((UInt16)1);	// Version 1
			bw.Write(Alerts_Global);
			bw.Write(PrimaryAlerts);
			bw.Write(SecondaryAlerts);
			bw.Flush();
		}

		/// <summary>
		/// Versions 0 and 1 share the same layout, so both are read the same way.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			int version = br.ReadUInt16();
			if (version != 0 && version != 1) throw new SensorDevice.TTR_Exception("Deserialize: Unsupported serial stream", SensorDevice.TTR_Exception.ERR_UNSUPPORTED);
			Alerts_Global = br.ReadUInt16();
			PrimaryAlerts = br.ReadUInt16();
			SecondaryAlerts = br.ReadUInt16();
		}

		public bool AlertsSet
		{
			// True when any bit is set in any of the three words.
			get { return (((Alerts_Global == 0) && (PrimaryAlerts == 0) && (SecondaryAlerts == 0))) ? false : true; }
		}

		/// <summary>
		/// The getter tests one bit. The setter ORs the bit in or masks it out. "~" on a UInt16
		/// yields an int, so ~0x0001 is -2, and the unchecked cast turns it into 0xFFFE.
		/// </summary>
		public bool XAxis_Max
		{
			get { return (PrimaryAlerts & ALERT1_XAS_MAX) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_XAS_MAX;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_XAS_MAX);
			}
		}
		public bool XAxis_Min
		{
			get { return (PrimaryAlerts & ALERT1_XAS_MIN) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_XAS_MIN;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_XAS_MIN);
			}
		}
		public bool XAxis_Average
		{
			get { return (PrimaryAlerts & ALERT1_XAS_AVERAGE) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_XAS_AVERAGE;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_XAS_AVERAGE);
			}
		}
		/// <summary>
		/// Unlike the other axis properties, this one reads and writes SecondaryAlerts.
		/// </summary>
		public bool XAxis_ThresholdCount
		{
			get { return (SecondaryAlerts & ALERT2_XAS_TC) != 0 ? true : false; }
			set
			{
				if (value)
					SecondaryAlerts |= ALERT2_XAS_TC;
				else
					SecondaryAlerts &= unchecked((UInt16)~ALERT2_XAS_TC);
			}
		}
		/// <summary>
		/// Same bit handling as XAxis_Max, applied to the Y-axis maximum bit.
		/// </summary>
		public bool YAxis_Max
		{
			get { return (PrimaryAlerts & ALERT1_YAS_MAX) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_YAS_MAX;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_YAS_MAX);
			}
		}
		public bool YAxis_Min
		{
			get { return (PrimaryAlerts & ALERT1_YAS_MIN) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_YAS_MIN;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_YAS_MIN);
			}
		}
		public bool YAxis_Average
		{
			get { return (PrimaryAlerts & ALERT1_YAS_AVERAGE) != 0 ? true : false; }
			set
			{
				if (value)
					PrimaryAlerts |= ALERT1_YAS_AVERAGE;
				else
					PrimaryAlerts &= unchecked((UInt16)~ALERT1_YAS_AVERAGE);
			}
		}

	}

	#endregion
}
}
