/*
 * Holds one accelerometer sample: three 12-bit counts and a trigger bit packed into 5 bytes, plus
 * the X, Y and Z g-values derived from them. ParseDataRecord and CreateDataRecord convert between
 * counts and packed bytes. CalibrateData and ReverseCalibrateData convert between counts and g
 * through a DeviceCal. Serialize and Deserialize store a record in a versioned binary form that
 * keeps the counts but not the g-values.
 */
using System;
using System.IO;

namespace Dormelia
{
    public partial class SensorDevice
    {
        [Serializable]
        public class RawDataRecord : DataRecord
        {
            /// <summary>
            /// Temperature and TimeOffset are copied from the owning page when it is parsed.
            /// Temperature picks the calibration table entry, so it has to be set before
            /// CalibrateData is called.
            /// </summary>
            public double Temperature = 0.0f;
            public uint TimeOffset = 0;
            //Trigger Flag
            public bool Trigger = false;
            //Use to group raw data records for multi axis analysis - sample counter since power up -1 means not a counted data sample
            public int DataSet = 0;
            //This is the reported g force for the 3 axicies
            public double X = 0.0f;
            public double Y = 0.0f;
            public double Z = 0.0f;
            //These are the original sensor counts need to convert to X Y Z values using the device's calibration
            public UInt16 XCount = 0;
            public UInt16 YCount = 0;
            public UInt16 ZCount = 0;

            public RawDataRecord()
            {
                Temperature = 0;
                TimeOffset = 0;
                Trigger = false;
                DataSet = 0;
                X = 0;
                Y = 0;
                Z = 0;
                XCount = 0;
                YCount = 0;
                ZCount = 0;
            }
            public override string ToString()
            {
                string szOut = "";

                szOut += base.ToString();
                szOut += string.Format("Temperature = {0}\n", Temperature);
                szOut += string.Format("TimeOffset  = {0}\n", TimeOffset);
                szOut += string.Format("Trigger     = {0}\n", Trigger);
                szOut += string.Format("DataSet     = {0}\n", DataSet);
                szOut += string.Format("X           = {0}\n", X);
                szOut += string.Format("Y           = {0}\n", Y);
                szOut += string.Format("Z           = {0}\n", Z);
                szOut += string.Format("XCount      = {0}\n", XCount);
                szOut += string.Format("YCount      = {0}\n", YCount);
                szOut += string.Format("ZCount      = {0}\n", ZCount);

                return szOut;
            }
            /// <summary>
            /// Writes version 0, the 5 packed bytes, valid, TimeStamp via ToBinary, Temperature,
            /// TimeOffset and DataSet, in the order Deserialize reads them. The writer is flushed
            /// but not disposed, so the caller's stream stays open.
            /// </summary>
            public void Serialize(Stream stream)
            {
                BinaryWriter bw = new BinaryWriter(stream);

                bw.Write((ushort)0x0000);
                bw.Write(CreateDataRecord());
                bw.Write(this.valid);
                bw.Write(this.TimeStamp.ToBinary());
                bw.Write(Temperature);
                bw.Write(TimeOffset);
                bw.Write(DataSet);

                bw.Flush();
            }
            /// <summary>
            /// Rejects any version other than 0. The valid flag read from the stream replaces the
            /// true that ParseDataRecord sets. X, Y and Z are not stored, so they are recomputed
            /// from the counts using whatever cal and AccelRange are passed in.
            /// </summary>
            public void Deserialize(Stream stream, SensorDevice.DeviceCal cal, int AccelRange)
            {
                BinaryReader br = new BinaryReader(stream);

                int version = br.ReadUInt16();
                if (version != 0) throw new ttrbase.TTR_Exception("Deserialize: Unsupported serial stream", ttrbase.TTR_Exception.ERR_UNSUPPORTED);

                ParseDataRecord(br.ReadBytes(5), 0); 
                valid = br.ReadBoolean();
                TimeStamp = DateTime.FromBinary(br.ReadInt64());
                Temperature = br.ReadDouble();
                TimeOffset = br.ReadUInt32();
                DataSet = br.ReadInt32();

                CalibrateData(cal, AccelRange);
            }

            /// <summary>
            /// Packs 12 + 12 + 12 + 1 = 37 bits. Deserialize reads back exactly 5 bytes and decodes
            /// them with ParseDataRecord, so this packing has to match that layout.
            /// </summary>
            public byte[] CreateDataRecord()
            {
                BitPacker b = new BitPacker();
                b.Pack_u16(XCount, 12);
                b.Pack_u16(YCount, 12);
                b.Pack_u16(ZCount, 12);
                b.Pack_Bool(Trigger);

                return b.ToArray();
            }

            /// <summary>
            /// StoreData throws if fewer than 5 bytes remain after idx, and the record is marked
            /// valid without any checksum. For example, hex bytes 12 34 56 78 9A give XCount 0x123,
            /// YCount 0x456 and ZCount 0x789. Since 0x9A has bit 0x08 set, Trigger is true; the low
            /// three bits of the last byte are ignored.
            /// </summary>
            public override void ParseDataRecord(byte[] data, int idx)
            {
                StoreData(data, idx,5);

                //Parse the counts
                XCount = (UInt16)(((Data[0] & 0xFF) << 4) | ((Data[1] & 0xF0) >> 4));
                YCount = (UInt16)(((Data[1] & 0x0F) << 8) | (Data[2] & 0xFF));
                ZCount = (UInt16)(((Data[3] & 0xFF) << 4) | ((Data[4] & 0xF0) >> 4));
                Trigger = (((Data[4] & 0x08) == 0) ? false : true);

                valid = true;
            }

            public void CalibrateData(DeviceCal cal, int AccelRange)
            {
                //Calibrate the values
                X = cal.CalibrateData(XCount, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.X);
                Y = cal.CalibrateData(YCount, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.Y);
                Z = cal.CalibrateData(ZCount, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.Z);
            }

            /// <summary>
            /// Overwrites the counts from X, Y and Z, each clamped to 0..4095. A g-value whose
            /// count would fall outside 12 bits comes back at a limit.
            /// </summary>
            public void ReverseCalibrateData(DeviceCal cal, int AccelRange)
            {
                //Calibrate the values
                XCount = cal.ReverseCalibrateData(X, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.X);
                YCount = cal.ReverseCalibrateData(Y, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.Y);
                ZCount = cal.ReverseCalibrateData(Z, AccelRange, Temperature, SensorDevice.DeviceCal.DeviceAxis.Z);
            }
        }
    }
}
