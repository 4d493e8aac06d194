/*
 * Turns a sensor device's configuration into a readable report, a versioned binary stream and a
 * raw byte block, and derives some of its settings. Serialize writes a version number, the bytes
 * from CreateDeviceConfig and the valid flag; Deserialize reads that version back and sends the
 * payload to the matching parser. ParseDeviceConfig_v0 first copies and CRC-checks its bytes
 * through StoreData, then walks the block field by field, scaling stored integers into engineering
 * values. SetModeEnable splits the flash pages between data and event recording, SetFilters turns
 * a low-pass cutoff into integer filter coefficients, and ComputePreprocessing_Time sets the lead
 * time from the orientation and event-recording settings.
 */
using System;
using System.IO;

using Dormelia;

#region Transport Device TTR

namespace Dormelia
{
public partial class SensorDevice : Dormelia.sdcomm
{
	#region Structure
	public partial class DeviceConfig
	{
		/// <summary>
		/// Builds a multi-line "name = value" report, one field per line in a fixed order. Most
		/// doubles print with two decimals and the temperature limits with one. The
		/// Measurement_Enable, Alert_Enable and ORT_Alert_Correct parts append their own ToString
		/// text with no label or line break added here.
		/// </summary>
		public override string ToString()
		{
			string s = "";

			s += String.Format("valid                  = {0}\n", valid);

			s += String.Format("Data_Enable            = {0}\n", Data_Enable);
			s += String.Format("Event_Enable           = {0}\n", Event_Enable);

			s += String.Format("Epoch                  = {0:0.00}\n", Epoch);
			s += String.Format("Accel_Range            = {0}\n", Accel_Range);

			s += String.Format("Data_Flash_Start_Page  = {0}\n", Data_Flash_Start_Page);
			s += String.Format("Data_Flash_Max_Pages   = {0}\n", Data_Flash_Max_Pages);
			s += String.Format("Event_Flash_Start_Page = {0}\n", Event_Flash_Start_Page);
			s += String.Format("Event_Flash_Max_Pages  = {0}\n", Event_Flash_Max_Pages);
                
			s += String.Format("Remote_Start           = {0}\n", Remote_Start);
			s += String.Format("Delayed_Start          = {0}\n", Delayed_Start);

			s += String.Format("Preprocessing_Time     = {0}\n", Preprocessing_Time);
			s += String.Format("Filter_LP_Enable       = {0}\n", Filter_LP_Enable);
			s += String.Format("Filter_LP_CutOff       = {0:0.00}\n", Filter_LP_CutOff);
			s += String.Format("  Filter_LP_Alpha      = {0}\n", Filter_LP_Alpha);
			s += String.Format("  Filter_LP_Beta       = {0}\n", Filter_LP_Beta);
			s += String.Format("  Filter_LP_Gamma      = {0}\n", Filter_LP_Gamma);

			s += String.Format("Store_Enable           = {0}\n", Store_Enable);
			s += String.Format("Notes                  = {0}\n", Notes);

			s += Measurement_Enable.ToString();
			s += Alert_Enable.ToString();

			// X
			s += String.Format("XAS_Set_Coupling       = {0}\n", XAS_Set_Coupling.ToString());
			s += String.Format("XAS_Set_Rate           = {0}\n", XAS_Set_Rate);
			s += String.Format("XAS_Set_Abs_Enable     = {0}\n", XAS_Set_Abs_Enable);

			s += String.Format("XAS_Set_TC_Max         = {0:0.00}\n", XAS_Set_TC_Max);
			s += String.Format("XAS_Set_TC_Min         = {0:0.00}\n", XAS_Set_TC_Min);
			s += String.Format("XAS_Set_TC_Duration    = {0:0.00}\n", XAS_Set_TC_Duration);

			s += String.Format("XAS_Alert_Max          = {0:0.00}\n", XAS_Alert_Max);
			s += String.Format("XAS_Alert_Min          = {0:0.00}\n", XAS_Alert_Min);
			s += String.Format("XAS_Alert_Average_Max  = {0:0.00}\n", XAS_Alert_Average_Max);
			s += String.Format("XAS_Alert_Average_Min  = {0:0.00}\n", XAS_Alert_Average_Min);
			s += String.Format("XAS_Alert_TC_Count     = {0}\n", XAS_Alert_TC_Count);

			// Y
			s += String.Format("YAS_Set_Coupling       = {0}\n", YAS_Set_Coupling.ToString());
			s += String.Format("YAS_Set_Rate           = {0}\n", YAS_Set_Rate);
			s += String.Format("YAS_Set_Abs_Enable     = {0}\n", YAS_Set_Abs_Enable);

			s += String.Format("YAS_Set_TC_Max         = {0:0.00}\n", YAS_Set_TC_Max);
			s += String.Format("YAS_Set_TC_Min         = {0:0.00}\n", YAS_Set_TC_Min);
			s += String.Format("YAS_Set_TC_Duration    = {0:0.00}\n", YAS_Set_TC_Duration);

			s += String.Format("YAS_Alert_Max          = {0:0.00}\n", YAS_Alert_Max);
			s += String.Format("YAS_Alert_Min          = {0:0.00}\n", YAS_Alert_Min);
			s += String.Format("YAS_Alert_Average_Max  = {0:0.00}\n", YAS_Alert_Average_Max);
			s += String.Format("YAS_Alert_Average_Min  = {0:0.00}\n", YAS_Alert_Average_Min);
			s += String.Format("YAS_Alert_TC_Count     = {0}\n", YAS_Alert_TC_Count);


			// Z
			s += String.Format("ZAS_Set_Coupling       = {0}\n", ZAS_Set_Coupling.ToString());
			s += String.Format("ZAS_Set_Rate           = {0}\n", ZAS_Set_Rate);
			s += String.Format("ZAS_Set_Abs_Enable     = {0}\n", ZAS_Set_Abs_Enable);

			s += String.Format("ZAS_Set_TC_Max         = {0:0.00}\n", ZAS_Set_TC_Max);
			s += String.Format("ZAS_Set_TC_Min         = {0:0.00}\n", ZAS_Set_TC_Min);
			s += String.Format("ZAS_Set_TC_Duration    = {0:0.00}\n", ZAS_Set_TC_Duration);

			s += String.Format("ZAS_Alert_Max          = {0:0.00}\n", ZAS_Alert_Max);
			s += String.Format("ZAS_Alert_Min          = {0:0.00}\n", ZAS_Alert_Min);
			s += String.Format("ZAS_Alert_Average_Max  = {0:0.00}\n", ZAS_Alert_Average_Max);
			s += String.Format("ZAS_Alert_Average_Min  = {0:0.00}\n", ZAS_Alert_Average_Min);
			s += String.Format("ZAS_Alert_TC_Count     = {0}\n", ZAS_Alert_TC_Count);


			// VM
			s += String.Format("VM_Set_Baseline        = {0:0.00}\n", VM_Set_Baseline);
			s += String.Format("VM_Set_Abs_Enable      = {0}\n", VM_Set_Abs_Enable);
                
			s += String.Format("VM_Set_TC_Max          = {0:0.00}\n", VM_Set_TC_Max);
			s += String.Format("VM_Set_TC_Duration     = {0:0.00}\n", VM_Set_TC_Duration);

			s += String.Format("VM_Alert_Max           = {0:0.00}\n", VM_Alert_Max);
			s += String.Format("VM_Alert_Average       = {0:0.00}\n", VM_Alert_Average);
			s += String.Format("VM_Alert_TC_Count      = {0}\n", VM_Alert_TC_Count);


			// Orientation
			s += String.Format("ORT_Set_Stable         = {0:0.00}\n", ORT_Set_Stable);
			s += ORT_Alert_Correct.ToString();


			// Zero-G
			s += String.Format("NZG_Set_Threshold      = {0:0.00}\n", NZG_Set_Threshold);
			s += String.Format("NZG_Set_Durration      = {0:0.00}\n", NZG_Set_Durration);
			s += String.Format("NZG_Alert_Count        = {0}\n", NZG_Alert_Count);

			// Pulse Width
			s += String.Format("PW_Set_Baseline        = {0:0.00}\n", PW_Set_Baseline);
			s += String.Format("PW_Set_Threshold       = {0:0.00}\n", PW_Set_Threshold);
			s += String.Format("PW_Set_NZG_Time        = {0:0.00}\n", PW_Set_NZG_Time);
			s += String.Format("PW_Set_SortBy          = {0}\n", PW_Set_SortBy.ToString());
			s += String.Format("PW_Set_NZG_Threshold   = {0:0.00}\n", PW_Set_NZG_Threshold);
			s += String.Format("PW_Set_NZG_Durration   = {0:0.00}\n", PW_Set_NZG_Durration);

			s += String.Format("PW_Alert_Peak          = {0:0.00}\n", PW_Alert_Peak);
			s += String.Format("PW_Alert_Durration     = {0:0.00}\n", PW_Alert_Durration);
			s += String.Format("PW_Alert_DeltaV        = {0:0.00}\n", PW_Alert_DeltaV);

			s += String.Format("PW_Alert_NZG           = {0}\n", PW_Alert_NZG);
			s += String.Format("PW_Alert_Logic_OP      = {0}\n", PW_Alert_Logic_OP.ToString());

			// Legacy Event Recording Mode
			s += String.Format("ER_Set_Trigger_Start   = {0}\n", ER_Set_Trigger_Start.ToString());
			s += String.Format("ER_Set_Trigger_Stop    = {0}\n", ER_Set_Trigger_Stop.ToString());

			s += String.Format("ER_Set_PreTrig_Time    = {0:0.00}\n", ER_Set_PreTrig_Time);
			s += String.Format("ER_Set_Record_Time     = {0:0.00}\n", ER_Set_Record_Time);

			s += String.Format("ER_Set_Threshold       = {0:0.00}\n", ER_Set_Threshold);
			s += String.Format("ER_Set_Durration       = {0:0.00}\n", ER_Set_Durration);
			s += String.Format("ER_Set_LED_Status      = {0}\n", ER_Set_LED_Status);

			// Temperature Alert Settings
			s += String.Format("TEMP_Alert_Low         = {0:0.0}\n", TEMP_Alert_Low);
			s += String.Format("TEMP_Alert_High        = {0:0.0}\n", TEMP_Alert_High);

			return s;
		}

		/// <summary>
		/// Writes a 2-byte little-endian version, then the payload from CreateDeviceConfig, then
		/// one byte for valid. Deserialize expects a version 1 payload of exactly 431 bytes, so the
		/// builder and ParseDeviceConfig must agree on that length. The writer is flushed but not
		/// disposed, so the caller's stream stays open and positioned after the record.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);

			UInt16 ver = 1;

			bw.Write(ver);
			bw.Write(CreateDeviceConfig());
			bw.Write(valid);
			bw.Flush();
		}

		/// <summary>
		/// Reads the record that Serialize writes and dispatches on its version. Each case must
		/// read exactly its payload length before the trailing valid byte, or the flag is taken
		/// from the wrong position.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);

			int ver = br.ReadUInt16();

			switch(ver)
			{
				case 0:
				{
					// Version 0 records carry the older 405-byte layout. The valid flag read from
					// the stream then replaces whatever the parser set, including after a CRC
					// mismatch.
					ParseDeviceConfig_v0(br.ReadBytes(405),0);

					valid = br.ReadBoolean();

					break;
				}
				case 1:
				{
					ParseDeviceConfig(br.ReadBytes(431));

					valid = br.ReadBoolean();

					break;
				}
				default:
				{
					// Any version other than 0 or 1 is rejected without changing the object.
					throw new ttrbase.TTR_Exception("Deserialize: Unsupported serial stream", ttrbase.TTR_Exception.ERR_UNSUPPORTED);
				}
			}
		}

		/// <summary>
		/// Adds the bit widths reported by the enabled measurements and alerts to give the size of
		/// one stored data record.
		/// </summary>
		public int DataRecordBitSize()
		{
			return Measurement_Enable.MeasurementBitSize() + Alert_Enable.AlertBitSize();
		}


		/// <summary>
		/// Takes the largest lead time needed by any enabled feature and rounds it up to whole
		/// units. Orientation needs ORT_Set_Stable + 0.10 and event recording needs
		/// ER_Set_PreTrig_Time + 0.5; every other enabled flag contributes 0. Example: stable 1.25
		/// gives 1.35, pre-trigger 2.0 gives 2.5, so the result is ceil(2.5) = 3.
		/// </summary>
		public void ComputePreprocessing_Time()
		{
			// Starts at 0, so with nothing enabled Preprocessing_Time becomes 0.
			double time = 0;

			// Mesurement Times

			// x
			if(Measurement_Enable.XAxis_Max)            time = Math.Max(time,0);
			if(Measurement_Enable.XAxis_Min)            time = Math.Max(time,0);
			if(Measurement_Enable.XAxis_Average)        time = Math.Max(time,0);
			if(Measurement_Enable.XAxis_ThresholdCount) time = Math.Max(time,0);

			// y
			if(Measurement_Enable.YAxis_Max)			time = Math.Max(time,0);
			if(Measurement_Enable.YAxis_Min)			time = Math.Max(time,0);
			if(Measurement_Enable.YAxis_Average)		time = Math.Max(time,0);
			if(Measurement_Enable.YAxis_ThresholdCount) time = Math.Max(time,0);

			// z
			if(Measurement_Enable.ZAxis_Max)            time = Math.Max(time,0);
			if(Measurement_Enable.ZAxis_Min)            time = Math.Max(time,0);
			if(Measurement_Enable.ZAxis_Average)        time = Math.Max(time,0);
			if(Measurement_Enable.ZAxis_ThresholdCount) time = Math.Max(time,0);

			// vm
			if(Measurement_Enable.VM_Max)            time = Math.Max(time,0);
			if(Measurement_Enable.VM_Average)        time = Math.Max(time,0);
			if(Measurement_Enable.VM_ThresholdCount) time = Math.Max(time,0);




			// orientation
			if(Measurement_Enable.Orientation)       time = Math.Max(time, ORT_Set_Stable + 0.10);

			// temperature
			if(Measurement_Enable.Temperature)       time = Math.Max(time,0);

			// near zero
			if(Measurement_Enable.Near_ZeroG_Count)       time = Math.Max(time,0);
			if(Measurement_Enable.Near_ZeroG_MaxDuration) time = Math.Max(time,0);

			// pulse width
			if(Measurement_Enable.Peak_Width)		time = Math.Max(time,0);
               
			// button
			if(Measurement_Enable.Button_Press)		time = Math.Max(time,0);

			// battery voltage
			if(Measurement_Enable.Battery_Voltage)	time = Math.Max(time,0);

			// Event Recording
			if(Event_Enable)                         time = Math.Max(time, ER_Set_PreTrig_Time + 0.5);

			// The ceiling means any fraction adds a full unit: 1.35 becomes 2.
			Preprocessing_Time = (int) Math.Ceiling(time);
		}

		/// <summary>
		/// Sets both enable flags and places the data and event regions in flash. A disabled region
		/// gets 0 pages and start page 0. DataPercent is used only when both are enabled.
		/// </summary>
		public void SetModeEnable(bool DataEnable, bool EventEnable,double DataPercent)
		{
			// A new Random on each call picks the start page, so repeated calls place the regions
			// at different offsets.
			Random rd = new Random();


			Data_Enable  = DataEnable;
			Event_Enable = EventEnable;

			if(DataEnable || EventEnable)
			{
				if(DataEnable && EventEnable)
				{
					// DataPercent is a fraction of the whole flash. For example, with 1000 pages,
					// 0.25 gives ceil(250) = 250 data pages.
					Data_Flash_Max_Pages = (int) Math.Ceiling(DataPercent * MAX_FLASH_PAGE);

					// Only the exact results 0 and MAX_FLASH_PAGE are adjusted, which leaves at
					// least one page for each region when DataPercent is from 0 to 1.
					if(Data_Flash_Max_Pages == 0)
						Data_Flash_Max_Pages = 1;

					if(Data_Flash_Max_Pages == MAX_FLASH_PAGE)
						Data_Flash_Max_Pages = MAX_FLASH_PAGE - 1;
						                        
                        
					// The event region takes every page the data region does not, so the two
					// always add up to MAX_FLASH_PAGE here.
					Event_Flash_Max_Pages = MAX_FLASH_PAGE - Data_Flash_Max_Pages;

					// Next(MAX_FLASH_PAGE) returns a page from 0 to MAX_FLASH_PAGE - 1.
					Data_Flash_Start_Page = rd.Next(MAX_FLASH_PAGE);
					// The event region begins right after the data region and wraps past the last
					// page. With 1000 pages, data start 900 and 250 data pages, the event start is
					// (900 + 250) % 1000 = 150.
					Event_Flash_Start_Page = (Data_Flash_Start_Page + Data_Flash_Max_Pages) % MAX_FLASH_PAGE;
				}
				else if(DataEnable)
				{
					// Data alone gets the whole flash, starting at a random page.
					Data_Flash_Max_Pages = MAX_FLASH_PAGE;
					Event_Flash_Max_Pages = 0;

					Data_Flash_Start_Page = rd.Next(MAX_FLASH_PAGE);
					Event_Flash_Start_Page = 0;
				}
				else
				{
					// Events alone get the whole flash, starting at a random page.
					Data_Flash_Max_Pages = 0;
					Event_Flash_Max_Pages = MAX_FLASH_PAGE;

					Data_Flash_Start_Page  = 0;
					Event_Flash_Start_Page = rd.Next(MAX_FLASH_PAGE);

				}
			}
			else
			{
				// With both modes off, no pages are assigned to either region.
				Data_Flash_Max_Pages = 0;
				Event_Flash_Max_Pages = 0;

				Data_Flash_Start_Page = 0;
				Event_Flash_Start_Page = 0;
			}


		}

		/// <summary>
		/// Turns a low-pass cutoff frequency into three fixed-point coefficients for a second-order
		/// filter with Q = sqrt(2) at a fixed rate of 100 samples per second. It only writes the
		/// three coefficient fields; Filter_LP_CutOff and Filter_LP_Enable are left for the caller
		/// to set.
		/// </summary>
		public void SetFilters(double fc_lp)
		{
			// Coefficients are scaled by 512 and rounded, so a step of 1 count equals 1/512.
			double gainbits = 0x200;   // 512
			double fs = 100;

			double qvalue = Math.Sqrt(2.0);
			double wc_lp = 0;
			double alpha_lp = 0;
			double beta_lp = 0;
			double gamma_lp = 0;

			int    gamma_counts = 0;
			int    alpha_counts = 0;
			int    beta_counts = 0;


			// Normalized angular cutoff: fc_lp = 10 gives 2π·10/100 ≈ 0.628 rad. Cutoffs near or
			// above 50, half the sampling rate, move the sine and cosine out of the useful range.
			wc_lp = 2.0*Math.PI* fc_lp / fs;
			alpha_lp = 0.5*((1.0 - 0.5*qvalue*Math.Sin(wc_lp))/(1.0 + 0.5*qvalue*Math.Sin(wc_lp)));
			beta_lp  = (0.5 + alpha_lp)*Math.Cos(wc_lp);
			gamma_lp = (0.5 + alpha_lp - beta_lp)/4.0;

			// With fc_lp = 10 this gives gamma_counts = round(0.0337 * 512) = 17, alpha_counts =
			// round(0.2064 * 512) = 106, beta_counts = round(0.5715 * 512) = 293.
			gamma_counts = (int) (Math.Round(gamma_lp * gainbits));
			alpha_counts = (int) (Math.Round(alpha_lp * gainbits));
			beta_counts = (int) (Math.Round(beta_lp * gainbits));

			Filter_LP_Alpha = gamma_counts;
			Filter_LP_Beta = alpha_counts;
			Filter_LP_Gamma = beta_counts;
		}

		/// <summary>
		/// Copies count bytes starting at idx into the Data field, then checks them. It returns
		/// true when the CRC-16 of bytes 2 to count-1 matches the little-endian word stored in
		/// bytes 0 and 1. Data is replaced even when the check fails.
		/// </summary>
		public bool StoreData(byte[] data, int idx, int count)
		{
			// Rejects a request that would read past the end of the source array before anything
			// is copied.
			if(data.Length - idx - count < 0)
				throw new ttrbase.TTR_Exception("StoreData: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);

			Data = new byte[count];

			Array.Copy(data, idx, Data, 0, count);

			// first 2 bytes is the crc and is exluded from computing the crc
			return (ttrbase.computecrc16(Data ,2, count - 2)== ttrbase.ExtractU16(Data ,0));

		}
		/// <summary>
		/// Version 1 entry point, which always parses from the start of the array.
		/// </summary>
		public void ParseDeviceConfig(byte[] data)
		{
			ParseDeviceConfig(data, 0);
		}

		/// <summary>
		/// Decodes the version 0 layout of 405 bytes from pdata at idx. The reads are strictly
		/// sequential, so a field's order and width must match the layout exactly or every later
		/// field shifts. If the CRC fails, no field changes and valid is not set here.
		/// </summary>
		public void ParseDeviceConfig_v0(byte[] pdata, int idx)
		{
			// Parsing starts after the leading CRC that StoreData has just checked.
			int parser = ttrbase.CrcSize;

			if(StoreData(pdata,idx, 405))
			{
				Data_Enable = (ttrbase.ExtractBoolU8(Data, parser));
				parser += ttrbase.BoolType8Size;

				Event_Enable = (ttrbase.ExtractBoolU8(Data, parser));
				parser += ttrbase.BoolType8Size;

				// Epoch is stored in hundredths: 250 gives 2.50.
				Epoch = ttrbase.ExtractU16(Data, parser) / 100.0;
				parser += ttrbase.WordSize;

				Accel_Range = Data[parser];
				parser += ttrbase.ByteSize;

				Data_Flash_Start_Page = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Data_Flash_Max_Pages = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Event_Flash_Start_Page = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Event_Flash_Max_Pages = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Remote_Start  = ttrbase.ExtractBoolU8(Data, parser); 
				parser += ttrbase.BoolType8Size;

				Delayed_Start = ttrbase.ExtractU32(Data,parser);
				parser += ttrbase.LongSize;

				// This reads the stored value, while ComputePreprocessing_Time can later overwrite
				// it from the current settings.
				Preprocessing_Time = Data[parser];
				parser += ttrbase.ByteSize;

				// The cutoff is stored in hundredths, for example 1000 for 10.00. The coefficients
				// that follow are signed 16-bit counts, read as stored without recomputation.
				Filter_LP_CutOff = ttrbase.ExtractU16(Data, parser) / 100.0;
				parser += ttrbase.WordSize;

				Filter_LP_Alpha = ttrbase.ExtractS16(Data, parser);
				parser += ttrbase.WordSize;

				Filter_LP_Beta = ttrbase.ExtractS16(Data, parser);
				parser += ttrbase.WordSize;

				Filter_LP_Gamma = ttrbase.ExtractS16(Data, parser);
				parser += ttrbase.WordSize;

				Filter_LP_Enable = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				Store_Enable = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				// Notes takes a fixed 288-byte slot whatever the text length.
				Notes = ttrbase.ExtractString(Data, parser, 288);
				parser += 288;

				// Each enable mask is a pair of 16-bit words, read in order as primary then
				// secondary.
				Measurement_Enable.PrimaryMeasurements = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Measurement_Enable.SecondaryMeasurements = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;


					
				Alert_Enable.PrimaryAlerts = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				Alert_Enable.SecondaryAlerts = ttrbase.ExtractU16(Data, parser);
				parser += ttrbase.WordSize;

				// X
				XAS_Set_Coupling       = (SensorDevice.DeviceConfig.AxisCoupling) Data[parser]; 
				parser += ttrbase.ByteSize;

				// Dividing by 1000 and multiplying by 100 means rate = byte / 10, so 125 gives
				// 12.5.
				XAS_Set_Rate           = Data[parser] / 1000.0 * 100.0;
				parser += ttrbase.ByteSize;

				XAS_Set_Abs_Enable  = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				// Axis limits are signed thousandths: -1500 gives -1.5. The TC fields and alert
				// counts are not in this layout, so they keep their previous values.
				XAS_Alert_Max           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				XAS_Alert_Min           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				XAS_Alert_Average_Max   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				XAS_Alert_Average_Min   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// Y
				YAS_Set_Coupling       = (SensorDevice.DeviceConfig.AxisCoupling) Data[parser];
				parser += ttrbase.ByteSize;

				YAS_Set_Rate           = Data[parser] / 1000.0 * 100.0;
				parser += ttrbase.ByteSize;

				YAS_Set_Abs_Enable  = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				YAS_Alert_Max           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;
                    
				YAS_Alert_Min           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;
                    
				YAS_Alert_Average_Max   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				YAS_Alert_Average_Min   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// Z
				ZAS_Set_Coupling       = (SensorDevice.DeviceConfig.AxisCoupling) Data[parser];
				parser += ttrbase.ByteSize;

				ZAS_Set_Rate           = Data[parser] / 1000.0 * 100.0;
				parser += ttrbase.ByteSize;

				ZAS_Set_Abs_Enable  = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				ZAS_Alert_Max           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				ZAS_Alert_Min           = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				ZAS_Alert_Average_Max   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				ZAS_Alert_Average_Min   = ttrbase.ExtractS16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// VM

				VM_Set_Baseline			= ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				VM_Set_Abs_Enable  = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				VM_Alert_Max			= ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				VM_Alert_Average        = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// ORI
				ORT_Set_Stable          = Data[parser] / 100.0;
				// The stable time before this line is a single byte in hundredths, so it can't
				// exceed 2.55.
				parser += ttrbase.ByteSize;

				// The orientation alert is a single raw byte handed to the ORT_Alert_Correct
				// object.
				ORT_Alert_Correct.Ort = Data[parser];
				parser += ttrbase.ByteSize;

				// NZG
				NZG_Set_Threshold      = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// Like the other one-byte durations in this block, this one is in hundredths, so
				// it is limited to 0 to 2.55.
				NZG_Set_Durration      = Data[parser] / 100.0;
				parser += ttrbase.ByteSize;

				NZG_Alert_Count        = Data[parser];
				parser += ttrbase.ByteSize;

				// PW
				PW_Set_Baseline        = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				PW_Set_Threshold       = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				PW_Set_NZG_Time        = Data[parser] / 100.0;
				parser += ttrbase.ByteSize;

				PW_Set_SortBy          = (SensorDevice.DeviceConfig.PW_SortBy) Data[parser];
				parser += ttrbase.ByteSize;

				PW_Set_NZG_Threshold   = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				PW_Set_NZG_Durration   = Data[parser] / 100.0;
				parser += ttrbase.ByteSize;

				PW_Alert_Peak          = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				// Unlike most PW values, which are in thousandths, the alert duration is stored in
				// hundredths.
				PW_Alert_Durration     = ttrbase.ExtractU16(Data, parser) / 100.0;
				parser += ttrbase.WordSize;

				PW_Alert_DeltaV        = ttrbase.ExtractU32(Data, parser) / 1000.0 * 0.0981;
				parser += ttrbase.LongSize;

				// The preceding delta-V is a 32-bit value in thousandths multiplied by 0.0981. For
				// example, 10000 gives 10 × 0.0981 = 0.981.
				PW_Alert_NZG           = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				PW_Alert_Logic_OP      = (SensorDevice.DeviceConfig.PW_Logic_OP) Data[parser];                    
				parser += ttrbase.ByteSize;

				// ER
				ER_Set_Trigger_Start   = (SensorDevice.DeviceConfig.ER_Trigger_Start) Data[parser];
				parser += ttrbase.ByteSize;

				ER_Set_Trigger_Stop    = (SensorDevice.DeviceConfig.ER_Trigger_Stop) Data[parser];
				parser += ttrbase.ByteSize;

				// The pre-trigger time is one byte in hundredths, so at most 2.55. This keeps the
				// event term in ComputePreprocessing_Time at or below 3.05.
				ER_Set_PreTrig_Time    = Data[parser] / 100.0;
				parser += ttrbase.ByteSize;

				ER_Set_Record_Time     = ttrbase.ExtractU16(Data, parser) / 100.0;
				parser += ttrbase.WordSize;

				ER_Set_Threshold       = ttrbase.ExtractU16(Data, parser) / 1000.0;
				parser += ttrbase.WordSize;

				ER_Set_Durration       = Data[parser] / 100.0;
				parser += ttrbase.ByteSize;

				ER_Set_LED_Status      = ttrbase.ExtractBoolU8(Data, parser);
				parser += ttrbase.BoolType8Size;

				// Temperature Alert Settings
				TEMP_Alert_Low         = SensorDevice.ConvertTemperature(ttrbase.ExtractS16(Data, parser));
				parser += ttrbase.WordSize;

				TEMP_Alert_High        = SensorDevice.ConvertTemperature(ttrbase.ExtractS16(Data, parser));
				parser += ttrbase.WordSize;
                    
                    
				// Set only after every field has been read from a block that passed the CRC check.
				valid = true;
			}   
		}
	}


	#endregion

}
#endregion
}
