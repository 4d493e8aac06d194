/*
 * Holds one calibration record for the sensor: a battery threshold, a temperature value, a date, a
 * calibration type, and twenty-four 100-entry tables. The tables are offset/slope pairs for the X,
 * Y and Z axes in each of four sets. The constructor allocates every table zeroed and stamps the
 * date with the current UTC time. Serialize and Deserialize wrap the binary form from
 * CreateDeviceCal and ParseDeviceCal with a version word and the valid flag. StoreData keeps a raw
 * copy of a received block and checks its leading checksum. ToString renders every table with
 * temperature labels.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;

namespace Dormelia
{
    /// <summary>
    /// TTR3 Device Cal Class
    /// </summary>    
    public partial class SensorDevice : sdcomm
    {        
        #region DeviceCal
        /// <summary>
        /// ttr3 Cal for calibration
        /// </summary>
        [Serializable]
        public partial class DeviceCal
        {
            /// <summary>
            /// Raw block last stored by StoreData, with its leading two-byte checksum; the
            /// constructor does not set it, so it stays null until StoreData runs.
            /// </summary>
            public byte[] Data;
            /// <summary>
            /// The constructor sets this false, and Deserialize reads it back from the stream.
            /// </summary>
            public bool valid;

            /// <summary>
            /// Device Temperature at time of cal.
            /// NOT USED
            /// </summary>
            public short Temperature; //-1000..+1000 scaled by *10	

            /// <summary>
            /// Low Battery threshold calibration
            /// </summary>
            public ushort LowBatThreshold; //mV battery calibration

            //X Axis Offset and Slope
            public short[] OffsetX1; //-5 to 5, scaled by 1000
            /// <summary>
            /// Each table has 100 entries. ToString labels entry i as i - TEMPERATURE_INDEX_OFFSET, so
            /// index 0 is -20 and index 99 is 79.
            /// </summary>
            public short[] SlopeX1;  //0.9 to 1.1, scaled by 10000
            /// <summary>
            /// Entries are fixed-point shorts: an offset of 1.234 is stored as 1234 and a slope of
            /// 1.0123 as 10123, per the scaling noted on each line.
            /// </summary>
            public short[] OffsetX2; //-5 to 5, scaled by 1000
            public short[] SlopeX2;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetX3; //-5 to 5, scaled by 1000
            public short[] SlopeX3;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetX4; //-5 to 5, scaled by 1000
            public short[] SlopeX4;  //0.9 to 1.1, scaled by 10000

            //Y Axis Offset and Slope
            public short[] OffsetY1; //-5 to 5, scaled by 1000
            public short[] SlopeY1;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetY2; //-5 to 5, scaled by 1000
            public short[] SlopeY2;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetY3; //-5 to 5, scaled by 1000
            public short[] SlopeY3;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetY4; //-5 to 5, scaled by 1000
            public short[] SlopeY4;  //0.9 to 1.1, scaled by 10000


            //Z Axis Offset and Slope
            public short[] OffsetZ1; //-5 to 5, scaled by 1000
            public short[] SlopeZ1;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetZ2; //-5 to 5, scaled by 1000
            public short[] SlopeZ2;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetZ3; //-5 to 5, scaled by 1000
            public short[] SlopeZ3;  //0.9 to 1.1, scaled by 10000
            public short[] OffsetZ4; //-5 to 5, scaled by 1000
            public short[] SlopeZ4;  //0.9 to 1.1, scaled by 10000


            /// <summary>
            /// Defaults to the construction time in UTC; ToString prints it as stored, with no
            /// time-zone conversion.
            /// </summary>
            public DateTime CalDate; //DateTime	
            /// <summary>
            /// Holds one of the CALTYPE_ constants; any other byte is kept and shown as Invalid by
            /// ToString.
            /// </summary>
            public byte CalType;

            /// <summary>CAL TYPE ROOM TEMP</summary>
            public const byte CALTYPE_ROOMTEMP = 0;

            /// <summary>Cal Type TEMP COMP</summary>
            public const byte CALTYPE_TEMPCOMP = 1; //full temperature calibration

            /// <summary>Table entry i holds the calibration for i - TEMPERATURE_INDEX_OFFSET degrees</summary>
            private const int TEMPERATURE_INDEX_OFFSET = 20;

            /// <summary>Constructor for cal class</summary>
            public DeviceCal()
            {
                // A new record starts invalid, with scalar values zero and the type set to room
                // temperature.
                this.valid = false;
                this.Temperature = 0;
                this.LowBatThreshold = 0;
                // All twenty-four tables must stay at length 100. ToString reads exactly 100
                // entries of each and throws IndexOutOfRangeException if a caller swaps in a
                // shorter array.
                this.OffsetX1 = new short[100];
                this.SlopeX1 = new short[100];
                this.OffsetY1 = new short[100];
                this.SlopeY1 = new short[100];
                this.OffsetZ1 = new short[100];
                this.SlopeZ1 = new short[100];
                this.OffsetX2 = new short[100];
                this.SlopeX2 = new short[100];
                this.OffsetY2 = new short[100];
                this.SlopeY2 = new short[100];
                this.OffsetZ2 = new short[100];
                this.SlopeZ2 = new short[100];
                this.OffsetX3 = new short[100];
                this.SlopeX3 = new short[100];
                this.OffsetY3 = new short[100];
                this.SlopeY3 = new short[100];
                this.OffsetZ3 = new short[100];
                this.SlopeZ3 = new short[100];
                this.OffsetX4 = new short[100];
                this.SlopeX4 = new short[100];
                this.OffsetY4 = new short[100];
                this.SlopeY4 = new short[100];
                this.OffsetZ4 = new short[100];
                this.SlopeZ4 = new short[100];
                this.CalDate = DateTime.UtcNow;
                this.CalType = CALTYPE_ROOMTEMP;

                for (int i = 0; i < 100; i++)
                {
                    this.OffsetX1[i] = 0;
                    this.SlopeX1[i] = 0;
                    this.OffsetY1[i] = 0;
                    this.SlopeY1[i] = 0;
                    this.OffsetZ1[i] = 0;
                    this.SlopeZ1[i] = 0;
                    this.OffsetX2[i] = 0;
                    this.SlopeX2[i] = 0;
                    this.OffsetY2[i] = 0;
                    this.SlopeY2[i] = 0;
                    this.OffsetZ2[i] = 0;
                    this.SlopeZ2[i] = 0;
                    this.OffsetX3[i] = 0;
                    this.SlopeX3[i] = 0;
                    this.OffsetY3[i] = 0;
                    this.SlopeY3[i] = 0;
                    this.OffsetZ3[i] = 0;
                    this.SlopeZ3[i] = 0;
                    this.OffsetX4[i] = 0;
                    this.SlopeX4[i] = 0;
                    this.OffsetY4[i] = 0;
                    this.SlopeY4[i] = 0;
                    this.OffsetZ4[i] = 0;
                    this.SlopeZ4[i] = 0;
                }
            }


            /// <summary>
            /// Maps CalType to display text for ToString; values other than 0 and 1 give Invalid
            /// rather than an exception.
            /// </summary>
            string CalTypeString()
            {
                switch (this.CalType)
                {
                    case (CALTYPE_ROOMTEMP): return "Room Temperature Only";
                    case (CALTYPE_TEMPCOMP): return "Full Tempurature Compensation";
                    default: return "Invalid";
                }
            }

            /// <summary>
            /// Overloaded ToString method
            /// </summary>
            /// <returns>String representation of class contents</returns>
            public override string ToString()
            {
                // Builds the text by repeated concatenation: five header lines, then each of the
                // 24 tables as one line of 100 label:value pairs. The tables run OffsetX1,
                // SlopeX1, OffsetY1, SlopeY1, OffsetZ1, SlopeZ1, and the same again for sets 2 to
                // 4.
                string s = "";
                s += string.Format("valid           = {0}\n", this.valid);
                s += string.Format("Temperature     = {0}\n", this.Temperature);
                s += string.Format("LowBatThreshold = {0}\n", this.LowBatThreshold);
                // In a custom format string '/' and ':' stand for the current culture's date and
                // time separators, so the printed date can differ between cultures.
                s += string.Format("CalDate         = {0}\n", this.CalDate.ToString("MM/dd/yyyy HH:mm:ss"));
                s += string.Format("CalType         = {0} - {1}\n", this.CalType, this.CalTypeString());
                s += string.Format("OffsetX1:\n");
                // The label printed is i - TEMPERATURE_INDEX_OFFSET, the temperature key GetSlopeOffset
                // looks the entry up by, not the array index.
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetX1[i]);
                // The newline before each later header also ends the previous table's line of
                // pairs.
                s += string.Format("\nSlopeX1:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeX1[i]);
                s += string.Format("\nOffsetY1:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetY1[i]);
                s += string.Format("\nSlopeY1:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeY1[i]);
                s += string.Format("\nOffsetZ1:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetZ1[i]);
                s += string.Format("\nSlopeZ1:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeZ1[i]);
                s += string.Format("\nOffsetX2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetX2[i]);
                s += string.Format("\nSlopeX2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeX2[i]);
                s += string.Format("\nOffsetY2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetY2[i]);
                s += string.Format("\nSlopeY2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeY2[i]);
                s += string.Format("\nOffsetZ2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetZ2[i]);
                s += string.Format("\nSlopeZ2:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeZ2[i]);
                s += string.Format("\nOffsetX3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetX3[i]);
                s += string.Format("\nSlopeX3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeX3[i]);
                s += string.Format("\nOffsetY3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetY3[i]);
                s += string.Format("\nSlopeY3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeY3[i]);
                s += string.Format("\nOffsetZ3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetZ3[i]);
                s += string.Format("\nSlopeZ3:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeZ3[i]);
                s += string.Format("\nOffsetX4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetX4[i]);
                s += string.Format("\nSlopeX4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeX4[i]);
                s += string.Format("\nOffsetY4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetY4[i]);
                s += string.Format("\nSlopeY4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeY4[i]);
                s += string.Format("\nOffsetZ4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.OffsetZ4[i]);
                s += string.Format("\nSlopeZ4:\n");
                for (int i = 0; i < 100; i++) s += string.Format("{0}:{1} ", i - TEMPERATURE_INDEX_OFFSET, this.SlopeZ4[i]);
                s += string.Format("\n");
                return s;
            }



            /// <summary>
            /// Serialize the object for storage or transferal
            /// </summary>
            public void Serialize(Stream stream)
            {
                // The writer is not disposed, so the caller keeps ownership of the stream and it
                // stays open after the call.
                BinaryWriter bw = new BinaryWriter(stream);
                // Layout is a UInt16 version 0 written little-endian, then the CreateDeviceCal
                // bytes with no length prefix, then valid as one byte.
                bw.Write((UInt16)0);   //version
                bw.Write(this.CreateDeviceCal());
                bw.Write(this.valid);
                bw.Flush();
            }

            /// <summary>
            /// DeSerialize the object for storage or transferal
            /// </summary>
            public void Deserialize(Stream stream)
            {
                BinaryReader br = new BinaryReader(stream);
                // Any version other than 0 is rejected right after the version word, before the
                // calibration bytes are read.
                int version = br.ReadUInt16();  //version
                if (version != 0)
                    throw new ttrbase.TTR_Exception("Deserialize: Unsupported serial stream", ttrbase.TTR_Exception.ERR_UNSUPPORTED);
                // Exactly 4839 bytes are taken because no length was written, so a round trip
                // needs CreateDeviceCal to produce that many bytes. ReadBytes returns a shorter
                // array if the stream ends early, and ReadBoolean then throws
                // EndOfStreamException.
                this.ParseDeviceCal(br.ReadBytes(4839));
                this.valid = br.ReadBoolean();
            }



            /// <summary>
            /// Stores the cal binary block, and generates cal class members
            /// </summary>            
            public bool StoreData(byte[] data, int idx, int count)
            {
                // Requires idx + count <= data.Length; for example, a 500-byte buffer with idx 60
                // accepts count up to 440.
                if (data.Length - idx - count < 0)
                    throw new ttrbase.TTR_Exception("StoreData: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                //Store a copy of the data               
                this.Data = new byte[count];
                // The copy is made before the checksum test, so Data holds the latest block
                // whether or not the checksum matches.
                Array.Copy(data, idx, this.Data, 0, count);
                // The first two bytes hold the expected checksum of the rest: computecrc16 runs
                // over bytes 2 to count-1, and the result is compared with the U16 at offset 0.
                // With count 100 the checksum covers 98 bytes. The outcome is returned, not
                // stored, so the caller decides what to do on a mismatch.
                return ttrbase.computecrc16(this.Data, 2, count - 2) == ttrbase.ExtractU16(this.Data, 0);
            }
        }

        #endregion
    }
}
