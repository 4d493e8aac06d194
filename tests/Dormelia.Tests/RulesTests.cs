using System;
using System.IO;
using System.Reflection;
using System.Text;
using Dormelia;
using Xunit;

namespace Dormelia.Tests
{
    // The library's rules that need no unit.
    public class RulesTests
    {
        static SensorDevice.DeviceConfig EventConfig()
        {
            var config = new SensorDevice.DeviceConfig();
            config.SetModeEnable(false, true, 0);
            config.Epoch = 2.5;
            config.Accel_Range = 2;
            config.Notes = "Mission ID Notes";
            config.ER_Set_Trigger_Start = SensorDevice.DeviceConfig.ER_Trigger_Start.Immediate;
            config.ER_Set_Trigger_Stop = SensorDevice.DeviceConfig.ER_Trigger_Stop.Button;
            return config;
        }

        [Fact]
        public void ConfigRoundTripsThroughTheVersion1Stream()
        {
            var config = EventConfig();
            var stream = new MemoryStream();
            config.Serialize(stream);
            stream.Position = 0;

            var back = new SensorDevice.DeviceConfig();
            back.Deserialize(stream);

            Assert.Equal(2 + 431 + 1, stream.Length);
            Assert.True(back.Event_Enable);
            Assert.False(back.Data_Enable);
            Assert.Equal(2.5, back.Epoch);
            Assert.Equal(2, back.Accel_Range);
            Assert.Equal(config.Event_Flash_Start_Page, back.Event_Flash_Start_Page);
            Assert.Equal("Mission ID Notes", back.Notes);
            Assert.Equal(SensorDevice.DeviceConfig.ER_Trigger_Start.Immediate, back.ER_Set_Trigger_Start);
            Assert.Equal(SensorDevice.DeviceConfig.ER_Trigger_Stop.Button, back.ER_Set_Trigger_Stop);
        }

        [Fact]
        public void ConfigReadsTheVersion0StreamAndRefusesOthers()
        {
            var block = new ttrbase.cmdmaker();
            block.add_bool_u8(true);     // Data_Enable
            block.add_bool_u8(false);    // Event_Enable
            block.add_u16(1000);         // Epoch, hundredths
            block.add_u8(3);             // Accel_Range
            block.add_u16(77);           // Data_Flash_Start_Page
            block.add_pad(0, 403 - 7);
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((ushort)0);
            w.Write(block.ToArrayCRC());
            w.Write(true);
            stream.Position = 0;

            var config = new SensorDevice.DeviceConfig();
            config.Deserialize(stream);

            Assert.True(config.valid);
            Assert.True(config.Data_Enable);
            Assert.Equal(10.0, config.Epoch);
            Assert.Equal(3, config.Accel_Range);
            Assert.Equal(77, config.Data_Flash_Start_Page);

            var bad = new MemoryStream(new byte[] { 2, 0 });
            Assert.Equal(12, Unit.Code(() => new SensorDevice.DeviceConfig().Deserialize(bad)));
        }

        [Fact]
        public void ConfigRefusesAnEpochOrRangeOutOfBounds()
        {
            var config = EventConfig();
            config.Epoch = 0;
            Assert.Equal(ttrbase.TTR_Exception.ERR_INVALIDPARAMETER, Unit.Code(() => config.CreateDeviceConfig()));
            config = EventConfig();
            config.Accel_Range = 4;
            Assert.Equal(ttrbase.TTR_Exception.ERR_INVALIDPARAMETER, Unit.Code(() => config.CreateDeviceConfig()));
        }

        [Fact]
        public void SetModeEnableSplitsTheFlashRing()
        {
            var config = new SensorDevice.DeviceConfig();
            config.SetModeEnable(true, true, 0.25);
            Assert.Equal(960, config.Data_Flash_Max_Pages);
            Assert.Equal(2880, config.Event_Flash_Max_Pages);
            Assert.Equal((config.Data_Flash_Start_Page + 960) % 3840, config.Event_Flash_Start_Page);

            config.SetModeEnable(true, true, 0);
            Assert.Equal(1, config.Data_Flash_Max_Pages);
            config.SetModeEnable(true, true, 1);
            Assert.Equal(3839, config.Data_Flash_Max_Pages);
            Assert.Equal(1, config.Event_Flash_Max_Pages);

            config.SetModeEnable(false, true, 0.5);
            Assert.Equal(0, config.Data_Flash_Max_Pages);
            Assert.Equal(0, config.Data_Flash_Start_Page);
            Assert.Equal(3840, config.Event_Flash_Max_Pages);

            config.SetModeEnable(false, false, 0.5);
            Assert.Equal(0, config.Event_Flash_Max_Pages);
            Assert.Equal(0, config.Event_Flash_Start_Page);
        }

        public static SensorDevice.DeviceCal Cal()
        {
            var cal = new SensorDevice.DeviceCal();
            cal.CalDate = new DateTime(2026, 6, 1, 8, 0, 0);
            for (int i = 0; i < 100; i++)
            {
                cal.OffsetX1[i] = 2048; cal.SlopeX1[i] = 1365;
                cal.OffsetZ1[i] = 2000; cal.SlopeZ1[i] = 1000;
                cal.OffsetZ3[i] = 2048; cal.SlopeZ3[i] = 512;
            }
            cal.OffsetZ1[45] = 2100;    // the entry for 25 degrees
            return cal;
        }

        [Fact]
        public void CalibrationBlockRoundTripsAndConvertsCounts()
        {
            byte[] block = Cal().CreateDeviceCal();
            Assert.Equal(4839, block.Length);

            var cal = new SensorDevice.DeviceCal();
            cal.ParseDeviceCal(block);
            Assert.True(cal.valid);
            Assert.Equal(new DateTime(2026, 6, 1, 8, 0, 0), cal.CalDate);

            // Range 2 selects table set 3; 25 degrees selects entry 45; X and Y slopes are negated.
            Assert.Equal(1.0, cal.CalibrateData(2560, 2, 25, SensorDevice.DeviceCal.DeviceAxis.Z));
            Assert.Equal(1.0, cal.CalibrateData(3100, 0, 25, SensorDevice.DeviceCal.DeviceAxis.Z));
            Assert.Equal(1.0, cal.CalibrateData(3000, 0, 24, SensorDevice.DeviceCal.DeviceAxis.Z));
            Assert.Equal(-1.0, cal.CalibrateData(2048 + 1365, 0, 25, SensorDevice.DeviceCal.DeviceAxis.X));
            Assert.Equal(2048 + 1365, cal.ReverseCalibrateData(-1.0, 0, 25, SensorDevice.DeviceCal.DeviceAxis.X));
            Assert.Equal(4095, cal.ReverseCalibrateData(-9.0, 0, 25, SensorDevice.DeviceCal.DeviceAxis.X));

            block[100] ^= 1;
            var broken = new SensorDevice.DeviceCal();
            broken.ParseDeviceCal(block);
            Assert.False(broken.valid);
        }

        [Fact]
        public void CalibrationTablesArePrintedUnderTheTemperatureTheLookupUses()
        {
            string text = Cal().ToString();
            Assert.Contains("25:2100 ", text);
            Assert.Contains("-20:2000 ", text);
        }

        [Fact]
        public void CalibrationStreamRefusesOtherVersions()
        {
            var stream = new MemoryStream();
            Cal().Serialize(stream);
            stream.Position = 0;
            var back = new SensorDevice.DeviceCal();
            back.Deserialize(stream);
            Assert.Equal(2100, back.OffsetZ1[45]);

            Assert.Equal(12, Unit.Code(() => back.Deserialize(new MemoryStream(new byte[] { 1, 0 }))));
        }

        [Fact]
        public void RawRecordPacksThreeCountsAndTheTrigger()
        {
            var rec = new SensorDevice.RawDataRecord();
            rec.XCount = 0xABC; rec.YCount = 0x123; rec.ZCount = 0xFED; rec.Trigger = true;
            byte[] data = rec.CreateDataRecord();
            Assert.Equal(new byte[] { 0xAB, 0xC1, 0x23, 0xFE, 0xD8 }, data);

            var back = new SensorDevice.RawDataRecord();
            back.ParseDataRecord(data, 0);
            Assert.Equal(0xABC, back.XCount);
            Assert.Equal(0x123, back.YCount);
            Assert.Equal(0xFED, back.ZCount);
            Assert.True(back.Trigger);
        }

        public static SensorDevice.DeviceConfig EpochConfig()
        {
            var config = new SensorDevice.DeviceConfig();
            config.SetModeEnable(true, false, 1);
            config.Measurement_Enable.XAxis_Max = true;
            config.Measurement_Enable.Temperature = true;
            config.Measurement_Enable.Button_Press = true;
            config.Alert_Enable.XAxis_Max = true;
            return config;
        }

        [Fact]
        public void EpochRecordHoldsOnlyTheEnabledFields()
        {
            var config = EpochConfig();
            Assert.Equal(12 + 1 + 13 + 1, config.DataRecordBitSize());

            var rec = new SensorDevice.EpochDataRecord();
            rec.X_Max = -1.25;
            rec.Alerts.XAxis_Max = true;
            rec.Temperature = -10.5;
            rec.Button_Press = true;
            rec.Y_Max = 3;  // not enabled, not stored
            byte[] data = rec.CreateDataRecord(config);
            Assert.Equal(4, data.Length);

            var back = new SensorDevice.EpochDataRecord();
            back.ParseDataRecord(config, data, 0, 8);
            Assert.Equal(-1.25, back.X_Max);
            Assert.True(back.Alerts.XAxis_Max);
            Assert.Equal(-10.5, back.Temperature);
            Assert.True(back.Button_Press);
            Assert.Equal(0, back.Y_Max);
        }

        [Fact]
        public void EpochPageRefusesMoreRecordsThanItsBitsHold()
        {
            var config = EpochConfig();
            var page = new ttrbase.cmdmaker();
            page.add_u16(0);
            page.add_u16((ushort)(2064 / 27 + 1));
            page.add_pad(0, 258);
            Assert.Equal(10, Unit.Code(() => new SensorDevice.EpochDataPage().ParseDataPage(config, page.ToArrayCRC(), 0)));
        }

        [Fact]
        public void IdentityRoundTripsAndRefusesOtherVersions()
        {
            var id = new sdcomm.DeviceIdentify();
            id.DeviceType = 2;
            id.DeviceRevision = 3;
            id.FirmwareVersion = new sdcomm.VersionInfo(1, 2, 3, 400);
            id.SerialNumber = "TTR9";
            var stream = new MemoryStream();
            id.Serialize(stream);
            stream.Position = 0;

            var back = new sdcomm.DeviceIdentify();
            back.Deserialize(stream);
            Assert.Equal("Dormelia GP2", back.DeviceTypeName());
            Assert.Equal(3, back.DeviceRevision);
            Assert.Equal("1.2.3.400", back.FirmwareVersion.VersionString());
            Assert.Equal("TTR9", back.SerialNumber);

            Assert.Equal(12, Unit.Code(() => back.Deserialize(new MemoryStream(new byte[] { 1, 0 }))));
        }

        [Fact]
        public void VersionsCompareFieldByFieldAndAThreePartOneIgnoresTheBuild()
        {
            var v1000 = new sdcomm.VersionInfo(1, 0, 0, 0);
            Assert.True(new sdcomm.VersionInfo(1, 0, 0, 1) > v1000);
            Assert.True(new sdcomm.VersionInfo(0, 9, 9, 9) < v1000);
            Assert.True(new sdcomm.VersionInfo(0, 5, 3, 9) < new sdcomm.VersionInfo(0, 5, 4, 0));
            Assert.True(new sdcomm.VersionInfo(1, 0, 0) == new sdcomm.VersionInfo(1, 0, 0, 7));
            Assert.False(new sdcomm.VersionInfo(1, 0, 0) < new sdcomm.VersionInfo(1, 0, 0, 7));
            Assert.True(v1000 >= new sdcomm.VersionInfo(1, 0, 0, 0));
        }

        [Fact]
        public void CmdmakerWritesBigEndianFixedWidthFieldsBehindTheirCrc()
        {
            Assert.Equal(0xBB3D, ttrbase.computecrc16(Encoding.ASCII.GetBytes("123456789"), 0));

            var m = new ttrbase.cmdmaker();
            m.add_u16(0x1234);
            m.add_string("abcdef", 4);
            m.add_string("x", 3);
            m.add_datetime(new DateTime(2026, 12, 14, 9, 5, 7), 20);
            byte[] data = m.ToArrayCRC();

            Assert.Equal(2 + 2 + 4 + 3 + 20, data.Length);
            Assert.Equal(ttrbase.computecrc16(data, 2), (ushort)(data[0] << 8 | data[1]));
            Assert.Equal(new byte[] { 0x12, 0x34, (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'x', 0, 0 }, data[2..11]);
            Assert.Equal("12/14/2026 09:05:07", Encoding.ASCII.GetString(data, 11, 19));
        }

        // A cut-off reply followed by a whole one: the whole one is returned on its own.
        [Fact]
        public void AFrameStartDropsTheBytesOfACutOffFrame()
        {
            var comm = new sdcomm();
            byte[] rx = (byte[])typeof(sdcomm).GetField("rxbuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(comm);
            byte[] bytes = { 0xF4, 0x01, 0x00, 0x02, 0xF4, 0x01, 0x00, 0x01, 0xAA, 0x00, 0xAC, 0xF2 };
            bytes.CopyTo(rx, 0);
            typeof(sdcomm).GetField("rxcount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(comm, bytes.Length);

            object[] args = { null };
            object status = typeof(sdcomm).GetMethod("ReceiveFrame", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(comm, args);

            Assert.Equal(0, status);
            Assert.Equal(new byte[] { 0x01, 0x00, 0x01, 0xAA }, (byte[])args[0]);
        }
    }
}
