/*
 * Tests connecting to, identifying and storing data on the one attached unit through SensorDevice,
 * mostly by writing a value, reading it back and comparing. Where a test changes the calibration,
 * caps, info, password or FRAM contents, it saves or reads the old value first and writes it back
 * in a finally block. Several tests change a single byte in FRAM or flash and check that the
 * matching CRC or validity flag then fails. Errors are checked by their TTR_Exception code through
 * Unit.Code. The last test runs the nac1 program and checks what it prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dormelia;
using Xunit;

namespace Dormelia.Tests
{
    // Finding, identifying and keeping the records of the stand-in unit (stubs/ftd2xx).
    public class UnitTests
    {
        const int NotConnected = ttrbase.TTR_Exception.ERR_NOTCONNECTED;

        [Fact]
        public void ListsAndConnectsTheAttachedUnit()
        {
            // ListDevices works before Connect. The unit shows as not open until some SensorDevice
            // connects, as the fresh instance after Connect shows.
            var dev = new SensorDevice();
            List<ttrbase.TTRDevice> list = dev.ListDevices();
            Assert.Single(list);
            Assert.Equal(ttrbase.TTRDevice.DeviceType_GP1, list[0].DevID);
            Assert.False(list[0].Open);
            string serial = list[0].SerialNumber;

            dev.Connect();
            Assert.True(dev.Connected);
            Assert.Equal(serial, dev.ConnectedDevice.SerialNumber);
            Assert.True(new SensorDevice().ListDevices()[0].Open);
            dev.Disconnect();
            Assert.False(dev.Connected);

            // Each Connect overload reaches the same unit: by type and serial, by the listed
            // record, and by type and serial with an empty password.
            dev.Connect(ttrbase.TTRDevice.DeviceType_GP1, serial);
            dev.Disconnect();
            dev.Connect(list[0]);
            dev.Disconnect();
            dev.Connect(ttrbase.TTRDevice.DeviceType_GP1, serial, "");
            Assert.True(dev.Connected);
            dev.Disconnect();
        }

        [Fact]
        public void ConnectRefusesAMissingUnitAndCallsNeedAConnection()
        {
            var dev = new SensorDevice();
            // A wrong serial, or the right serial with the wrong device type, gives
            // ERR_DEVICENOTFOUND. A hand-built record for no real unit gets as far as the driver
            // and fails there with ERR_D2XX.
            Assert.Equal(ttrbase.TTR_Exception.ERR_DEVICENOTFOUND, Unit.Code(() => dev.Connect(ttrbase.TTRDevice.DeviceType_GP1, "NOSUCH")));
            Assert.Equal(ttrbase.TTR_Exception.ERR_DEVICENOTFOUND, Unit.Code(() => dev.Connect(ttrbase.TTRDevice.DeviceType_GP2, dev.ListDevices()[0].SerialNumber)));
            var absent = new ttrbase.TTRDevice("X", "", ttrbase.TTRDevice.DeviceType_GP1, 0, false, 3);
            Assert.Equal(ttrbase.TTR_Exception.ERR_D2XX, Unit.Code(() => dev.Connect(absent)));
            Assert.False(dev.Connected);

            // Without a connection each of these calls fails with ERR_NOTCONNECTED.
            Assert.Equal(NotConnected, Unit.Code(() => dev.Identify()));
            Assert.Equal(NotConnected, Unit.Code(() => dev.GetDeviceConfig()));
            Assert.Equal(NotConnected, Unit.Code(() => dev.Ping()));
            Assert.Equal(NotConnected, Unit.Code(() => dev.GetUASize()));
            Assert.Equal(NotConnected, Unit.Code(() => dev.GetTemperature()));
        }

        [Fact]
        public void IdentifiesAndTalksToTheUnit()
        {
            // The overloads that take a listed device read it without connecting this instance,
            // which stays disconnected.
            var other = new SensorDevice();
            ttrbase.TTRDevice listed = other.ListDevices()[0];
            Assert.Equal("1.0.0.0", other.Identify(listed).FirmwareVersion.VersionString());
            Assert.Equal("1.0.0.0", other.GetFirmwareVersion(listed).VersionString());
            Assert.False(other.Connected);

            var dev = Unit.Connect();
            try
            {
                sdcomm.DeviceIdentify id = dev.Identify();
                Assert.Equal(1, id.DeviceType);
                Assert.Equal(listed.SerialNumber, id.SerialNumber);
                // Repeated Identify calls return the same object, whether called directly or for
                // the connected device.
                Assert.Same(id, dev.Identify());
                Assert.Same(id, dev.Identify(dev.ConnectedDevice));
                Assert.True(dev.GetFirmwareVersion() == new sdcomm.VersionInfo(1, 0, 0, 0));

                int major, minor;
                dev.Protocol(out major, out minor);
                Assert.Equal(1, major);
                dev.Ping();
                // The payload holds 0x00, 0xFF and values equal to the start and end bytes of the
                // hand-built frame in the next test.
                dev.Ping(new byte[] { 0x00, 0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xFF, 0x42 });
                dev.Annonunce();
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void AFrameWithABadSumGetsNoReplyAndTheResendRecovers()
        {
            var dev = Unit.Connect();
            try
            {
                // Sent first, so that the resend after the bad frame repeats this ping and its
                // 0x55 echo.
                dev.Ping(new byte[] { 0x55 });
                // A ping frame whose sum is wrong: the unit drops it, the library waits out its read
                // timeout and resends its last frame, the good ping, whose echo then arrives.
                dev.TransmittData(new byte[] { 0xF1, 0x01, 0x00, 0x00, 0x00, 0x07, 0xF2 });
                // The empty array is replaced through the ref argument. The reply holds the echoed
                // 0x55 after three leading bytes.
                byte[] reply = new byte[0];
                dev.ReceiveResponse(ref reply);
                Assert.Equal(new byte[] { 0x01, 0x00, 0x01, 0x55 }, reply);
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void KeepsTheConfigurationWithAndWithoutTheCache()
        {
            var dev = Unit.Connect();
            try
            {
                var config = RulesTests.EpochConfig();
                config.Notes = "stored on the unit";
                dev.SetDeviceConfig(config);
                // With the cache on, GetDeviceConfig returns what was just set.
                SensorDevice.DeviceConfig cached = dev.GetDeviceConfig();
                Assert.True(cached.valid);
                Assert.Equal("stored on the unit", cached.Notes);

                // With the cache off the config comes from the unit as a new object, and the notes
                // and start page written above survive the round trip.
                dev.CacheEnabled = false;
                SensorDevice.DeviceConfig read = dev.GetDeviceConfig();
                Assert.NotSame(config, read);
                Assert.True(read.valid);
                Assert.Equal("stored on the unit", read.Notes);
                Assert.Equal(config.Data_Flash_Start_Page, read.Data_Flash_Start_Page);
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void KeepsCapsInfoAndCalibration()
        {
            var dev = Unit.Connect();
            // The cache goes off before the originals are read, so the saved copies come from the
            // unit and the finally block writes back real values.
            dev.CacheEnabled = false;
            SensorDevice.DeviceCaps caps = dev.GetDeviceCaps();
            SensorDevice.DeviceInfo info = dev.GetDeviceInfo();
            SensorDevice.DeviceCal cal = dev.GetDeviceCal();
            try
            {
                Assert.True(caps.valid);
                Assert.Equal(100, caps.SampleRate);
                // Ranges 0 to 3 map to these labels. The caps written below with Accelerometer 1
                // change the fourth label to 10.
                Assert.Equal(new List<string> { "1.5", "2", "4", "6" }, caps.AccelRanges());
                Assert.True(info.valid);
                Assert.Equal(dev.ConnectedDevice.SerialNumber, info.SerialNumber);
                Assert.True(cal.valid);
                // 2048 + 1365 counts on Z at 25 degrees calibrate to exactly 1.0 g.
                Assert.Equal(1.0, cal.CalibrateData((ushort)(2048 + 1365), 0, 25, SensorDevice.DeviceCal.DeviceAxis.Z));

                var newCaps = new SensorDevice.DeviceCaps { Accelerometer = 1, FlashDevice = 1, SampleRate = 50 };
                dev.SetDeviceCaps(newCaps);
                Assert.Equal(50, dev.GetDeviceCaps().SampleRate);
                Assert.Equal("10", dev.GetDeviceCaps().AccelRanges()[3]);

                var newInfo = new SensorDevice.DeviceInfo { SerialNumber = "S2", DateOfManufacture = "today", DeviceRev = 4, DeviceType = 2 };
                dev.SetDeviceInfo(newInfo);
                Assert.Equal(2, dev.GetDeviceInfo().DeviceType);
                Assert.Equal("S2", dev.GetDeviceInfo().SerialNumber);

                dev.SetDeviceCal(RulesTests.Cal());
                Assert.Equal(2100, dev.GetDeviceCal().OffsetZ1[45]);
                Assert.True(dev.GetDeviceCal().valid);

                SensorDevice.DeviceCRC crc = dev.CheckCRC();
                Assert.True(crc.cal_crc && crc.devinfo_crc && crc.devinfo2_crc && crc.devcaps_crc && crc.devcaps2_crc);
                // The byte at 0x180A lies inside the device-info record: its CRC then fails and
                // GetDeviceInfo reports invalid. SetDeviceInfo in the finally block writes the
                // record again.
                dev.Fram_Write(0x1800 + 10, new byte[] { 0x7F });
                Assert.False(dev.CheckCRC().devinfo_crc);
                Assert.False(dev.GetDeviceInfo().valid);
            }
            finally
            {
                dev.SetDeviceCaps(caps);
                dev.SetDeviceInfo(info);
                dev.SetDeviceCal(cal);
                dev.Disconnect();
            }
        }

        [Fact]
        public void APasswordLocksTheUnit()
        {
            var dev = Unit.Connect();
            ttrbase.TTRDevice device = dev.ListDevices()[0];
            Assert.False(dev.LockDevice());     // no password enabled: locking does nothing
            dev.SetDevicePassword(new SensorDevice.DevicePassword { enabled = true, password = "secret" });
            try
            {
                Assert.True(dev.GetDevicePassword().enabled);
                Assert.Equal("secret", dev.GetDevicePassword().password);

                Assert.True(dev.LockDevice());
                Assert.True(dev.GetLockStatus());
                Assert.Equal(ttrbase.TTR_Exception.ERR_LOCKED, Unit.Code(() => dev.GetTemperature()));
                // A wrong password leaves the unit locked, while the right one unlocks it.
                Assert.False(dev.UnlockDevice("wrong"));
                Assert.True(dev.UnlockDevice("secret"));
                Assert.False(dev.GetLockStatus());
                dev.Disconnect();

                // The lock outlasts the disconnect. A fresh instance sees the unit locked, and
                // Connect with a wrong password throws ERR_LOCKED and leaves no connection.
                Assert.True(new SensorDevice().IsDeviceLocked(device));
                Assert.Equal(ttrbase.TTR_Exception.ERR_LOCKED, Unit.Code(() => dev.Connect(device, "wrong")));
                Assert.False(dev.Connected);
                dev.Connect(device, "secret");
                Assert.False(dev.IsDeviceLocked(dev.ConnectedDevice));
            }
            finally
            {
                // A failed step may have left the instance disconnected, so it reconnects with the
                // password before clearing it. Otherwise the unit would stay locked for later
                // tests.
                if (!dev.Connected) dev.Connect(device, "secret");
                dev.SetDevicePassword(new SensorDevice.DevicePassword { enabled = false, password = "" });
                dev.Disconnect();
            }
        }

        [Fact]
        public void KeepsTheScratchPad()
        {
            var dev = Unit.Connect();
            try
            {
                dev.SetScratchPad("field notes");
                Assert.Equal("field notes", dev.GetScratchPadString());
                dev.SetScratchPad(new byte[] { 1, 2, 3 });
                // The scratch pad reads back as 1022 bytes, and writing three leaves the rest
                // zero.
                Assert.Equal(1022, dev.GetScratchPad().Length);
                Assert.Equal(new byte[] { 1, 2, 3, 0 }, dev.GetScratchPad().Take(4));
                dev.EraseScratchPad();
                Assert.All(dev.GetScratchPad(), b => Assert.Equal(0, b));

                // After one byte at 0x1400 + 500 = 0x15F4 changes, GetScratchPad returns an empty
                // array instead of the stored bytes.
                dev.Fram_Write(0x1400 + 500, new byte[] { 9 });
                Assert.Empty(dev.GetScratchPad());
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void UsesTheFtdiChip()
        {
            var dev = Unit.Connect();
            try
            {
                Assert.Equal(64, dev.GetUASize());
                dev.SetProcessString("calibrated by lab 3");
                Assert.Equal("calibrated by lab 3", dev.GetProcessString());
                // The version string joins the driver and library versions, each as three dotted
                // numbers.
                Assert.Matches(@"^Driver:\d+\.\d+\.\d+ - Dll:\d+\.\d+\.\d+$", dev.D2XXVersion());

                // With a byte gap of 1 set, a ping whose payload holds 0xF2 must still go through.
                dev.ByteGap = 1;
                dev.Ping(new byte[] { 0xF2, 7 });
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void MaintainsTheFram()
        {
            var dev = Unit.Connect();
            byte[] saved = new byte[0];
            // All 8192 bytes are saved first, because the test erases the whole FRAM. The finally
            // block unprotects the FRAM and writes them back.
            dev.Fram_Read(0, 8192, ref saved);
            try
            {
                byte[] data = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
                byte[] back = new byte[0];
                dev.Fram_Write(0x1000, data);
                dev.Fram_Read(0x1000, 600, ref back);
                Assert.Equal(data, back);
                // Memory_Read at the same address returns the same bytes as Fram_Read.
                dev.Memory_Read(0x1000, 16, ref back);
                Assert.Equal(data.Take(16), back);

                // While protected, the status register reads 0x84 and writes fail with
                // ERR_VERIFYFAILED. Unprotecting and writing 0 to the register let the later
                // writes through.
                Assert.True(dev.Fram_Protect(true));
                Assert.Equal(0x84, dev.Fram_Read_SR());
                Assert.Equal(ttrbase.TTR_Exception.ERR_VERIFYFAILED, Unit.Code(() => dev.Fram_Write(0x1000, new byte[] { 1 })));
                Assert.True(dev.Fram_Protect(false));
                dev.Fram_Write_SR(0x00);

                // FRAM at 0x600 is what GetPagebuffer(false) returns, so this write shows at its
                // start. Fram_Erase clears it but leaves the caps valid, and Fram_EraseAll also
                // zeroes 0x1900.
                dev.Fram_Write(0x600, new byte[] { 5, 6 });
                Assert.Equal(new byte[] { 5, 6 }, dev.GetPagebuffer(false).Take(2));
                dev.Fram_Erase();
                Assert.Equal(0, dev.GetPagebuffer(false)[0]);
                Assert.True(dev.GetDeviceCaps().valid);
                dev.Fram_EraseAll();
                dev.Fram_Read(0x1900, 8, ref back);
                Assert.Equal(new byte[8], back);

                // Reading 264 bytes from 8000 would end at 8264, past the 8192 bytes, and fails
                // with ERR_INVALIDRESPONSE.
                Assert.Equal(ttrbase.TTR_Exception.ERR_INVALIDRESPONSE, Unit.Code(() => dev.Fram_Read(8000, 264, ref back)));
            }
            finally
            {
                dev.Fram_Protect(false);
                dev.Fram_Write(0, saved);
                dev.Disconnect();
            }
        }

        [Fact]
        public void MaintainsTheFlash()
        {
            var dev = Unit.Connect();
            dev.CacheEnabled = false;
            SensorDevice.DeviceCal cal = dev.GetDeviceCal();
            try
            {
                // The page's bytes run down from 255 to 0. Byte address 300 × 264 + 10 = 79210
                // lands on bytes 10 to 13 of page 300.
                byte[] page = Enumerable.Range(0, 264).Select(i => (byte)(255 - i)).ToArray();
                byte[] back = new byte[0];
                dev.Flash_Write(300, page);
                dev.Flash_Read(300, ref back);
                Assert.Equal(page, back);
                dev.Flash_Read_Address(300 * 264 + 10, 4, ref back);
                Assert.Equal(page.Skip(10).Take(4), back);
                Assert.False(dev.Flash_IsPageBlank(300));

                // Flash_Erase blanks page 300 but leaves page 0. Flash_EraseAll blanks page 0 as
                // well, so Flash_Test reports FailCalTable and the calibration reads invalid until
                // the finally block writes it back.
                dev.Flash_Erase();
                Assert.True(dev.Flash_IsPageBlank(300));
                Assert.False(dev.Flash_IsPageBlank(0));

                dev.Flash_Protect(true);
                // Protected flash refuses writes, yet Flash_Test still passes.
                Assert.Equal(ttrbase.TTR_Exception.ERR_VERIFYFAILED, Unit.Code(() => dev.Flash_Write(5, page)));
                Assert.Equal(SensorDevice.Flash_Test_Result.Pass, dev.Flash_Test());
                dev.Flash_EraseAll();
                Assert.True(dev.Flash_IsPageBlank(0));
                Assert.Equal(SensorDevice.Flash_Test_Result.FailCalTable, dev.Flash_Test());
                Assert.False(dev.GetDeviceCal().valid);

                dev.Flash_ConfigSectorProtection();
                Assert.True(dev.Flash_VerifySectorProtection());
                Assert.True(dev.SPI_Test(0xA5));
            }
            finally
            {
                dev.SetDeviceCal(cal);
                dev.Disconnect();
            }
        }

        [Fact]
        public void ReadsTheDiagnostics()
        {
            var other = new SensorDevice();
            // The code CRC can be read from a listed device without connecting. The connected
            // reads must match it, and the out overload also reports a verify flag.
            ushort crc = other.GetCodeCRC(other.ListDevices()[0]);

            var dev = Unit.Connect();
            try
            {
                bool verify;
                Assert.Equal(crc, dev.GetCodeCRC());
                Assert.Equal(crc, dev.GetCodeCRC(out verify));
                Assert.True(verify);
                int dco = 0, rsel = 0;
                // GetTBR returns a positive value and fills both ref arguments with positive
                // values.
                Assert.True(dev.GetTBR(ref dco, ref rsel) > 0);
                Assert.True(dco > 0 && rsel > 0);
                Assert.True(dev.GetFreeRAM() > 0);
                dev.SetLED(SensorDevice.LED_CMD_BLINK, SensorDevice.LED_PRIO_COMMAND, SensorDevice.LED_GREEN, 5, 5, 3);
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void Nac1ListsTheUnitItsCapabilitiesThenStreams()
        {
            // nac1 runs for up to 4000 ms and is killed if it is still running. The checks look
            // only at what it printed.
            string output = Unit.Run("nac1", null, 4000);
            Assert.Contains("Number of connected devices:1", output);
            Assert.Contains("DevID        = 04025358 - Dormelia GP1", output);
            Assert.Contains("SampleRate    = 100", output);
            Assert.Contains("Range: 0 = 1.5g", output);
            Assert.Contains("Range: 3 = 6g", output);
            Assert.Contains("Device firmware version = 1.0.0.0", output);
            // After the header, ten streamed rows must show missed 0, X and Y 0, and Z 1. The
            // optional minus allows a zero printed as -0.
            Assert.Matches(@"Missed : X : Y : Z\n(0 : -?0 : -?0 : 1\n){10}", output);
        }
    }
}
