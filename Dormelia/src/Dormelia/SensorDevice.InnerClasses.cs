/*
 * Encodes and decodes the byte and bit layouts exchanged with a sensor device. SampleFrontEnd and
 * SampleBufferInfo each copy a fixed-size slice of a byte buffer and read consecutive 16-bit words
 * from that copy. BitPacker and BitExtractor are mirror-image cursors: one writes fields of any
 * bit width and the other reads them, most significant bit first, across byte boundaries.
 * EpochDataRecord uses them to turn the measurements enabled in a DeviceConfig into a packed bit
 * string and back. EpochDataPage walks a page of such records stored back to back and gives each
 * record's bits to a new EpochDataRecord, so writer and readers must visit the enabled fields in
 * the same order and widths.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

// Serialization


namespace Dormelia {
    public partial class SensorDevice : sdcomm {

        #region <<<<< INNER CLASSES >>>>>
        //////////////////////////
        // Inner Classes
        //////////////////////////

        //////////////////////////
        // Front End Data
        //////////////////////////
        public class SampleFrontEnd {
            /// <summary>
            /// Holds the 20 bytes most recently parsed, filled by StoreData; it is null until the
            /// first parse.
            /// </summary>
            public byte[] Data;

            /// <summary>
            /// Raw counts, read in this order from the first three 16-bit words of the 20-byte
            /// block.
            /// </summary>
            public UInt16 Sample_X_Counts = 0;
            public UInt16 Sample_Y_Counts = 0;
            public UInt16 Sample_Z_Counts = 0;

            /// <summary>
            /// The second three words, also unsigned counts.
            /// </summary>
            public UInt16 Sample_XLP_Counts = 0;
            public UInt16 Sample_YLP_Counts = 0;
            public UInt16 Sample_ZLP_Counts = 0;

            /// <summary>
            /// The last four words are signed and stored in thousandths, so a raw 1500 becomes 1.5
            /// and a raw -250 becomes -0.25.
            /// </summary>
            public double Sample_XLP_G = 0.0;
            public double Sample_YLP_G = 0.0;
            public double Sample_ZLP_G = 0.0;
            public double Sample_VLP_G = 0.0;

            // Constructor
            public SampleFrontEnd() { }

            //--------------------------
            public override string ToString() {
                // Builds one line per field, showing counts as integers and scaled values with
                // three decimals; before any parse every value shows as zero.
                string s =
                "";

                s +=
                string.Format("Sample X Counts    = {0}\n", Sample_X_Counts);
                s +=
                string.Format("Sample Y Counts    = {0}\n", Sample_Y_Counts);
                s +=
                string.Format("Sample Z Counts    = {0}\n", Sample_Z_Counts);
                s +=
                string.Format("Sample XLP Counts  = {0}\n", Sample_XLP_Counts);
                s +=
                string.Format("Sample YLP Counts  = {0}\n", Sample_YLP_Counts);
                s +=
                string.Format("Sample ZLP Counts  = {0}\n", Sample_ZLP_Counts);
                s +=
                string.Format("Sample XLP G       = {0:0.000}\n", Sample_XLP_G);
                s +=
                string.Format("Sample YLP G       = {0:0.000}\n", Sample_YLP_G);
                s +=
                string.Format("Sample ZLP G       = {0:0.000}\n", Sample_ZLP_G);
                s +=
                string.Format("Sample VLP G       = {0:0.000}\n", Sample_VLP_G);
                return s;
            }

            //--------------------------
            public void StoreData(byte[] data, int idx, int count) {
                // Rejects a slice that would run past the end of the source: a 24-byte buffer with
                // idx 8 and count 20 gives -4 and throws. The check runs before Data is replaced,
                // so a failed call keeps the previous copy.
                if (data.Length - idx - count < 0) {
                    throw new ttrbase.TTR_Exception(
                        "StoreData: Invalid Parameter data length",
                        ttrbase.TTR_Exception.ERR_INVALIDPARAMETER
                        );
                }

                // A new array is made on each call, sized exactly to count, so later changes to
                // the caller's buffer do not reach Data.
                Data = new byte[count];
                System.Array.Copy(data, idx, Data, 0, count);
            }

            //--------------------------
            public void ParseSampleFrontEnd(byte[] data) {
                // Parses from the start of the buffer.
                ParseSampleFrontEnd(data,0);
            }

            //--------------------------
            public void ParseSampleFrontEnd(byte[] pdata, int idx) {
                // j is an offset into the private copy, not into pdata; idx matters only to
                // StoreData.
                int j = 0;
                // Takes 20 bytes, which the ten two-byte reads below use up exactly.
                StoreData(pdata,idx,20);

                Sample_X_Counts = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_Y_Counts = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_Z_Counts = ttrbase.ExtractU16(Data, j); j+=2;

                Sample_XLP_Counts = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_YLP_Counts = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_ZLP_Counts = ttrbase.ExtractU16(Data, j); j+=2;

                // ExtractS16 keeps the sign, and dividing as a double by 1000 turns thousandths
                // into units.
                Sample_XLP_G = (double)ttrbase.ExtractS16(Data, j) / 1000; j+=2;
                Sample_YLP_G = (double)ttrbase.ExtractS16(Data, j) / 1000; j+=2;
                Sample_ZLP_G = (double)ttrbase.ExtractS16(Data, j) / 1000; j+=2;
                Sample_VLP_G = (double)ttrbase.ExtractS16(Data, j) / 1000; j+=2;
            }
        }

        //--------------------------
        public class SampleBufferInfo {
            /// <summary>
            /// Holds the 8 bytes most recently parsed; it is null until the first parse.
            /// </summary>
            public byte[] Data;

            /// <summary>
            /// Stored as int but read from unsigned 16-bit words, so each value lies between 0 and
            /// 65535.
            /// </summary>
            public int Sample_Buffer_Missed = 0;

            public int Sample_Buffer_Count = 0;
            public int Sample_Buffer_Head = 0;
            public int Sample_Buffer_Tail = 0;

            // Constructor
            public SampleBufferInfo() { }

            //--------------------------
            public override string ToString() {
                // One line per field, showing whatever the last parse set, or zeros before any
                // parse.
                string s =
                "";

                s +=
                string.Format("Sample Buffer Missed  = {0}\n", Sample_Buffer_Missed);
                s +=
                string.Format("Sample Buffer Count   = {0}\n", Sample_Buffer_Count);
                s +=
                string.Format("Sample Buffer Head    = {0}\n", Sample_Buffer_Head);
                s +=
                string.Format("Sample Buffer Tail    = {0}\n", Sample_Buffer_Tail);

                return s;
            }

            //--------------------------
            public void StoreData(byte[] data, int idx, int count) {
                // Same bounds rule as SampleFrontEnd.StoreData: idx plus count must not pass the
                // end of data, and a failure leaves Data untouched.
                if (data.Length - idx - count < 0) {
                    throw new ttrbase.TTR_Exception(
                        "StoreData: Invalid Parameter data length",
                        ttrbase.TTR_Exception.ERR_INVALIDPARAMETER
                        );
                }

                Data = new byte[count];
                System.Array.Copy(data, idx, Data, 0, count);
            }

            //--------------------------
            public void ParseSampleBufferInfo(byte[] data) {
                ParseSampleBufferInfo(data,0);
            }

            //--------------------------
            public void ParseSampleBufferInfo(byte[] pdata, int idx) {
                int j = 0;
                // Four 16-bit words, eight bytes, read in the order missed, count, head, tail.
                StoreData(pdata,idx,8);

                Sample_Buffer_Missed = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_Buffer_Count = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_Buffer_Head = ttrbase.ExtractU16(Data, j); j+=2;
                Sample_Buffer_Tail = ttrbase.ExtractU16(Data, j); j+=2;	
            }
        }

        /// <summary>
        /// The values are fixed explicitly, so the numbers stay stable if members are reordered;
        /// casting any other integer gives an unnamed value, not an error.
        /// </summary>
        public enum MonitorState {
            Idle = 0,
            Armed = 1,
            PreProcessing = 2,
            Processing = 3,
            Streaming = 4
        };

        /// <summary>
        /// Explicit values keep the numbering stable; 0 is the only passing result.
        /// </summary>
        public enum Flash_Test_Result {
            Pass = 0,
            FailCalTable = 1,
            FailCompare = 2,
            FailTracking = 3
        };

        //--------------------------
        public class BitPacker {
            /// <summary>
            /// Growth step in bytes: the buffer starts at this size and grows by this much whenever
            /// the write cursor reaches its end.
            /// </summary>
            private const int INCSIZE = 100;

            private byte[] data = new byte[INCSIZE];
            /// <summary>
            /// Number of free bits left in data[idx], counted from the top: 8 means the byte is
            /// untouched, and 1 means only its least significant bit is free.
            /// </summary>
            private int bit = 8;
            /// <summary>
            /// Index of the byte being filled; every byte before it is complete.
            /// </summary>
            private int idx = 0;

            // Constructor
            public BitPacker() { }

            //--------------------------
            public byte[] ToArray() {
                // A partly filled current byte is included and an untouched one is not. After 12
                // bits, idx is 1 and bit is 4, giving 2 bytes; after exactly 16 bits, idx is 2 and
                // bit is 8, also giving 2 bytes.
                byte[] result =
                    new byte[(bit < 8) ? idx + 1 : idx];

                System.Array.Copy(data, 0, result, 0, result.Length);
                return result;
            }

            //--------------------------
            private void NextByte() {
                // Called as soon as a byte is full, so the cursor always points at a byte with at
                // least one free bit.
                idx++;
                bit = 8;

                // Resize keeps the existing bytes and adds zeroed ones; this matters because every
                // write ORs bits in and relies on the target bits starting at zero.
                if(idx >= data.Length)
                    System.Array.Resize<byte>(ref data, data.Length + INCSIZE);
            }

            //--------------------------
            public void Pack_Bool(bool PackData) {
                // Sets the highest free bit. A false value writes nothing, since that bit is
                // already zero, but it still uses up a bit position.
                if(PackData)
                    data[idx] |= (byte)(1 << (bit - 1));

                bit--;

                if(bit == 0)
                    NextByte();
            }

            //--------------------------
            public void Pack_s32(int PackData, int bits) {
                // Reinterprets the two's-complement bit pattern as unsigned; Pack_u16 keeps only
                // the low bits, so a reader must sign-extend to get the negative value back.
                Pack_u32((uint)PackData, bits);
            }

            //--------------------------
            public void Pack_u32(uint PackData, int bits) {
                // For widths above 16, the top bits-16 bits of the upper half go first and then
                // the whole lower half, so the field still goes out most significant bit first; a
                // 20-bit field is written as 4 bits and then 16.
                if(bits > 16) {
                    Pack_u16((ushort)((PackData >> 16) & 0xFFFF), bits - 16);
                    Pack_u16((ushort)(PackData & 0xFFFF), 16);
                }
                else {
                    // At 16 bits or fewer, the upper half is dropped.
                    Pack_u16((ushort)(PackData & 0xFFFF), bits);
                }
            }

            //--------------------------
            public void Pack_s16(short PackData, int bits) {
                Pack_u16((ushort)PackData, bits);
            }

            //--------------------------
            public void Pack_u16(ushort PackData, int bits) {
                // remaining counts the field bits not yet written.
                int remaining = bits;

                // Clears the bits above the field width so they cannot be ORed into earlier
                // fields; -5 as a 12-bit field is 0xFFFB masked to 0xFFB.
                ushort value =
                    (bits < 16) ? (ushort)(PackData & ((1 << bits) - 1)) : PackData;

                // While the field needs more room than the current byte has, the top bits of what
                // remains fill that byte. Tracing 0xABC as 12 bits into an empty byte: value >> 4
                // puts 0xAB in byte 0, remaining becomes 4, and the cursor moves on. In later
                // passes the byte cast drops bits already written.
                while(remaining > bit) {
                    data[idx] |= (byte)(value >> (remaining - bit));
                    remaining -= bit;
                    NextByte();
                }

                // Places the leftover bits just under the used part of the byte: (byte)(0xABC <<
                // 4) is 0xC0, leaving bit at 4. Either the loop ran and left a fresh byte, so the
                // higher bits shift past bit 7 and the cast drops them, or it did not run and the
                // mask already limited value to remaining bits.
                data[idx] |= (byte)(value << (bit - remaining));
                bit -= remaining;

                // A field that ends exactly on a byte boundary moves the cursor on, which keeps
                // bit between 1 and 8 between calls.
                if(bit == 0)
                    NextByte();
            }
        }

        //--------------------------
        public class BitExtractor {
            /// <summary>
            /// The array reference passed in, not a copy, so later changes to that array are seen
            /// by later reads.
            /// </summary>
            private byte[] data;
            /// <summary>
            /// Same meaning as in BitPacker: 8 means the next read starts at the most significant
            /// bit of data[idx].
            /// </summary>
            private int bit = 8;
            private int idx = 0;

            // Constructor
            public BitExtractor(byte[] d) {
                data = d;
            }

            //--------------------------
            public byte[] Data {
                get { return data; }
                // Assigning a new buffer rewinds to its first bit.
                set {
                    data = value;
                    bit = 8;
                    idx = 0;
                }
            }

            //--------------------------
            public int Bit {
                // Not validated; Bit must stay between 1 and 8 for CurrentBit to address a real
                // bit of the byte.
                get { return bit; }
                set { bit = value; }
            }

            //--------------------------
            public int Index {
                // EpochDataPage sets this to 6 so that reading starts at byte 6 of a page.
                get { return idx; }
                set { idx = value; }
            }

            //--------------------------
            public void Reset() {
                // Rewinds to the top bit of byte 0 without changing the buffer.
                bit = 8;
                idx = 0;
            }

            //--------------------------
            private bool CurrentBit() {
                // Reads without moving, so the sign-extending readers can check the first field
                // bit; a read past the end of data throws IndexOutOfRangeException.
                return (data[idx] & (1 << (bit - 1))) != 0;
            }

            //--------------------------
            private void Advance() {
                // Steps to the next lower bit and, after the least significant one, to the top bit
                // of the next byte.
                bit--;

                if(bit == 0) {
                    bit = 8;
                    idx++;
                }
            }

            //--------------------------
            public bool Extract_bool() {
                bool result = CurrentBit();
                Advance();
                return result;
            }

            //--------------------------
            public int Extract_s32(int bits) {
                // Sign extension: if the first field bit is 1, the result starts as all ones, and
                // the bits shifted in afterwards leave those ones above the field. Reading 0xFFB
                // as 12 bits gives 0xFFFFFFFB, which is -5. A 1-bit field is never extended, so it
                // reads as 0 or 1.
                uint result = 0;

                if(bits > 1 && CurrentBit())
                    result = uint.MaxValue;

                for(int i = 0; i < bits; i++) {
                    result <<= 1;

                    if(CurrentBit())
                        result |= 1;

                    Advance();
                }

                return (int)result;
            }

            //--------------------------
            public uint Extract_u32(int bits) {
                uint result;

                // Mirrors Pack_u32: the top bits-16 bits come first and then 16 more, recombined
                // as high << 16 | low; a 20-bit field is read as 4 bits and then 16.
                if(bits > 16) {
                    result = (uint)Extract_u16(bits - 16) << 16;
                    result |= Extract_u16(16);
                }
                else {
                    result = Extract_u16(bits);
                }

                return result;
            }

            //--------------------------
            public ushort Extract_u16(int bits) {
                // Shifts each bit in at the bottom, most significant bit first; because result is
                // a ushort, a request for more than 16 bits keeps only the last 16 read.
                ushort result = 0;

                for(int i = 0; i < bits; i++) {
                    result <<= 1;

                    if(CurrentBit())
                        result |= 1;

                    Advance();
                }

                return result;
            }

            //--------------------------
            public short Extract_s16(int bits) {
                // The ushort shift drops the ones pushed past bit 15, so for a 12-bit field
                // exactly four ones remain on top: 0xFFB becomes 0xFFFB, which casts to -5.
                ushort result = 0;

                if(bits > 1 && CurrentBit())
                    result = 0xFFFF;

                for(int i = 0; i < bits; i++) {
                    result <<= 1;

                    if(CurrentBit())
                        result |= 1;

                    Advance();
                }

                return (short)result;
            }

            //--------------------------
            public byte Extract_u8(int bits) {
                // A request for more than 8 bits uses up all of them but returns only the last 8.
                return (byte)(Extract_u16(bits) & 0xFF);
            }

            //--------------------------
            public byte[] Extract_u8array(int bits) {
                // One byte for each started group of eight bits, so 20 bits give 3 bytes.
                byte[] result =
                    new byte[(int)Math.Ceiling((double)bits / 8)];

                int remaining = bits;

                for(int i = 0; i < result.Length; i++) {
                    if(remaining >= 8) {
                        result[i] = Extract_u8(8);
                    }
                    else {
                        // The final partial byte is left-aligned, so 4 leftover bits 1011 become
                        // 10110000; the array then holds the field bit for bit from the top of
                        // byte 0.
                        result[i] = Extract_u8(remaining);
                        result[i] <<= (8 - remaining);
                    }

                    remaining -= 8;

                    // Stops once every bit is used, leaving the extractor just past the field,
                    // which is where EpochDataPage's next record begins.
                    if(remaining <= 0)
                        break;
                }

                return result;
            }
        }

        public partial class EpochDataRecord : DataRecord {
            //--------------------------
            public byte[] CreateDataRecord(DeviceConfig config) {
                // Writes each enabled measurement in a fixed order, followed by its alert bit only
                // when that alert is also enabled; a disabled measurement writes neither, even if
                // its alert is enabled. ParseDataRecord reads in the same order, so adding, moving
                // or resizing a field here needs the same change there, and the total must match
                // the bit count ParseDataRecord takes from DataRecordBitSize.
                BitPacker packer =
                    new BitPacker();

                if(config.Measurement_Enable.XAxis_Max) {
                    // Axis values are written as signed 12-bit hundredths, so -20.48 to 20.47
                    // survive the round trip. X_Max 1.234 gives Math.Round(123.4) = 123, which
                    // reads back as 1.23; Math.Round rounds halves to even, so 12.5 hundredths
                    // becomes 12.
                    packer.Pack_s16(
                        (short)Math.Round(X_Max * 100),
                        12
                        );
                    
                    if(config.Alert_Enable.XAxis_Max)
                        packer.Pack_Bool(Alerts.XAxis_Max);
                }

                if(config.Measurement_Enable.XAxis_Min) {
                    packer.Pack_s16(
                        (short)Math.Round(X_Min * 100),
                        12
                        );

                    if(config.Alert_Enable.XAxis_Min)
                        packer.Pack_Bool(Alerts.XAxis_Min);
                }

                if(config.Measurement_Enable.XAxis_Average) {
                    packer.Pack_s16(
                        (short)Math.Round(X_Average * 100),
                        12
                        );

                    if(config.Alert_Enable.XAxis_Average)
                        packer.Pack_Bool(Alerts.XAxis_Average);
                }

                if(config.Measurement_Enable.XAxis_ThresholdCount) {
                    // Threshold counts are unscaled unsigned 12-bit values; only the low 12 bits
                    // are kept, so 0 to 4095 survive the round trip.
                    packer.Pack_u16(
                        (ushort)X_ThresholdCount,
                        12
                        );

                    if(config.Alert_Enable.XAxis_ThresholdCount)
                        packer.Pack_Bool(Alerts.XAxis_ThresholdCount);
                }

                if(config.Measurement_Enable.YAxis_Max) {
                    packer.Pack_s16(
                        (short)Math.Round(Y_Max * 100),
                        12
                        );

                    if(config.Alert_Enable.YAxis_Max)
                        packer.Pack_Bool(Alerts.YAxis_Max);
                }

                if(config.Measurement_Enable.YAxis_Min) {
                    packer.Pack_s16(
                        (short)Math.Round(Y_Min * 100),
                        12
                        );

                    if(config.Alert_Enable.YAxis_Min)
                        packer.Pack_Bool(Alerts.YAxis_Min);
                }

                if(config.Measurement_Enable.YAxis_Average) {
                    packer.Pack_s16(
                        (short)Math.Round(Y_Average * 100),
                        12
                        );

                    if(config.Alert_Enable.YAxis_Average)
                        packer.Pack_Bool(Alerts.YAxis_Average);
                }

                if(config.Measurement_Enable.YAxis_ThresholdCount) {
                    packer.Pack_u16(
                        (ushort)Y_ThresholdCount,
                        12
                        );

                    if(config.Alert_Enable.YAxis_ThresholdCount)
                        packer.Pack_Bool(Alerts.YAxis_ThresholdCount);
                }

                if(config.Measurement_Enable.ZAxis_Max) {
                    packer.Pack_s16(
                        (short)Math.Round(Z_Max * 100),
                        12
                        );

                    if(config.Alert_Enable.ZAxis_Max)
                        packer.Pack_Bool(Alerts.ZAxis_Max);
                }

                if(config.Measurement_Enable.ZAxis_Min) {
                    packer.Pack_s16(
                        (short)Math.Round(Z_Min * 100),
                        12
                        );

                    if(config.Alert_Enable.ZAxis_Min)
                        packer.Pack_Bool(Alerts.ZAxis_Min);
                }

                if(config.Measurement_Enable.ZAxis_Average) {
                    packer.Pack_s16(
                        (short)Math.Round(Z_Average * 100),
                        12
                        );

                    if(config.Alert_Enable.ZAxis_Average)
                        packer.Pack_Bool(Alerts.ZAxis_Average);
                }

                if(config.Measurement_Enable.ZAxis_ThresholdCount) {
                    packer.Pack_u16(
                        (ushort)Z_ThresholdCount,
                        12
                        );

                    if(config.Alert_Enable.ZAxis_ThresholdCount)
                        packer.Pack_Bool(Alerts.ZAxis_ThresholdCount);
                }

                if(config.Measurement_Enable.VM_Max) {
                    // Vector-magnitude values are unsigned 12-bit hundredths, from 0 to 40.95.
                    packer.Pack_u16(
                        (ushort)Math.Round(VM_Max * 100),
                        12
                        );

                    if(config.Alert_Enable.VM_Max)
                        packer.Pack_Bool(Alerts.VM_Max);
                }

                if(config.Measurement_Enable.VM_Average) {
                    packer.Pack_u16(
                        (ushort)Math.Round(VM_Average * 100),
                        12
                        );

                    if(config.Alert_Enable.VM_Average)
                        packer.Pack_Bool(Alerts.VM_Average);
                }

                if(config.Measurement_Enable.VM_ThresholdCount) {
                    packer.Pack_u16(
                        (ushort)VM_ThresholdCount,
                        12
                        );

                    if(config.Alert_Enable.VM_ThresholdCount)
                        packer.Pack_Bool(Alerts.VM_ThresholdCount);
                }

                if(config.Measurement_Enable.Orientation) {
                    // Two orientation fields, 3 bits (0 to 7) and then 6 bits (0 to 63), with one
                    // shared alert bit.
                    packer.Pack_u16(
                        (ushort)First_Orientation.OrtValue,
                        3
                        );

                    packer.Pack_u16(
                        Orientation.Ort,
                        6
                        );

                    if(config.Alert_Enable.Orientation)
                        packer.Pack_Bool(Alerts.Orientation);
                }

                if(config.Measurement_Enable.Near_ZeroG_Count) {
                    // An 8-bit count, from 0 to 255.
                    packer.Pack_u16(
                        (ushort)Near_ZeroG_Count,
                        8
                        );

                    if(config.Alert_Enable.Near_ZeroG)
                        packer.Pack_Bool(Alerts.Near_ZeroG);
                }

                // Duration in 8-bit hundredths, from 0 to 2.55; this measurement has no alert bit.
                if(config.Measurement_Enable.Near_ZeroG_MaxDuration) {
                    packer.Pack_u16(
                        (UInt16)Math.Round(Near_ZeroG_MaxDurration * 100),
                        8
                        );
                }

                // Four fields and one alert: peak in 11-bit hundredths (up to 20.47), duration in
                // 13-bit hundredths (up to 81.91), DeltaV divided by 0.0981 in 32-bit hundredths,
                // and a near-zero-g flag. DeltaV returns only approximately: 1.0 becomes 1019,
                // which parses back as 0.9996 and rounds to 1.00.
                if(config.Measurement_Enable.Peak_Width) {
                    packer.Pack_u16(
                        (UInt16)Math.Round(Peak_Width_Peak * 100),
                        11
                        );

                    packer.Pack_u16(
                        (UInt16)Math.Round(Peak_Width_Durration * 100),
                        13
                        );

                    packer.Pack_u32(
                        (UInt32)Math.Round((Peak_Width_DeltaV / 0.0981) * 100),
                        32
                        );

                    packer.Pack_Bool(Peak_Width_Near_ZeroG);

                    if(config.Alert_Enable.Peak_Width)
                        packer.Pack_Bool(Alerts.Peak_Width);
                }

                if(config.Measurement_Enable.Temperature) {
                    // Shifting the 16-bit pattern from ConvertTemperatureS16 right by three drops
                    // its low three bits and writes the 13 that remain; the parser shifts them
                    // back, so those three bits always return as zero.
                    packer.Pack_u16(
                        (UInt16)((UInt16)SensorDevice.ConvertTemperatureS16(Temperature) >> 3),
                        13
                        );

                    // Two separate alert bits are written, low before high.
                    if(config.Alert_Enable.Temperature_Low)
                        packer.Pack_Bool(Alerts.Temperature_Low);

                    if(config.Alert_Enable.Temperature_High)
                        packer.Pack_Bool(Alerts.Temperature_High);
                }

                if(config.Measurement_Enable.Button_Press) {
                    // A single bit with no alert.
                    packer.Pack_Bool(Button_Press);
                }

                if(config.Measurement_Enable.Battery_Voltage) {
                    // 12-bit battery counts; the parser converts them back with
                    // ConvertBatteryVoltage.
                    packer.Pack_u16(
                        (UInt16)SensorDevice.ConvertBatteryCounts(Battery_Voltage),
                        12
                        );
                }

                // Unused trailing bits of the last byte are zero.
                return packer.ToArray();
            }

            //--------------------------
            public override void ParseDataRecord(byte[] data, int idx) {
            }

            //--------------------------
            public void ParseDataRecord_v0(DeviceConfig config, byte[] data, int idx, int bit) {
                // Reads a layout without the four threshold-count fields; apart from that, the
                // order and widths match ParseDataRecord, and the record size still comes from
                // config.DataRecordBitSize.
                int data_rec_bits =
                    config.DataRecordBitSize();

                int inc =
                    (int)Math.Ceiling((double)data_rec_bits / 8);

                // Checks only that enough whole bytes follow idx: with 101 record bits inc is 13,
                // so a 20-byte buffer accepts idx up to 7, and 8 throws.
                if(data.Length - idx - inc < 0) {
                    throw new ttrbase.TTR_Exception(
                        "ParseDataRecord: Invalid Parameter data length",
                        ttrbase.TTR_Exception.ERR_INVALIDPARAMETER
                        );
                }

                // The extractor reads pdata from its default position, the most significant bit of
                // byte 0.
                byte[] pdata =
                    LeftJustifyBits(data, idx, bit, data_rec_bits);

                BitExtractor extractor =
                    new BitExtractor(pdata);

                // Keeps the record's own bytes through the inherited StoreData.
                StoreData(pdata,0,pdata.Length);


                if(config.Measurement_Enable.XAxis_Max) {
                    // Each read mirrors a write in CreateDataRecord: Extract_s16 sign-extends the
                    // 12-bit hundredths, so 0xF85 reads as -123 and becomes -1.23.
                    X_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Max)
                        Alerts.XAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.XAxis_Min) {
                    X_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Min)
                        Alerts.XAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.XAxis_Average) {
                     X_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Average)
                        Alerts.XAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Max) {
                    Y_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Max)
                        Alerts.YAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Min) {
                    Y_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Min)
                        Alerts.YAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Average) {
                     Y_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Average)
                        Alerts.YAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Max) {
                    Z_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Max)
                        Alerts.ZAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Min) {
                    Z_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Min)
                        Alerts.ZAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Average) {
                     Z_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Average)
                        Alerts.ZAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.VM_Max) {
                    // Magnitudes are unsigned, so the read does not sign-extend.
                    VM_Max = (double)extractor.Extract_u16(12) / 100; 

                    if(config.Alert_Enable.VM_Max)
                        Alerts.VM_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.VM_Average) {
                    VM_Average = (double)extractor.Extract_u16(12) / 100; 

                    if(config.Alert_Enable.VM_Average)
                        Alerts.VM_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Orientation) {
                    // Reads the two orientation fields back as 3 bits and then 6 bits.
                    First_Orientation.OrtValue = extractor.Extract_u8(3);
                    Orientation.Ort = extractor.Extract_u8(6);

                    if(config.Alert_Enable.Orientation)
                        Alerts.Orientation = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Near_ZeroG_Count) {
                    Near_ZeroG_Count = extractor.Extract_u16(8);

                    if(config.Alert_Enable.Near_ZeroG)
                        Alerts.Near_ZeroG = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Near_ZeroG_MaxDuration) {
                    // 8-bit hundredths back to units.
                    Near_ZeroG_MaxDurration = (double)extractor.Extract_u16(8) / 100;
                }

                if(config.Measurement_Enable.Peak_Width) {
                    Peak_Width_Peak = (double)extractor.Extract_u16(11) / 100;
                    Peak_Width_Durration = (double)extractor.Extract_u16(13) / 100;
                    // Reverses the packing: hundredths back to units, multiplied by 0.0981, then
                    // rounded to two decimals.
                    Peak_Width_DeltaV = 
                        Math.Round((double)extractor.Extract_u32(32) / 100 * 0.0981, 2);
                    Peak_Width_Near_ZeroG = extractor.Extract_bool();

                    if(config.Alert_Enable.Peak_Width)
                        Alerts.Peak_Width = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Temperature) {
                    // Shifting the 13 bits back up and casting to Int16 restores the sign held in
                    // the top bit before ConvertTemperature is called.
                    Temperature =
                        SensorDevice.ConvertTemperature((Int16)(extractor.Extract_u16(13) << 3));

                    if(config.Alert_Enable.Temperature_Low)
                        Alerts.Temperature_Low = extractor.Extract_bool();

                    if(config.Alert_Enable.Temperature_High)
                        Alerts.Temperature_High = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Button_Press) {
                    Button_Press = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Battery_Voltage) {
                    Battery_Voltage = 
                        SensorDevice.ConvertBatteryVoltage(extractor.Extract_u16(12));
                }

                // Set only after every enabled field is read; an exception for a short buffer
                // leaves it unchanged.
                valid = true;
            }

            //--------------------------
            public void ParseDataRecord(DeviceConfig config, byte[] data, int idx, int bit) {
                // Current layout, in which each axis and the vector magnitude also carry a
                // threshold count followed by its alert bit when enabled. A field turned off in
                // config is not read, so the extractor goes straight to the next enabled field.
                int data_rec_bits =
                    config.DataRecordBitSize();

                int inc =
                    (int)Math.Ceiling((double)data_rec_bits / 8);

                // Needs ceil(bits/8) whole bytes from idx onward, or it throws before any field
                // changes.
                if(data.Length - idx - inc < 0) {
                    throw new ttrbase.TTR_Exception(
                        "ParseDataRecord: Invalid Parameter data length",
                        ttrbase.TTR_Exception.ERR_INVALIDPARAMETER
                        );
                }

                byte[] pdata =
                    LeftJustifyBits(data, idx, bit, data_rec_bits);

                BitExtractor extractor =
                    new BitExtractor(pdata);

                // Keeps the record's own bytes through the inherited StoreData.
                StoreData(pdata,0,pdata.Length);


                if(config.Measurement_Enable.XAxis_Max) {
                    X_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Max)
                        Alerts.XAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.XAxis_Min) {
                    X_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Min)
                        Alerts.XAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.XAxis_Average) {
                     X_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.XAxis_Average)
                        Alerts.XAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.XAxis_ThresholdCount) {
                    // Threshold counts come back as plain unsigned integers with no scaling.
                    X_ThresholdCount =
                        extractor.Extract_u16(12);

                    if(config.Alert_Enable.XAxis_ThresholdCount)
                        Alerts.XAxis_ThresholdCount = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Max) {
                    Y_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Max)
                        Alerts.YAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Min) {
                    Y_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Min)
                        Alerts.YAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_Average) {
                     Y_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.YAxis_Average)
                        Alerts.YAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.YAxis_ThresholdCount) {
                    Y_ThresholdCount =
                        extractor.Extract_u16(12);

                    if(config.Alert_Enable.YAxis_ThresholdCount)
                        Alerts.YAxis_ThresholdCount = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Max) {
                    Z_Max = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Max)
                        Alerts.ZAxis_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Min) {
                    Z_Min = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Min)
                        Alerts.ZAxis_Min = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_Average) {
                     Z_Average = (double)extractor.Extract_s16(12) / 100; 

                    if(config.Alert_Enable.ZAxis_Average)
                        Alerts.ZAxis_Average = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.ZAxis_ThresholdCount) {
                    Z_ThresholdCount =
                        extractor.Extract_u16(12);

                    if(config.Alert_Enable.ZAxis_ThresholdCount)
                        Alerts.ZAxis_ThresholdCount = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.VM_Max) {
                    // Unsigned hundredths, from 0 to 40.95.
                    VM_Max = (double)extractor.Extract_u16(12) / 100; 

                    if(config.Alert_Enable.VM_Max)
                        Alerts.VM_Max = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.VM_Average) {
                    VM_Average = (double)extractor.Extract_u16(12) / 100; 

                    if(config.Alert_Enable.VM_Average)
                        Alerts.VM_Average = extractor.Extract_bool();
                }
                if(config.Measurement_Enable.VM_ThresholdCount) {
                    VM_ThresholdCount =
                        extractor.Extract_u16(12);

                    if(config.Alert_Enable.VM_ThresholdCount)
                        Alerts.VM_ThresholdCount = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Orientation) {
                    First_Orientation.OrtValue = extractor.Extract_u8(3);
                    Orientation.Ort = extractor.Extract_u8(6);

                    if(config.Alert_Enable.Orientation)
                        Alerts.Orientation = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Near_ZeroG_Count) {
                    Near_ZeroG_Count = extractor.Extract_u16(8);

                    if(config.Alert_Enable.Near_ZeroG)
                        Alerts.Near_ZeroG = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Near_ZeroG_MaxDuration) {
                    Near_ZeroG_MaxDurration = (double)extractor.Extract_u16(8) / 100;
                }

                if(config.Measurement_Enable.Peak_Width) {
                    Peak_Width_Peak = (double)extractor.Extract_u16(11) / 100;
                    Peak_Width_Durration = (double)extractor.Extract_u16(13) / 100;
                    Peak_Width_DeltaV = 
                        Math.Round((double)extractor.Extract_u32(32) / 100 * 0.0981, 2);
                    Peak_Width_Near_ZeroG = extractor.Extract_bool();

                    if(config.Alert_Enable.Peak_Width)
                        Alerts.Peak_Width = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Temperature) {
                    // The shift back and the Int16 cast restore the sign of the temperature
                    // pattern before conversion.
                    Temperature =
                        SensorDevice.ConvertTemperature((Int16)(extractor.Extract_u16(13) << 3));

                    if(config.Alert_Enable.Temperature_Low)
                        Alerts.Temperature_Low = extractor.Extract_bool();

                    if(config.Alert_Enable.Temperature_High)
                        Alerts.Temperature_High = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Button_Press) {
                    Button_Press = extractor.Extract_bool();
                }

                if(config.Measurement_Enable.Battery_Voltage) {
                    Battery_Voltage = 
                        SensorDevice.ConvertBatteryVoltage(extractor.Extract_u16(12));
                }

                // Marks the record valid only after every enabled field is read.
                valid = true;
            }
        }

        //--------------------------
        //--------------------------
        public class EpochDataPage : DataPage {
            /// <summary>
            /// Records from the last successful parse, in page order.
            /// </summary>
            public List<EpochDataRecord> DataRecords;

            public EpochDataPage()
                : base() {
                DataRecords = new List<EpochDataRecord>();
            }

            //--------------------------
            public override string ToString() {
                // Base page text comes first, then each record numbered from 1.
                string result =
                    "";

                int i = 1;

                result +=
                    base.ToString();

                foreach(EpochDataRecord r in DataRecords) {
                    result +=
                        string.Format("Data Record({0}):\n", i++)
                        ;

                    result +=
                        r.ToString()
                        ;
                }

                return result;
            }

            //--------------------------
            public override bool ParseDataPage(DeviceConfig config, byte[] data, int idx) {
                EpochDataRecord  record;

                // Every record on a page has the same bit size, taken from config.
                int data_rec_bits =
                    config.DataRecordBitSize();

                // Cleared before the base parse, so a page that fails keeps no records from an
                // earlier page.
                DataRecords.Clear();

                // Records are read only if the base class accepts the page; its Data and Count are
                // then used here.
                if(base.ParseDataPage(config, data, idx)) {
                    BitExtractor extractor = 
                        new BitExtractor(Data);

                    // Records begin at the top bit of byte 6 of Data.
                    extractor.Index = 6;

                    // Rejects a page whose records would need more than 2064 bits: with 40-bit
                    // records, 51 fit (2040 bits) but 52 (2080 bits) throw ERR_DATACORRUPT before
                    // any record is read.
                    if(((Count) * data_rec_bits) > 2064) {
                        throw new ttrbase.TTR_Exception(
                            "ParseDataPage: Invalid data page size",
                            ttrbase.TTR_Exception.ERR_DATACORRUPT
                            );
                    }

                    // Records are packed back to back with no byte alignment, so each
                    // Extract_u8array call starts where the previous one stopped; after a 12-bit
                    // record, the next one starts in the middle of that same byte.
                    for(int i = 0; i < Count; i++) {
                        record = new EpochDataRecord();

                        // Each record gets its own left-aligned copy and is parsed from byte 0,
                        // bit 8.
                        record.ParseDataRecord(
                            config,
                            extractor.Extract_u8array(data_rec_bits),
                            0,
                            8
                            );

                        DataRecords.Add(record);
                    }

                    // valid is set only on this path; if the base parse fails, the method returns
                    // whatever value valid holds after that call.
                    valid = true;
                }

                return valid;
            }
        }

        #endregion 
    }
}
