/*
 * Holds per-axis max, min, average and threshold-count values for X, Y, Z and vector magnitude,
 * plus orientation, temperature, zero-g, peak-width, button, battery and alert fields. It renders
 * them as text or moves them through a binary stream. Serialize writes a version word, the packed
 * record bytes built from a DeviceConfig, the valid flag and the timestamp. Deserialize reads them
 * back in that order and chooses the parser by version. Both calls need the same DeviceConfig,
 * because it sets the record's byte count.
 */
using System;
using System.IO;

namespace Dormelia
{
    public partial class SensorDevice
    {
        [Serializable]
        public partial class EpochDataRecord : DataRecord
        {
            /// <summary>
            /// The double fields are set with float literals such as 0.0f, which widen to exactly
            /// 0.0.
            /// </summary>
            public double X_Max = 0.0f;
            public double X_Min = 0.0f;
            public double X_Average = 0.0f;
            public int X_ThresholdCount = 0;
            public double Y_Max = 0.0f;
            public double Y_Min = 0.0f;
            public double Y_Average = 0.0f;
            public int Y_ThresholdCount = 0;
            public double Z_Max = 0.0f;
            public double Z_Min = 0.0f;
            public double Z_Average = 0.0f;
            public int Z_ThresholdCount = 0;
            public double VM_Max = 0.0f;
            public double VM_Average = 0.0f;
            public int VM_ThresholdCount = 0;
            /// <summary>
            /// Both orientations start as fresh DeviceOrientation objects, so ToString can call
            /// OrtString on them unless a caller later assigns null.
            /// </summary>
            public DeviceOrientation First_Orientation = new SensorDevice.DeviceOrientation();
            public DeviceOrientation Orientation = new SensorDevice.DeviceOrientation();
            public double Temperature = 0.0f;
            public int Near_ZeroG_Count = 0;
            public double Near_ZeroG_MaxDurration = 0.0f;
            public double Peak_Width_Peak = 0.0f;
            public double Peak_Width_Durration = 0.0f;
            public double Peak_Width_DeltaV = 0.0f;
            public bool Peak_Width_Near_ZeroG = false;
            public bool Button_Press = false;
            public double Battery_Voltage = 0.0f;
            public DeviceAlerts Alerts = new DeviceAlerts(); //Useful for alerting the user something is wrong with this record

            /// <summary>
            /// Output begins with the base valid and TimeStamp lines, then one "name = value" line
            /// per field, with orientations and alerts last.
            /// </summary>
            public override string ToString()
            {
                string szOut = "";

                szOut += base.ToString();
                szOut += string.Format("X Max                   = {0}\n", X_Max);
                szOut += string.Format("X Min                   = {0}\n", X_Min);
                szOut += string.Format("X Average               = {0}\n", X_Average);
                szOut += string.Format("X Threshold Count       = {0}\n", X_ThresholdCount);

                szOut += string.Format("Y Max                   = {0}\n", Y_Max);
                szOut += string.Format("Y Min                   = {0}\n", Y_Min);
                szOut += string.Format("Y Average               = {0}\n", Y_Average);
                szOut += string.Format("Y Threshold Count       = {0}\n", Y_ThresholdCount);

                szOut += string.Format("Z Max                   = {0}\n", Z_Max);
                szOut += string.Format("Z Min                   = {0}\n", Z_Min);
                szOut += string.Format("Z Average               = {0}\n", Z_Average);
                szOut += string.Format("Z Threshold Count       = {0}\n", Z_ThresholdCount);

                szOut += string.Format("VM Max                  = {0}\n", VM_Max);
                szOut += string.Format("VM Average              = {0}\n", VM_Average);
                szOut += string.Format("VM Threshold Count      = {0}\n", VM_ThresholdCount);

                szOut += string.Format("Temperature             = {0}\n", Temperature);
                szOut += string.Format("Near ZeroG Count        = {0}\n", Near_ZeroG_Count);
                szOut += string.Format("Near ZeroG MaxDurration = {0}\n", Near_ZeroG_MaxDurration);
                szOut += string.Format("Peak Width Peak         = {0}\n", Peak_Width_Peak);
                szOut += string.Format("Peak Width Durration    = {0}\n", Peak_Width_Durration);
                szOut += string.Format("Peak Width DeltaV       = {0}\n", Peak_Width_DeltaV);
                szOut += string.Format("Peak Width Near ZeroG   = {0}\n", Peak_Width_Near_ZeroG);
                szOut += string.Format("Button Press            = {0}\n", Button_Press);
                szOut += string.Format("Battery Voltage         = {0}\n", Battery_Voltage);

                szOut += string.Format("First Orientation       = {0}\n", First_Orientation.OrtString());
                szOut += string.Format("Orientation             = {0}\n", Orientation.OrtString());
                szOut += string.Format("Alerts                  = {0}\n", Alerts.AlertString());

                return szOut;
            }

            public void Serialize(Stream stream, DeviceConfig config)
            {
                // The writer is flushed but not disposed, so the caller's stream stays open and
                // positioned after this record for further writes.
                BinaryWriter bw = new BinaryWriter(stream);

                // Stream version 1. Deserialize also accepts version 0, which is parsed by
                // ParseDataRecord_v0.
                bw.Write((ushort)0x0001);
                // The record length depends on config.DataRecordBitSize. Reading the stream back
                // needs the same config, or the byte count will be wrong.
                bw.Write(CreateDataRecord(config));
                // valid and TimeStamp sit outside the packed record bytes. Deserialize assigns
                // them after the parser runs, so these stored values are the ones kept.
                bw.Write(this.valid);
                // ToBinary keeps both the ticks and the DateTime kind, and FromBinary restores
                // both on read.
                bw.Write(this.TimeStamp.ToBinary());

                bw.Flush();
            }
            public void Deserialize(Stream stream, DeviceConfig config)
            {
                // The reader is not disposed either, which leaves the stream open for the caller
                // to read any following records.
                BinaryReader br = new BinaryReader(stream);

                // BinaryWriter stores the ushort little-endian, so the bytes 01 00 read back as
                // version 1.
                int version = br.ReadUInt16();
                // The bit size is rounded up to whole bytes. For example, 300 bits gives 38 bytes.
                int n = (int)Math.Ceiling((double)config.DataRecordBitSize() / 8.0);

                switch (version)
                {
                    case 0x0000:
                        // Both layouts read the same number of bytes. Only the field decoding
                        // differs between versions.
                        ParseDataRecord_v0(config, br.ReadBytes(n), 0, 8);
                        break;
                    case 0x0001:
                        ParseDataRecord(config, br.ReadBytes(n), 0, 8);
                        break;
                    // Any version other than 0 or 1 throws before valid and TimeStamp are read, so
                    // those fields keep their earlier values.
                    default:
                        throw new ttrbase.TTR_Exception("Deserialize: Unsupported serial stream", ttrbase.TTR_Exception.ERR_UNSUPPORTED);
                }
                // These two fields follow the record bytes, so n must match what was written or
                // these reads will be misaligned.
                valid = br.ReadBoolean();
                // This must stay the last read. It consumes exactly the 8 bytes that Serialize
                // wrote, leaving the stream at the start of the next record.
                TimeStamp = DateTime.FromBinary(br.ReadInt64());
            }
        }
    }
}
