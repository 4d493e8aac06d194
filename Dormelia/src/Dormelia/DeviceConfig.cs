/*
 * Converts the sensor configuration between a 431-byte binary block and typed, scaled members.
 * ParseDeviceConfig first passes the block to StoreData. Only when that returns true does it walk
 * the stored copy from offset 2, past the first two bytes, turning fixed-point integers into
 * doubles and raw bytes into the enums declared here. CreateDeviceConfig does the reverse in the
 * same field order, scaling doubles back to integers, and returns cmdmaker.ToArrayCRC. Any field
 * that is added, removed or resized has to change at the same position in both methods.
 */
using System;
using System.Xml.Serialization;
using System.Windows;

namespace Dormelia
{
    public partial class SensorDevice : sdcomm
    {
        #region DeviceConfig
        public partial class DeviceConfig
        {
            /// <summary>
            /// Axis Coupling
            /// </summary>
            public enum AxisCoupling { AC, DC };

            /// <summary>
            /// PW_Set_SortBy
            /// </summary>
            public enum PW_SortBy { DeltaV, Peak, Durration };
            /// <summary>
            /// PW Logic Operation
            /// </summary>            
            public enum PW_Logic_OP { And, Or };
            /// <summary>
            /// ER Start Triggers
            /// </summary>            
            public enum ER_Trigger_Start { Button, Motion, Immediate }
            /// <summary>
            /// ER Stop Trigger
            /// </summary>           
            public enum ER_Trigger_Stop { Button, Time, Continuous }

            ///<summary>ReadDeviceConfig</summary>
            public void ParseDeviceConfig(byte[] pdata, int idx)
            {
                // i is the running byte offset into Data, and each read advances it by the field's
                // width: 1 for bytes and bools, 2 for 16-bit values, 4 for 32-bit and 288 for
                // Notes. The fields take 429 bytes in total, so i finishes at 431, the full block
                // length.
                int i = 2;  //start and skip crc
                // If StoreData returns false nothing below runs; the members and valid keep their
                // earlier values, so a failed parse does not clear a previous good one.
                if (StoreData(pdata, idx, 431))
                {
                    this.Data_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// reply_array[2];
                    this.Event_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// reply_array[3];
                    // Epoch is stored in hundredths: a raw 250 reads as 2.5, and
                    // CreateDeviceConfig writes 2.5 back as 250.
                    this.Epoch = ttrbase.ExtractU16(this.Data, i) / 100.0; i += 2;// Device_Epoch;
                    // Data here is the copy kept by StoreData, the same buffer the ttrbase helpers
                    // read; pdata is not read again after StoreData.
                    this.Accel_Range = Data[i]; i++;//Accel_Range;
                    this.Data_Flash_Start_Page = ttrbase.ExtractU16(this.Data, i); i += 2;// Flash_Start_Page;
                    this.Data_Flash_Max_Pages = ttrbase.ExtractU16(this.Data, i); i += 2;// Flash_Max_Pages;
                    this.Event_Flash_Start_Page = ttrbase.ExtractU16(this.Data, i); i += 2;// Event_Flash_Start_Page;
                    this.Event_Flash_Max_Pages = ttrbase.ExtractU16(this.Data, i); i += 2;// Event_Flash_Max_Pages;
                    this.Remote_Start = ttrbase.ExtractBoolU8(this.Data, i); i++;// Remote_Start;
                    // The full unsigned 32-bit range is kept, and CreateDeviceConfig writes this
                    // field back unscaled.
                    this.Delayed_Start = ttrbase.ExtractU32(this.Data, i); i += 4;// Delayed_Start;
                    this.Preprocessing_Time = Data[i]; i++;// Preprocessing_Time;
                    // Filter_LP_CutOff uses hundredths like Epoch, while Alpha, Beta and Gamma are
                    // taken as raw signed 16-bit values with no scaling.
                    this.Filter_LP_CutOff = ttrbase.ExtractU16(this.Data, i) / 100.0; i += 2;// Filter_LP_CutOff;
                    this.Filter_LP_Alpha = ttrbase.ExtractS16(this.Data, i); i += 2;// Filter_LP_Alpha;
                    this.Filter_LP_Beta = ttrbase.ExtractS16(this.Data, i); i += 2;// Filter_LP_Beta;
                    this.Filter_LP_Gamma = ttrbase.ExtractS16(this.Data, i); i += 2;// Filter_LP_Gamma;
                    this.Filter_LP_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// Filter_LP_Enable;
                    this.Store_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// Store_Enable;
                    // Notes is a fixed 288-byte field, and CreateDeviceConfig passes the same
                    // width to add_string, so the two widths must change together.
                    this.Notes = ttrbase.ExtractString(this.Data, i, 288); i += 288;// Notes;
                    this.Measurement_Enable.PrimaryMeasurements = ttrbase.ExtractU16(this.Data, i); i += 2;// PrimaryMeasurements;
                    this.Measurement_Enable.SecondaryMeasurements = ttrbase.ExtractU16(this.Data, i); i += 2;// SecondaryMeasurements;
                    this.Alert_Enable.PrimaryAlerts = ttrbase.ExtractU16(this.Data, i); i += 2;// PrimaryAlerts;
                    this.Alert_Enable.SecondaryAlerts = ttrbase.ExtractU16(this.Data, i); i += 2;// SecondaryAlerts;
                    // Casting a byte to an enum does not check it: a coupling byte of 5 is kept as
                    // (AxisCoupling)5. The same holds for every enum field below.
                    this.XAS_Set_Coupling = (DeviceConfig.AxisCoupling)Data[i]; i++;// (short)XAS_Set_Coupling;
                    // Rate bytes are tenths, since (raw / 1000) * 100 equals raw / 10. A raw 250
                    // gives 25.0, CreateDeviceConfig turns 25.0 back into 250, and one byte caps
                    // the rate at 25.5.
                    this.XAS_Set_Rate = (Data[i] / 1000.0) * 100.0; i++;//(short)XAS_Set_Rate;
                    this.XAS_Set_Abs_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;//(short)XAS_Set_Abs_Enable;
                    // Thresholds are signed thousandths, so a raw -1500 reads as -1.5. Durations
                    // held in a single byte are hundredths, so XAS_Set_TC_Duration ranges from 0
                    // to 2.55.
                    this.XAS_Set_TC_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Set_TC_Max;
                    this.XAS_Set_TC_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Set_TC_Min;
                    this.XAS_Set_TC_Duration = (Data[i]) / 100.0; i++;// XAS_Set_TC_Duration;
                    this.XAS_Alert_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Alert_Max;
                    this.XAS_Alert_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Alert_Min;
                    this.XAS_Alert_Average_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Alert_Average_Max;
                    this.XAS_Alert_Average_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)XAS_Alert_Average_Min;
                    this.XAS_Alert_TC_Count = ttrbase.ExtractU16(this.Data, i); i += 2;// (short)XAS_Alert_TC_Count;
                    // The Y and Z blocks repeat the X layout exactly: 18 bytes each, with the same
                    // order and scaling.
                    this.YAS_Set_Coupling = (DeviceConfig.AxisCoupling)Data[i]; i++;// (short)YAS_Set_Coupling;
                    this.YAS_Set_Rate = (Data[i] / 1000.0) * 100.0; i++;// (short)YAS_Set_Rate;
                    this.YAS_Set_Abs_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// (short)YAS_Set_Abs_Enable;
                    this.YAS_Set_TC_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)YAS_Set_TC_Max;
                    this.YAS_Set_TC_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;//(short)YAS_Set_TC_Min;
                    this.YAS_Set_TC_Duration = (Data[i]) / 100.0; i++;// YAS_Set_TC_Duration;
                    this.YAS_Alert_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)YAS_Alert_Max;
                    this.YAS_Alert_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)YAS_Alert_Min;
                    this.YAS_Alert_Average_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)YAS_Alert_Average_Max;
                    this.YAS_Alert_Average_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)YAS_Alert_Average_Min;
                    this.YAS_Alert_TC_Count = ttrbase.ExtractU16(this.Data, i); i += 2;// (ushort)YAS_Alert_TC_Count;
                    this.ZAS_Set_Coupling = (DeviceConfig.AxisCoupling)Data[i]; i++;// (short)ZAS_Set_Coupling;
                    this.ZAS_Set_Rate = (Data[i] / 1000.0) * 100.0; i++;// (short)ZAS_Set_Rate;
                    this.ZAS_Set_Abs_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// (short)ZAS_Set_Abs_Enable;
                    this.ZAS_Set_TC_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)ZAS_Set_TC_Max;
                    this.ZAS_Set_TC_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;//(short)ZAS_Set_TC_Min;
                    this.ZAS_Set_TC_Duration = (Data[i]) / 100.0; i++;// ZAS_Set_TC_Duration;
                    this.ZAS_Alert_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)ZAS_Alert_Max;
                    this.ZAS_Alert_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)ZAS_Alert_Min;
                    this.ZAS_Alert_Average_Max = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)ZAS_Alert_Average_Max;
                    this.ZAS_Alert_Average_Min = ttrbase.ExtractS16(this.Data, i) / 1000.0; i += 2;// (short)ZAS_Alert_Average_Min;
                    this.ZAS_Alert_TC_Count = ttrbase.ExtractU16(this.Data, i); i += 2;// (ushort)ZAS_Alert_TC_Count;
                    // VM baseline, alert max and alert average are unsigned thousandths, while
                    // VM_Set_TC_Max is read as signed.
                    this.VM_Set_Baseline = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// VM_Set_Baseline;
                    this.VM_Set_Abs_Enable = ttrbase.ExtractBoolU8(this.Data, i); i++;// VM_Set_Abs_Enable;
                    this.VM_Set_TC_Max = (ttrbase.ExtractS16(this.Data, i)) / 1000.0; i += 2;// VM_Set_TC_Max;
                    this.VM_Set_TC_Duration = (Data[i]) / 100.0; i++;// VM_Set_TC_Duration;
                    this.VM_Alert_Max = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// VM_Alert_Max;
                    this.VM_Alert_Average = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// VM_Alert_Average;
                    this.VM_Alert_TC_Count = (ushort)(ttrbase.ExtractU16(this.Data, i)); i += 2;// VM_Alert_TC_Count;
                    this.ORT_Set_Stable = (Data[i]) / 100.0; i++;// ORT_Set_Stable;
                    this.ORT_Alert_Correct.Ort = Data[i]; i++;// ORT_Alert_Correct;
                    this.NZG_Set_Threshold = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// NZG_Set_Threshold;
                    this.NZG_Set_Durration = (Data[i]) / 100.0; i++;// NZG_Set_Durration;
                    this.NZG_Alert_Count = Data[i]; i++;// NZG_Alert_Count;
                    this.PW_Set_Baseline = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// PW_Set_Baseline;
                    this.PW_Set_Threshold = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// PW_Set_Threshold;
                    this.PW_Set_NZG_Time = (Data[i]) / 100.0; i++;// PW_Set_NZG_Time;
                    // PW_Set_SortBy, PW_Alert_Logic_OP and the two ER triggers are single enum
                    // bytes whose values follow the order of the enum members above; for example,
                    // Durration is 2 and Or is 1. Reordering those members changes the wire
                    // values.
                    this.PW_Set_SortBy = (DeviceConfig.PW_SortBy)Data[i]; i++;// PW_Set_SortBy;
                    this.PW_Set_NZG_Threshold = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// PW_Set_NZG_Threshold;
                    this.PW_Set_NZG_Durration = (Data[i]) / 100.0; i++;// PW_Set_NZG_Durration;
                    this.PW_Alert_Peak = ttrbase.ExtractU16(this.Data, i) / 1000.0; i += 2;// PW_Alert_Peak;
                    // PW_Alert_Durration is hundredths in 16 bits, unlike the one-byte PW
                    // durations around it, so it reaches 655.35.
                    this.PW_Alert_Durration = (ttrbase.ExtractU16(this.Data, i)) / 100.0; i += 2;// PW_Alert_Durration;
                    // DeltaV is read as unsigned 32-bit thousandths multiplied by 0.0981, so a raw
                    // 10000 becomes 10 * 0.0981 = 0.981. CreateDeviceConfig divides by 0.0981
                    // before scaling and writes 10000 again.
                    this.PW_Alert_DeltaV = (ttrbase.ExtractU32(this.Data, i)) / 1000.0 * 0.0981; i += 4;// PW_Alert_DeltaV;
                    this.PW_Alert_NZG = ttrbase.ExtractBoolU8(this.Data, i); i++;// PW_Alert_NZG;
                    this.PW_Alert_Logic_OP = (DeviceConfig.PW_Logic_OP)Data[i]; i++;// (short)PW_Alert_Logic_OP;
                    this.ER_Set_Trigger_Start = (DeviceConfig.ER_Trigger_Start)Data[i]; i++;// (short)ER_Set_Trigger_Start;
                    this.ER_Set_Trigger_Stop = (DeviceConfig.ER_Trigger_Stop)Data[i]; i++;// (short)ER_Set_Trigger_Stop;
                    this.ER_Set_PreTrig_Time = (Data[i]) / 100.0; i++;// ER_Set_PreTrig_Time;
                    // ER_Set_Record_Time is 16-bit hundredths, while the ER pre-trigger time and
                    // duration are one-byte hundredths.
                    this.ER_Set_Record_Time = (ttrbase.ExtractU16(this.Data, i)) / 100.0; i += 2;// ER_Set_Record_Time;
                    this.ER_Set_Threshold = (ttrbase.ExtractU16(this.Data, i)) / 1000.0; i += 2;// ER_Set_Threshold;
                    this.ER_Set_Durration = (Data[i]) / 100.0; i++;// ER_Set_Durration;
                    this.ER_Set_LED_Status = ttrbase.ExtractBoolU8(this.Data, i); i++;//ER_Set_LED_Status
                    // Temperature limits go through ConvertTemperature on read and
                    // SensorDevice.ConvertTemperatureS16 on write, so a change to one conversion
                    // has to be matched in the other.
                    this.TEMP_Alert_Low = ConvertTemperature(ttrbase.ExtractS16(this.Data, i)); i += 2;// TEMP_Alert_Low;
                    this.TEMP_Alert_High = ConvertTemperature(ttrbase.ExtractS16(this.Data, i)); i += 2;// TEMP_Alert_High;
                    // valid is set only after every field has been read, so it marks a complete
                    // parse of a block that StoreData accepted.
                    this.valid = true;
                }
            }
            /// <summary>
            /// Encodes the members in exactly the order and widths ParseDeviceConfig reads them,
            /// and returns the builder's ToArrayCRC result.
            /// </summary>
            public byte[] CreateDeviceConfig()
            {                             
                ttrbase.cmdmaker dc_cmd = new ttrbase.cmdmaker();
                dc_cmd.add_bool_u8(this.Data_Enable);
                dc_cmd.add_bool_u8(this.Event_Enable);
                // Epoch is checked before scaling because it is written as hundredths in 16 bits.
                // 655.35 * 100 = 65535 is the largest value that fits, and the lower bound 1 goes
                // out as 100. A throw here means no block is returned.
                if (this.Epoch < 1 || this.Epoch > 655.35)
                    throw new ttrbase.TTR_Exception("SetConfig: invalid Epoch", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                // Math.Round rounds half to even by default, so 2.125 * 100 = 212.5 is written as
                // 212, not 213.
                dc_cmd.add_u16((ushort)Math.Round(this.Epoch * 100.0));
                // Accel_Range is limited to 0 through 3 and written as a single byte.
                if (this.Accel_Range < 0 || this.Accel_Range > 3)
                    throw new ttrbase.TTR_Exception("SetConfig: invalid Accel_Range", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                dc_cmd.add_u8((byte)this.Accel_Range);
                // The flash page fields are cast straight to ushort with no scaling.
                dc_cmd.add_u16((ushort)this.Data_Flash_Start_Page);
                dc_cmd.add_u16((ushort)this.Data_Flash_Max_Pages);
                dc_cmd.add_u16((ushort)this.Event_Flash_Start_Page);
                dc_cmd.add_u16((ushort)this.Event_Flash_Max_Pages);
                dc_cmd.add_bool_u8(this.Remote_Start);
                dc_cmd.add_u32(this.Delayed_Start);
                dc_cmd.add_u8((byte)this.Preprocessing_Time);
                // Only Epoch and Accel_Range are range-checked. This and every later scaled field
                // is rounded and cast without a check, so callers must keep values within the wire
                // type; for example, Filter_LP_CutOff must be at most 655.35.
                dc_cmd.add_u16((ushort)Math.Round(this.Filter_LP_CutOff * 100.0));
                dc_cmd.add_s16((short)this.Filter_LP_Alpha);
                dc_cmd.add_s16((short)this.Filter_LP_Beta);
                dc_cmd.add_s16((short)this.Filter_LP_Gamma);
                dc_cmd.add_bool_u8(this.Filter_LP_Enable);
                dc_cmd.add_bool_u8(this.Store_Enable);
                dc_cmd.add_string(this.Notes, 288);
                dc_cmd.add_u16(this.Measurement_Enable.PrimaryMeasurements);
                dc_cmd.add_u16(this.Measurement_Enable.SecondaryMeasurements);
                dc_cmd.add_u16(this.Alert_Enable.PrimaryAlerts);
                dc_cmd.add_u16(this.Alert_Enable.SecondaryAlerts);
                dc_cmd.add_u8((byte)this.XAS_Set_Coupling);
                // The rate goes back from tenths to a byte: 25.0 becomes 250.
                dc_cmd.add_u8((byte)Math.Round((this.XAS_Set_Rate / 100.0) * 1000.0));
                dc_cmd.add_bool_u8(this.XAS_Set_Abs_Enable);
                dc_cmd.add_s16((short)Math.Round(this.XAS_Set_TC_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.XAS_Set_TC_Min * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.XAS_Set_TC_Duration * 100.0));
                dc_cmd.add_s16((short)Math.Round(this.XAS_Alert_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.XAS_Alert_Min * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.XAS_Alert_Average_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.XAS_Alert_Average_Min * 1000.0));
                dc_cmd.add_u16((ushort)this.XAS_Alert_TC_Count);
                dc_cmd.add_u8((byte)this.YAS_Set_Coupling);
                dc_cmd.add_u8((byte)Math.Round((this.YAS_Set_Rate / 100.0) * 1000.0));
                dc_cmd.add_bool_u8(this.YAS_Set_Abs_Enable);
                dc_cmd.add_s16((short)Math.Round(this.YAS_Set_TC_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.YAS_Set_TC_Min * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.YAS_Set_TC_Duration * 100.0));
                dc_cmd.add_s16((short)Math.Round(this.YAS_Alert_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.YAS_Alert_Min * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.YAS_Alert_Average_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.YAS_Alert_Average_Min * 1000.0));
                dc_cmd.add_u16((ushort)this.YAS_Alert_TC_Count);
                dc_cmd.add_u8((byte)this.ZAS_Set_Coupling);
                dc_cmd.add_u8((byte)Math.Round((this.ZAS_Set_Rate / 100.0) * 1000.0));
                dc_cmd.add_bool_u8(this.ZAS_Set_Abs_Enable);
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Set_TC_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Set_TC_Min * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.ZAS_Set_TC_Duration * 100.0));
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Alert_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Alert_Min * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Alert_Average_Max * 1000.0));
                dc_cmd.add_s16((short)Math.Round(this.ZAS_Alert_Average_Min * 1000.0));
                dc_cmd.add_u16((ushort)this.ZAS_Alert_TC_Count);
                dc_cmd.add_u16((ushort)Math.Round(this.VM_Set_Baseline * 1000.0));
                dc_cmd.add_bool_u8(this.VM_Set_Abs_Enable);
                dc_cmd.add_s16((short)Math.Round(this.VM_Set_TC_Max * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.VM_Set_TC_Duration * 100.0));
                dc_cmd.add_u16((ushort)Math.Round(this.VM_Alert_Max * 1000.0));
                dc_cmd.add_u16((ushort)Math.Round(this.VM_Alert_Average * 1000.0));
                dc_cmd.add_u16((ushort)this.VM_Alert_TC_Count);
                dc_cmd.add_u8((byte)Math.Round(this.ORT_Set_Stable * 100.0));
                dc_cmd.add_u8(this.ORT_Alert_Correct.Ort);
                dc_cmd.add_u16((ushort)Math.Round(this.NZG_Set_Threshold * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.NZG_Set_Durration * 100.0));
                dc_cmd.add_u8((byte)this.NZG_Alert_Count);
                dc_cmd.add_u16((ushort)Math.Round(this.PW_Set_Baseline * 1000.0));
                dc_cmd.add_u16((ushort)Math.Round(this.PW_Set_Threshold * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.PW_Set_NZG_Time * 100.0));
                dc_cmd.add_u8((byte)this.PW_Set_SortBy);
                dc_cmd.add_u16((ushort)Math.Round(this.PW_Set_NZG_Threshold * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.PW_Set_NZG_Durration * 100.0));
                dc_cmd.add_u16((ushort)Math.Round(this.PW_Alert_Peak * 1000.0));
                dc_cmd.add_u16((ushort)Math.Round(this.PW_Alert_Durration * 100.0));
                dc_cmd.add_u32((uint)Math.Round((this.PW_Alert_DeltaV / 0.0981) * 1000.0));
                dc_cmd.add_bool_u8(this.PW_Alert_NZG);
                dc_cmd.add_u8((byte)this.PW_Alert_Logic_OP);
                dc_cmd.add_u8((byte)this.ER_Set_Trigger_Start);
                dc_cmd.add_u8((byte)this.ER_Set_Trigger_Stop);
                dc_cmd.add_u8((byte)Math.Round(this.ER_Set_PreTrig_Time * 100.0));
                dc_cmd.add_u16((ushort)Math.Round(this.ER_Set_Record_Time * 100.0));
                dc_cmd.add_u16((ushort)Math.Round(this.ER_Set_Threshold * 1000.0));
                dc_cmd.add_u8((byte)Math.Round(this.ER_Set_Durration * 100.0));
                dc_cmd.add_bool_u8(this.ER_Set_LED_Status);//ER_Set_LED_Status
                // The temperature limits use the write-side conversion that pairs with
                // ConvertTemperature in ParseDeviceConfig.
                dc_cmd.add_s16(SensorDevice.ConvertTemperatureS16(this.TEMP_Alert_Low));//TEMP_Set_Alert_Low
                dc_cmd.add_s16(SensorDevice.ConvertTemperatureS16(this.TEMP_Alert_High));//TEMP_Set_Alert_High
                // Because each scaling here mirrors the division in ParseDeviceConfig, an in-range
                // value written and read back gives the same raw integer.
                return dc_cmd.ToArrayCRC();
            }
        }
        #endregion
    }
}
