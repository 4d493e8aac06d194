/*
 * Decodes one raw flash page into at most 50 records, each holding three 12-bit axis counts. This
 * happens after the base class has checked the page CRC and read PageNumber and Count. Every
 * record receives the page's time offset and temperature, which later drive calibration.
 */
using System;
using System.Collections.Generic;

namespace Dormelia
{
    public partial class SensorDevice
    {
        public class RawDataPage : DataPage
        {
            public double Temperature = 0.0f;
            public uint TimeOffset = 0;
            // Contains the Raw Records
            public List<RawDataRecord> DataRecords = new List<RawDataRecord>();

            public override string ToString()
            {
                string szOut = "";

                int cnt = 1;

                szOut += base.ToString();
                szOut += string.Format("Temperature = {0}\n", Temperature);
                szOut += string.Format("TimeOffset  = {0}\n", TimeOffset);

                foreach (var rec in DataRecords)
                {
                    szOut += string.Format("Data Record({0}):\n", cnt++);
                    szOut += rec.ToString();
                }

                return szOut;
            }

            public override bool ParseDataPage(DeviceConfig config, byte[] data, int idx)
            {
                // Records are cleared first, so a page that fails its CRC ends with an empty list.
                this.DataRecords.Clear();
                if (base.ParseDataPage(config, data, idx))
                {
                    // The time offset is the 32-bit value at byte 6 times 100, plus byte 10. For
                    // example, 1234 in bytes 6–9 and 56 in byte 10 give 123456.
                    TimeOffset = ttrbase.ExtractU32(Data, 6);
                    TimeOffset *= 100; // Covert to ms
                    TimeOffset += Data[10]; //This byte is the 1/100th ms offset

                    Temperature = ConvertTemperature(ttrbase.ExtractS16(Data, 11));

                    //Range check - only 50 samples to a page
                    if (Count > 50) throw new ttrbase.TTR_Exception("ParseDataPage: Invalid data page size", ttrbase.TTR_Exception.ERR_DATACORRUPT);

                    //parse records
                    RawDataRecord rec;
                    // Records are 5 bytes each starting at byte 13, so the 50th spans bytes
                    // 258–262, inside the 264-byte page. X, Y and Z stay 0 here; only the counts
                    // are decoded.
                    for (int i = 0; i < Count; i++)
                    {
                        rec = new RawDataRecord();
                        rec.TimeOffset = this.TimeOffset;
                        rec.Temperature = this.Temperature;
                        rec.ParseDataRecord(Data, (i*5) + 13);
                        DataRecords.Add(rec);
                    }

                    valid = true;
                }

                return valid;
            }
        }
    }
}
