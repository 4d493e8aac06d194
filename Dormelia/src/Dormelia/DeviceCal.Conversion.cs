/*
 * Converts a device calibration block between its byte form and 24 tables of signed 16-bit offsets
 * and slopes, then uses those tables to turn raw sensor counts into g-values and back. The tables
 * form four sets, one per accelerometer range. Each set has an offset table and a slope table per
 * axis, indexed by whole-degree temperature. CreateDeviceCal and ParseDeviceCal must walk the
 * tables in the same order, because the parser reads at fixed byte offsets. CalibrateData and
 * ReverseCalibrateData both go through GetSlopeOffset, which picks the set by range and the entry
 * by temperature, and flips the sign of the X and Y slopes.
 */
using System;

namespace Dormelia
{
    public partial class SensorDevice
    {
        /// <summary>
        /// This is the device calibration data for a single temperature.  It allows
        /// calibration data counts to g-values
        /// </summary>
        public partial class DeviceCal
        {
            /// <summary>
            /// Create a byte array of calibration data that is to be sent to the device
            /// This function will also add a CRC to the cal data
            /// </summary>
            /// <returns></returns>
            public byte[] CreateDeviceCal()
            {
                // Fields are written in exactly the order ParseDeviceCal reads them: temperature,
                // low-battery threshold, then the 100-value offset and slope tables for X, Y and Z
                // of set 1, then sets 2, 3 and 4, then a 32-byte calibration date and one type
                // byte. Reordering any line here shifts every later offset in the parser.
                var m = new ttrbase.cmdmaker();

                m.add_s16(Temperature);

                m.add_u16(LowBatThreshold);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetX1[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeX1[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetY1[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeY1[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetZ1[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeZ1[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetX2[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeX2[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetY2[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeY2[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetZ2[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeZ2[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetX3[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeX3[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetY3[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeY3[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetZ3[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeZ3[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetX4[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeX4[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetY4[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeY4[i]);

                for (int i = 0; i < 100; i++) m.add_s16(OffsetZ4[i]);
                for (int i = 0; i < 100; i++) m.add_s16(SlopeZ4[i]);

                // The width of 32 matches the 32 bytes that ParseDeviceCal passes to
                // ExtractDateTime.
                m.add_datetime(CalDate, 32);
                
                m.add_u8(CalType);
                
                return m.ToArrayCRC();
            }
            public void ParseDeviceCal(byte[] data)
            {
                ParseDeviceCal(data, 0);
            }

            /// <summary>
            /// Parse the device calibration data from the device
            /// </summary>
            /// <param name="pdata"></param>
            /// <param name="idx"></param>
            public void ParseDeviceCal(byte[] pdata, int idx)
            {
                // Reading starts at 2, so the first two bytes of the stored block are skipped
                // before the temperature field.
                var items = 2;

                // The 4839 bytes are the whole block: 2 leading bytes + 2 temperature + 2
                // threshold + 24 tables × 100 entries × 2 bytes (4800) + 32 date bytes + 1 type
                // byte. If StoreData returns false, nothing is parsed and valid keeps whatever
                // value it had.
                if (StoreData(pdata, idx, 4839))
                {
                    Temperature = ttrbase.ExtractS16(Data, items); items += 2;

                    LowBatThreshold = ttrbase.ExtractU16(Data, items); items += 2;

                    // Each table takes 200 bytes, so table k starts at items + 200·k, and entry i
                    // of every table is read in the same pass at i·2 within its table. With items
                    // at 6, OffsetX1[0] comes from byte 6 and SlopeX1[0] from byte 206.
                    for (int i = 0; i < 100; i++)
                    {
                        OffsetX1[i] = ttrbase.ExtractS16(Data, items + (i * 2));
                        SlopeX1[i] = ttrbase.ExtractS16(Data, items + 200 + (i * 2));

                        OffsetY1[i] = ttrbase.ExtractS16(Data, items + 400 + (i * 2));
                        SlopeY1[i] = ttrbase.ExtractS16(Data, items + 600 + (i * 2));

                        OffsetZ1[i] = ttrbase.ExtractS16(Data, items + 800 + (i * 2));
                        SlopeZ1[i] = ttrbase.ExtractS16(Data, items + 1000 + (i * 2));

                        OffsetX2[i] = ttrbase.ExtractS16(Data, items + 1200 + (i * 2));
                        SlopeX2[i] = ttrbase.ExtractS16(Data, items + 1400 + (i * 2));

                        OffsetY2[i] = ttrbase.ExtractS16(Data, items + 1600 + (i * 2));
                        SlopeY2[i] = ttrbase.ExtractS16(Data, items + 1800 + (i * 2));

                        OffsetZ2[i] = ttrbase.ExtractS16(Data, items + 2000 + (i * 2));
                        SlopeZ2[i] = ttrbase.ExtractS16(Data, items + 2200 + (i * 2));

                        OffsetX3[i] = ttrbase.ExtractS16(Data, items + 2400 + (i * 2));
                        SlopeX3[i] = ttrbase.ExtractS16(Data, items + 2600 + (i * 2));

                        OffsetY3[i] = ttrbase.ExtractS16(Data, items + 2800 + (i * 2));
                        SlopeY3[i] = ttrbase.ExtractS16(Data, items + 3000 + (i * 2));

                        OffsetZ3[i] = ttrbase.ExtractS16(Data, items + 3200 + (i * 2));
                        SlopeZ3[i] = ttrbase.ExtractS16(Data, items + 3400 + (i * 2));

                        OffsetX4[i] = ttrbase.ExtractS16(Data, items + 3600 + (i * 2));
                        SlopeX4[i] = ttrbase.ExtractS16(Data, items + 3800 + (i * 2));

                        OffsetY4[i] = ttrbase.ExtractS16(Data, items + 4000 + (i * 2));
                        SlopeY4[i] = ttrbase.ExtractS16(Data, items + 4200 + (i * 2));

                        OffsetZ4[i] = ttrbase.ExtractS16(Data, items + 4400 + (i * 2));
                        SlopeZ4[i] = ttrbase.ExtractS16(Data, items + 4600 + (i * 2));
                    }
                    // The loop reads at fixed offsets without moving items, so the 4800 table
                    // bytes are skipped here in one step. This leaves items at 4806 for the date.
                    items += 4800;

                    // A date that fails to decode marks the block invalid. The temperature,
                    // threshold and tables filled above still keep their new values.
                    if (!ttrbase.ExtractDateTime(Data, items, 32, out CalDate)) valid = false;
                    else
                    {
                        items += 32;
                        CalType = ttrbase.ExtractU8(Data, items);
                        items++;

                        valid = true;
                    }
                }
            }

            /// <summary>
            /// Calibrate with the data with the required prarmaters
            /// </summary>
            /// <param name="Counts"></param>
            /// <param name="AccelRange"></param>
            /// <param name="Temperature"></param>
            /// <param name="Axis"></param>
            /// <returns></returns>
            public double CalibrateData(ushort Counts, int AccelRange, double Temperature, DeviceAxis Axis)
            {
                //  The two calibration linear coefficients
                double Offset;
                double Slope;

                GetSlopeOffset(AccelRange, Temperature, Axis, out Slope, out Offset);

                // Counts become g by g = (Counts − Offset) / Slope. For example, Counts 2248 with
                // Offset 2048 and a table slope of 100 gives 2.0 on Z. On X or Y it gives −2.0,
                // because GetSlopeOffset negates those slopes. A slope of 0 yields an infinite or
                // NaN result rather than an exception.
                return ((Counts - Offset) / Slope);
            }
            /// <summary>
            /// Inverse of CalibrateData: counts = round(g × Slope + Offset), clamped to 0..4095 so
            /// the result fits a 12-bit count and the cast to ushort stays in range. With Offset
            /// 2048 and the X slope negated to −100, g = 2.0 gives 1848, while g = 30 gives −952
            /// and is clamped to 0. Math.Round sends midpoints to the even neighbour.
            /// </summary>
            public ushort ReverseCalibrateData(double gvalue, int AccelRange, double Temperature, DeviceAxis Axis)
            {
                //  The two calibration linear coefficients
                double Offset;
                double Slope;

                GetSlopeOffset(AccelRange, Temperature, Axis, out Slope, out Offset);

                double ret = Math.Round(gvalue * Slope + Offset);
                if (ret < 0) ret = 0;
                if (ret > 4095) ret = 4095;

                return (ushort)ret;
            }

            /// <summary>
            /// Picks one slope and offset for a range, temperature and axis. AccelRange 1 uses set
            /// 2, 2 uses set 3 and 3 uses set 4; any other value, including 0 or a negative, uses
            /// set 1. An axis other than X, Y or Z keeps the defaults of slope 1.0 and offset 0.
            /// </summary>
            public void GetSlopeOffset(int AccelRange, double Temperature, DeviceAxis Axis, out double Slope, out double Offset)
            {
                // Temperatures are rounded to whole degrees and shifted by TEMPERATURE_INDEX_OFFSET
                // to index the 100-entry tables. Out-of-range values clamp to the first or last
                // entry.
                int Temp = (int)Math.Round(Temperature);

                Offset = 0;
                Slope = 1.0;

                // Math.Round above sends midpoints to even, so 23.5 and 24.5 both become 24 before
                // this shift is added.
                Temp += TEMPERATURE_INDEX_OFFSET;
                if (Temp < 0) Temp = 0;
                // The upper bound comes from OffsetX1 alone, yet it is used to index every one of
                // the 24 tables.
                if (Temp > (OffsetX1.Length - 1)) Temp = OffsetX1.Length - 1;
                switch (AccelRange)
                {
                    case 1:
                        switch (Axis)
                        {
                            case DeviceAxis.X:
                                Slope = SlopeX2[Temp];
                                Offset = OffsetX2[Temp];
                                break;
                            case DeviceAxis.Y:
                                Slope = SlopeY2[Temp];
                                Offset = OffsetY2[Temp];
                                break;
                            case DeviceAxis.Z:
                                Slope = SlopeZ2[Temp];
                                Offset = OffsetZ2[Temp];
                                break;
                        }
                        break;
                    case 2:
                        switch (Axis)
                        {
                            case DeviceAxis.X:
                                Slope = SlopeX3[Temp];
                                Offset = OffsetX3[Temp];
                                break;
                            case DeviceAxis.Y:
                                Slope = SlopeY3[Temp];
                                Offset = OffsetY3[Temp];
                                break;
                            case DeviceAxis.Z:
                                Slope = SlopeZ3[Temp];
                                Offset = OffsetZ3[Temp];
                                break;
                        }
                        break;
                    case 3:
                        switch (Axis)
                        {
                            case DeviceAxis.X:
                                Slope = SlopeX4[Temp];
                                Offset = OffsetX4[Temp];
                                break;
                            case DeviceAxis.Y:
                                Slope = SlopeY4[Temp];
                                Offset = OffsetY4[Temp];
                                break;
                            case DeviceAxis.Z:
                                Slope = SlopeZ4[Temp];
                                Offset = OffsetZ4[Temp];
                                break;
                        }
                        break;
                    default:
                        switch (Axis)
                        {
                            case DeviceAxis.X:
                                Slope = SlopeX1[Temp];
                                Offset = OffsetX1[Temp];
                                break;
                            case DeviceAxis.Y:
                                Slope = SlopeY1[Temp];
                                Offset = OffsetY1[Temp];
                                break;
                            case DeviceAxis.Z:
                                Slope = SlopeZ1[Temp];
                                Offset = OffsetZ1[Temp];
                                break;
                        }
                        break;
                }

                // This inverts the oriation of the sensors per spec
                switch (Axis)
                {
                    // Only X and Y are negated; Z keeps the table sign. Both conversion directions
                    // use this result, so a count turned into g and back gives the same count
                    // apart from rounding and clamping.
                    case DeviceAxis.X:
                        Slope *= -1;
                        break;
                    case DeviceAxis.Y:
                        Slope *= -1;
                        break;
                }

            }
            /// <summary>
            /// Selects which per-set table GetSlopeOffset reads and whether the slope is negated.
            /// </summary>
            public enum DeviceAxis { X, Y, Z};
        }
    }
}
