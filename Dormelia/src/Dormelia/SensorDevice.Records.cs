/*
 * Reads and writes the sensor's stored records (password, timestamps, identity, capabilities,
 * configuration, calibration, scratch pad and logged data pages) over the device command link. The
 * records live in FRAM, through Fram_Read and Fram_Write, and in flash pages, through Flash_Read
 * and Flash_Write. A few settings and live readings go through ExecuteFunction command and reply
 * exchanges. Methods that talk to the device check connected first and throw TTR_Exception when it
 * is false. Info, caps, config, calibration and identity go through DeviceCache: getters return
 * the cached copy when its flag is set, and setters flush it before writing and store the written
 * object afterwards. Downloads run DownloadRawData or DownloadEpochData, then DownloadDataPages,
 * then GetMonitorInfo, GetDeviceConfig and the per-page readers, and finally order the pages and
 * timestamp each record.
 */
using System;
using System.Text;
using System.Collections.Generic;


namespace Dormelia
{
public partial class SensorDevice : sdcomm
{

    /// <summary>
    /// Sends data in chunks of at most 264 bytes, each prefixed by the chunk's 16-bit target
    /// address, high byte first. Example: 600 bytes at 0x100 go as 264 bytes at 0x100, 264 at 0x208
    /// and 72 at 0x310. An empty array still makes one exchange carrying only the address, because
    /// the loop is a do-while. Only the low 16 bits of the address are sent.
    /// </summary>
    public void Fram_Write(int address, byte[] data)
    {
        byte[] buffer = new byte[0];
        byte[] p = new byte[0];
        int bytes_to_write = data.Length;
        int address_local = address;

        if (!connected)
            throw new TTR_Exception("Fram_Write: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        do
        {
            int i;

            i = Math.Min(bytes_to_write, 264);

            // Resizing the reused packet gives each chunk exactly two header bytes plus its
            // payload, so the shorter last chunk carries no stale bytes.
            Array.Resize(ref p, i + 2);
            p[0] = (byte)((address_local >> 8) & 0xFF);
            p[1] = (byte)((address_local) & 0xFF);
            // data.Length - bytes_to_write is the number of bytes already sent, so chunks are
            // copied in order from the front.
            Array.Copy(data, data.Length - bytes_to_write, p, 2, i);
            
            ExecuteFunction(CMD_FRAM_WRITE, p, ref buffer);
            hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_Write", buffer);

            // The device must answer each chunk with exactly one byte, and 0x01 means the chunk
            // was written and verified. Any failing chunk throws at once, leaving earlier chunks
            // already written.
            if (buffer.Length != 1)
                throw new TTR_Exception("Fram_Write: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

            if (buffer[0] != 0x01)
                throw new TTR_Exception("Fram_Write: Write Verify Failed", TTR_Exception.ERR_VERIFYFAILED);


            // Address and remaining count move together, so the next chunk lands right after this
            // one.
            address_local += i;
            bytes_to_write -= i;

        } while (bytes_to_write > 0);
    }
    
    /// <summary>
    /// Sends an empty payload and returns the single reply byte as the FRAM status register value.
    /// Any other reply length throws.
    /// </summary>
    public byte Fram_Read_SR()
    {
        byte[] p = new byte[0];
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("Fram_Read_SR: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        ExecuteFunction(CMD_FRAM_READSR, p, ref buffer);
        hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_Read_SR", buffer);

        if (buffer.Length != 1)
            throw new TTR_Exception("Fram_Read_SR: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        return buffer[0];

    }

    /// <summary>
    /// Sends the new status byte as a one-byte payload, and success is an empty reply. Fram_Protect
    /// reads the register back afterwards to confirm the write.
    /// </summary>
    public void Fram_Write_SR(byte data)
    {
        byte[] p = new byte[1];
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("Fram_Write_SR: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        p[0] = data;

        ExecuteFunction(CMD_FRAM_WRITESR, p, ref buffer);
        hexprint(KERNEL_DEBUG_LEVEL_2, "Fram_Write_SR", buffer);

        if (buffer.Length != 0)
            throw new TTR_Exception("Fram_Write_SR: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
    }

    //---------------

    public DevicePassword GetDevicePassword()
    {
        // Reads 19 bytes at FRAM_PASSWORD_BASE, and ParseDevicePassword decides whether they form
        // a valid record. Unlike info, caps and config, nothing here is cached, so each call reads
        // the device.
        DevicePassword dp = new DevicePassword();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetDevicePassword: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_PASSWORD_BASE, 19, ref buffer);
        dp.ParseDevicePassword(buffer);

        return dp;
    }

    public void SetDevicePassword(DevicePassword passwd)
    {
        // The record is built as an enabled flag byte followed by a 16-wide password field.
        // ToArrayCRC then appends a checksum, and the result is written at the base that
        // GetDevicePassword reads.
        cmdmaker cmd = new cmdmaker();

        if (!connected)
            throw new TTR_Exception("SetDevicePassword: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        cmd.add_bool_u8(passwd.enabled);
        cmd.add_string(passwd.password, 16);

        byte[] data = cmd.ToArrayCRC();

        Fram_Write(FRAM_PASSWORD_BASE, data);
    }


    //---------------

    public TimeStamp GetTimeStamp()
    {
        // Reads 8 bytes uncached, so each call sees the device's current value. DownloadEpochData
        // takes its Seconds_Since_Init and Seconds_Till_Epoch from this record.
        TimeStamp timestamp = new TimeStamp();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetTimeStamp: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_TIMESTAMP_BASE, 8, ref buffer);
        timestamp.ParseTimeStamp(buffer);

        return timestamp;
    }
    public InitTime GetInitTime()
    {
        // Reads 98 bytes uncached. Both download methods use its Time_Date as the base time for
        // record timestamps.
        InitTime inittime = new InitTime();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetInitTime: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_INITTIME_BASE, 98, ref buffer);
        inittime.ParseInitTime(buffer);

        return inittime;
    }

    //---------------

    public DeviceInfo GetDeviceInfo()
    {
        // The connected check comes before the cache check, so a cached copy is not returned while
        // disconnected. On a cache miss the parsed 71-byte record is stored whatever its valid
        // flag.
        DeviceInfo devinfo = new DeviceInfo();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetDeviceInfo: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        if (DeviceCache.info_ok)
            return DeviceCache.info;

        Fram_Read(FRAM_DEVINFO_BASE, 71, ref buffer);
        devinfo.ParseDeviceInfo(buffer);
        DeviceCache.info = devinfo;

        return devinfo;
    }


    public void SetDeviceInfo(DeviceInfo info)
    {
        // Order matters: serialize, flush the cache, write, then cache. If CreateDeviceInfo or
        // Fram_Write throws, the cache has already been flushed, so the next GetDeviceInfo rereads
        // the device instead of returning a copy that may differ from it.
        if (!connected)
            throw new TTR_Exception("SetDeviceInfo: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        byte[] data = info.CreateDeviceInfo();

        DeviceCache.info_flush();

        Fram_Write(FRAM_DEVINFO_BASE, data);
        // The write succeeded, so the cached copy is what the device now holds.
        info.valid = true;
        DeviceCache.info = info;
    }

    /// <summary>
    /// Overrides the base identify exchange with a cache lookup. base.Identify runs only on a miss,
    /// and its result is stored for later calls.
    /// </summary>
    public override DeviceIdentify Identify()
    {
        if (!connected)
            throw new TTR_Exception("Identify: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        if (DeviceCache.id_ok)
            return DeviceCache.id;

        DeviceIdentify id=base.Identify();

        DeviceCache.id = id;

        return id;
    }

    /// <summary>
    /// Same cache-then-read pattern as GetDeviceInfo, here over an 8-byte record at
    /// FRAM_DEVCAPS_BASE.
    /// </summary>
    public DeviceCaps GetDeviceCaps()
    {
        DeviceCaps caps = new DeviceCaps();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetDeviceCaps: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        if (DeviceCache.caps_ok)
            return DeviceCache.caps;

        Fram_Read(FRAM_DEVCAPS_BASE, 8, ref buffer);
        caps.ParseDeviceCaps(buffer);
        DeviceCache.caps = caps;

        return caps;
    }

    public void SetDeviceCaps(DeviceCaps caps)
    {
        // Same flush-write-cache order as SetDeviceInfo, so a failed write leaves no cached caps
        // behind.
        if (!connected)
            throw new TTR_Exception("SetDeviceCaps: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        byte[] data = caps.CreateDeviceCaps();

        DeviceCache.caps_flush();

        Fram_Write(FRAM_DEVCAPS_BASE, data);
        // The write succeeded, so the cached copy is what the device now holds.
        caps.valid = true;
        DeviceCache.caps = caps;
    }

    /// <summary>
    /// Writes the status register and reads it back. It returns false when the readback differs
    /// from the value written, and true otherwise. Transport failures and bad reply lengths throw
    /// from the two calls rather than returning false.
    /// </summary>
    public bool Fram_Protect(bool protect)
    {

        if (!connected)
            throw new TTR_Exception("Fram_Protect: Device not connected", TTR_Exception.ERR_NOTCONNECTED);


        if (protect)
        {
            Fram_Write_SR(0x84);    // Protect Entire Array
            if (Fram_Read_SR() != 0x84)
                return false;
        }
        else
        {
            Fram_Write_SR(0x00);    // Unprotect
            if (Fram_Read_SR() != 0x0)
                return false;
        }

        return true;

    }


    /// <summary>
    /// Cached 431-byte configuration record. The download paths depend on its start pages, maximum
    /// page counts, epoch length, enable flags and range.
    /// </summary>
    public DeviceConfig GetDeviceConfig()
    {
        DeviceConfig config = new DeviceConfig();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetDeviceConfig: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        if (DeviceCache.config_ok)
            return DeviceCache.config;

        Fram_Read(FRAM_CONFIG_BASE, 431, ref buffer);
        config.ParseDeviceConfig(buffer);
        DeviceCache.config = config;

        return config;
    }

    public void SetDeviceConfig(DeviceConfig config)
    {
        // Same flush-write-cache order as the other setters, so the cache is emptied before the
        // write is attempted.
        if (!connected) throw new TTR_Exception("SetConfig: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        byte[] data = config.CreateDeviceConfig();

        DeviceCache.config_flush();

        Fram_Write(FRAM_CONFIG_BASE, data);
        // The write succeeded, so the cached copy is what the device now holds.
        config.valid = true;
        DeviceCache.config = config;
    }


    public string GetScratchPadString()
    {
        // GetScratchPad returns an empty array on a checksum mismatch, so in that case
        // ExtractString is given a zero length.
        byte[] ScratchPad = GetScratchPad();

        return ExtractString(ScratchPad, 0, ScratchPad.Length);
    }

    /// <summary>
    /// The scratch area is 1024 FRAM bytes: a 2-byte CRC at offset 0, then 1022 bytes of payload.
    /// The payload is returned only when the stored CRC matches one computed from offset 2.
    /// Otherwise the result is an empty array, which callers can tell apart from an erased pad.
    /// </summary>
    public byte[] GetScratchPad()
    {
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetScratchPad: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_SCRATCH_BASE, 1024, ref buffer);

        // SetScratchPad stores the CRC high byte at offset 0 and computes it from the same offset
        // 2, so both sides must agree on this layout.
        if (ExtractU16(buffer, 0) == computecrc16(buffer, 2))
        {
            // Array.Copy handles overlapping ranges within one array, so shifting the payload down
            // by two bytes in place is well defined.
            Array.Copy(buffer, 2, buffer, 0, 1022);
            Array.Resize(ref buffer, 1022);
            return buffer;
        }
        else
        {
            return new byte[0];
        }
    }

    public void SetScratchPad(String data) {
        // The whole string goes into the builder. The byte[] overload then keeps only the first
        // 1022 bytes, and a null string throws on data.Length.
        cmdmaker m=new cmdmaker();
        m.add_string(data, data.Length);

        SetScratchPad(m.ToArray());
    }

    /// <summary>
    /// Builds the full 1024-byte image: payload at offset 2, cut to 1022 bytes, with the rest zero.
    /// The CRC covers all 1022 payload bytes including the padding, so a 10-byte payload is checked
    /// together with its 1012 zeros. Fram_Write sends the image as chunks of 264, 264, 264 and 232
    /// bytes.
    /// </summary>
    public void SetScratchPad(byte[] data) 
    {
        byte[] buffer = new byte[1024];

        if (!connected)
            throw new TTR_Exception("SetScratchPad: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Array.Clear(buffer, 0, 1024);

        Array.Copy(data, 0, buffer, 2, Math.Min(data.Length,1022));

        ushort crc = computecrc16(buffer, 2);

        // The CRC is stored high byte first, which is the layout GetScratchPad checks against.
        buffer[0] = (byte)((crc >> 8) & 0xFF);
        buffer[1] = (byte)(crc & 0xFF);

        Fram_Write(FRAM_SCRATCH_BASE, buffer);
    }

    public void EraseScratchPad()
    {
        // Writing 1022 zero bytes through SetScratchPad stores a valid CRC over zeros. After an
        // erase, GetScratchPad returns 1022 zeros rather than an empty array.
        byte[] data = new byte[1022];

        Array.Clear(data, 0, 1022);

        SetScratchPad(data);
    }

    /// <summary>
    /// The raw reading is a signed count of 1/128 degree steps. Example: 3200 gives 25.0 and -640
    /// gives -5.0.
    /// </summary>
    private static double ConvertTemperature(Int16 temp)
    {
        return temp / 128.0;
    }

    /// <summary>
    /// Clamps to the range -55 to 150, then scales by 128 and rounds. Example: 25.3 gives 3238.4,
    /// which rounds to 3238. The clamp keeps the product within Int16, since 150 × 128 = 19200.
    /// </summary>
    private static Int16 ConvertTemperatureS16(double temp)
    {
        if (temp > 150) temp = 150;
        if (temp < -55) temp = -55;

        return (Int16)Math.Round(temp * 128.0);
    }

    public double GetTemperature()
    {
        Int16 RawTemp = 0;
        return GetTemperature(ref RawTemp);
    }

    /// <summary>
    /// The reply must be exactly two bytes, read as a signed 16-bit raw value. RawTemp is assigned
    /// only after the length check, so on an exception the caller's variable keeps its old value.
    /// </summary>
    public double GetTemperature(ref Int16 RawTemp)
    {
        byte[] Packet=new byte[0];
        byte[] Data = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetTemperature: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        ExecuteFunction(CMD_TEMPERATURE, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "Get_Temperature", Data);

        if (Data.Length != 2)
            throw new TTR_Exception("Get_Temperature: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        RawTemp = ExtractS16(Data, 0);

        return ConvertTemperature(RawTemp);
    }

    public void SetFilterLPEnable(bool Enable)
    {
        byte[] Packet = new byte[1];
        byte[] Data = new byte[0];

        if (!connected)
            throw new TTR_Exception("SetFilterLPEnable: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        // The device expects 1 to enable and 0 to disable, and success is an empty reply.
        Packet[0] = (byte)(Enable ? 1 : 0);

        ExecuteFunction(CMD_FILT_LP_ENABLE, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "SetFilterLPEnable", Data);

        if (Data.Length != 0)
            throw new TTR_Exception("SetFilterLPEnable: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
    }

    public bool GetFilterLPEnable()
    {
        byte[] Packet=new byte[0];
        byte[] Data = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetFilterLPEnable: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        ExecuteFunction(CMD_GET_FILT_LP_ENABLE, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "GetFilterLPEnable", Data);

        // The single reply byte is decoded by ttrbase.ExtractBoolU8.
        if (Data.Length != 1)
            throw new TTR_Exception("GetFilterLPEnable: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        return (ttrbase.ExtractBoolU8(Data, 0));
    }

    /// <summary>
    /// Sends 1 to sleep and 0 to wake, then returns true when the single reply byte is nonzero.
    /// </summary>
    public bool SetAccelSleep(bool Sleep)
    {
        byte[] Packet = new byte[1];
        byte[] Data = new byte[0];

        if (!connected)
            throw new TTR_Exception("SetAccelSleep: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Packet[0] = (byte)(Sleep ? 1 : 0);

        ExecuteFunction(CMD_ACCEL_SLEEP, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "SetAccelSleep", Data);

        if (Data.Length != 1)
            throw new TTR_Exception("SetAccelSleep: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        return ((Data[0] != 0) ? true : false);
    }

    /// <summary>
    /// The command runs before the firmware version is checked, and the version only decides how
    /// long the reply must be. Older firmware answers with 10 bytes, newer firmware with 11.
    /// </summary>
    public DeviceCRC CheckCRC()
    {
        byte[] Packet = new byte[0];
        byte[] Data = new byte[0];
        DeviceCRC crc = new DeviceCRC();

        if (!connected)
            throw new TTR_Exception("CheckCRC: Device not connected", TTR_Exception.ERR_NOTCONNECTED);



        ExecuteFunction(CMD_CHECK_CRC, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "CheckCRC", Data);

        if (GetFirmwareVersion() < new VersionInfo(0, 5, 4, 0))
        {
            // old version without p/w support
            if (Data.Length != 10)
                throw new TTR_Exception("CheckCRC: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
            // Padding the old reply with a trailing zero byte gives ParseDeviceCRC the same
            // 11-byte layout for both firmware generations.
            Array.Resize(ref Data, Data.Length + 1);
            Data[Data.Length - 1] = 0;
        }
        else
        {
            // current version
            if (Data.Length != 11)
                throw new TTR_Exception("CheckCRC: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);
        }

        crc.ParseDeviceCRC(Data);

        return crc;
    }


    public DeviceCal GetDeviceCal()
    {
        byte[] Data = new byte[0];
        // The live calibration spans flash pages 0 to 18 at 264 bytes each, 5016 bytes in all.
        // Each Flash_Read must yield at least 264 bytes, or Array.Copy throws.
        byte[] Flash_Data = new byte[264 * 19];
        DeviceCal cal = new DeviceCal();
        int FlashDataMoveIdx = 0;

        if (!connected)
            throw new TTR_Exception("GetDeviceCal: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        if (DeviceCache.cal_ok)
            return DeviceCache.cal;

        // Read this from flash as this is where the live version is kept
        // This occupies 19 pages of the Flash RAM

        for (int i = 0; i < 19; i++)
        {
            Flash_Read(i, ref Data);
            Array.Copy(Data, 0, Flash_Data, FlashDataMoveIdx, 264);
            FlashDataMoveIdx += 264;
        }

        cal.ParseDeviceCal(Flash_Data);
        DeviceCache.cal = cal;

        return cal;

    }

    /// <summary>
    /// Flushes the cached calibration, then writes the serialized record page by page into flash
    /// pages 0 to 18 between the unprotect and re-protect calls. The new calibration is cached only
    /// after every page has been written.
    /// </summary>
    public void SetDeviceCal(DeviceCal cal)
    {
        int i;

        if (!connected)
            throw new TTR_Exception("SetDeviceCal: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        byte[] CalData= cal.CreateDeviceCal();

        DeviceCache.cal_flush();

        byte[] Packet=new byte[264];
        int MoveIdx = 0;
        int Sz = 0;
        Flash_Protect(false);       // Need to unprotect Flash memory before write

        for (i = 0; i < 19; i++)
        {
            // Sz is the remaining length, capped at one page. Example: 5000 bytes fill pages 0 to
            // 17 with 264 bytes each (4752), and page 18 takes the last 248.
            Sz = (CalData.Length - MoveIdx) > 264 ? 264 : (CalData.Length - MoveIdx);
            Array.Copy(CalData, MoveIdx, Packet, 0, Sz);
            Flash_Write(i, Packet);
            MoveIdx += Sz;
        }
        Flash_Protect(true);        // Need to re-protect Flash memory after write

        cal.valid = true;
        DeviceCache.cal = cal;
    }



    /// <summary>
    /// FRAM holds two 18-byte copies of the tracking record, back to back in 36 bytes, each with an
    /// Info_Count. The newer valid copy is returned, with 0 counted as newer than 255 so the
    /// counter can wrap. Examples: counts 0 and 255 return copy 1, counts 7 and 6 return copy 1,
    /// and equal counts return copy 2. If neither copy is valid, a fresh MonitorInfo is returned
    /// and callers check its valid flag.
    /// </summary>
    public MonitorInfo GetMonitorInfo()
    {
        MonitorInfo capture = new MonitorInfo();
        MonitorInfo info_1 = new MonitorInfo();
        MonitorInfo info_2 = new MonitorInfo();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("GetMonitorInfo: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_TRACKINFO_BASE, 36, ref buffer);
        info_1.ParseMonitorInfo(buffer, 0);
        info_2.ParseMonitorInfo(buffer, 18);

        if (info_1.valid && info_2.valid)
        {
            // If Info_Count == 0, then this is the original buffer
            if (info_1.Info_Count == 0 && info_2.Info_Count == 255)
            {
                return info_1;
            }
            // If Info_Count == 0, then this is the original buffer
            else if (info_1.Info_Count == 255 && info_2.Info_Count == 0)
            {
                return info_2;
            }
            // If non-zero, then we take the highest value
            else
            {
                if (info_1.Info_Count > info_2.Info_Count)
                {
                    // Counter 1 is higher, it's newer
                    return info_1;
                }
                else
                {
                    // Counter 2 is higher, it's newer
                    return info_2;
                }
            }
        }
        // If either is invalid
        else if (info_1.valid) return info_1;
        else if (info_2.valid) return info_2;
        else return capture;
    }


    /// <summary>
    /// Data pages are read from flash index page + 256, so data page 0 is flash page 256.
    /// Calibration pages 0 to 18 are read without this offset.
    /// </summary>
    public T DownloadFlashDataPage<T>(DeviceConfig config, int page)
          where T : DataPage, new()
    {
        byte[] buffer = new byte[0];
        T datapage = new T();

        if (!connected)
            throw new TTR_Exception("DownloadFlashDataPage: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Flash_Read(page + 256, ref buffer);

        datapage.ParseDataPage(config, buffer, 0);

        return datapage;
    }

    /// <summary>
    /// Buffer page n is read from FRAM_PAGEBUFFER_BASE + n × 264, one 264-byte page. Only pages 0
    /// and 1 are read, through DownloadNewestBufferDataPage.
    /// </summary>
    public T DownloadBufferDataPage<T>(DeviceConfig config, int page)
      where T : DataPage, new()
    {
        T datapage = new T();
        byte[] buffer = new byte[0];

        if (!connected)
            throw new TTR_Exception("DownloadBufferDataPage: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        Fram_Read(FRAM_PAGEBUFFER_BASE + (page * 264), 264, ref buffer);

        datapage.ParseDataPage(config, buffer, 0);

        return datapage;
    }


    /// <summary>
    /// Of the two FRAM buffer pages, returns the valid one, or the greater by the DataPage &gt;
    /// operator when both are valid. Ties go to buffer 1, and when neither is valid an empty new
    /// T() is returned.
    /// </summary>
    public T DownloadNewestBufferDataPage<T>(DeviceConfig config)
  where T : DataPage, new()
    {
        if (!connected)
            throw new TTR_Exception("DownloadNewestBufferDataPage: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        T buffer0 = DownloadBufferDataPage<T>(config, 0);
        T buffer1 = DownloadBufferDataPage<T>(config, 1);

        if (!buffer0.valid && !buffer1.valid)
            return new T();
        else if (!buffer0.valid)
            return buffer1;
        else if (!buffer1.valid)
            return buffer0;
        else if (buffer0 > buffer1)
            return buffer0;
        else
            return buffer1;
    }


    /// <summary>
    /// Downloads every logged page of one kind. It reads the page count from the tracking record,
    /// caps it at the configured maximum, and walks the flash ring from the configured start page.
    /// It then polls the tracking record again, fetching pages added meanwhile, until the count
    /// stops growing or exceeds the maximum. For epoch pages, the newest FRAM buffer page is
    /// appended. The result is returned in PageNumber order with gaps filled by placeholders. A
    /// progress callback returning true cancels the download, and the method then returns an empty
    /// list.
    /// </summary>
    public List<T> DownloadDataPages<T>(DownloadProgress prog, Object ctx)
            where T : DataPage, new()
    {
        List<T> retval = new List<T>();
        List<T> ordered = new List<T>();
        MonitorInfo info;
        DeviceConfig config;
        T datapage = new T();
        int PageIdx, i;
        int DataSteps = 0;

        double DataOverallProgress = 0.95;
        int FlashPageCount = 0;
        int SampleCount = 0;
        double ProgressVal;

        // Only raw and epoch pages are supported, because the branches below pick their counts and
        // regions by these two types.
        if (typeof(T) != typeof(RawDataPage) && typeof(T) != typeof(EpochDataPage))
            throw new TTR_Exception("DownloadDataPages: Unsupported datapage type", TTR_Exception.ERR_INVALIDPARAMETER);

        if (!connected)
            throw new TTR_Exception("DownloadDataPages: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        info = GetMonitorInfo();
        if (!info.valid)
            throw new TTR_Exception("DownloadDataPages: No tracking info", TTR_Exception.ERR_DATACORRUPT);

        if (typeof(T) == typeof(RawDataPage))
        {
            FlashPageCount = info.Event_Flash_Count;
            SampleCount = info.Event_Sample_Count;
        }
        else
        {
            FlashPageCount = info.Data_Flash_Count;
            SampleCount = info.Data_Sample_Count;
        }

        // 3840 is the flash page ring size used below for the wrap of PageIdx, so a larger count
        // is treated as corrupt.
        if (FlashPageCount > 3840)
            throw new TTR_Exception("DownloadDataPages: Too many pages in flash", TTR_Exception.ERR_DATACORRUPT);

        // No flash pages and no RAM samples, really shouldn't happen
        if ((FlashPageCount == 0) && (SampleCount == 0)) return retval;

        config = GetDeviceConfig();
        if (!config.valid)
            throw new TTR_Exception("DownloadDataPages: Invalid device configuration", TTR_Exception.ERR_DATACORRUPT);

        if (typeof(T) == typeof(RawDataPage))
        {
            PageIdx = config.Event_Flash_Start_Page;
            // If the device counts more pages than the region holds, only the maximum is read,
            // starting at the configured start page.
            if (FlashPageCount > config.Event_Flash_Max_Pages)
                FlashPageCount = (int)config.Event_Flash_Max_Pages;
        }
        else
        {
            PageIdx = config.Data_Flash_Start_Page;
            if (FlashPageCount > config.Data_Flash_Max_Pages)
                FlashPageCount = (int)config.Data_Flash_Max_Pages;
        }

        for (i = 0; i < FlashPageCount; i++)
        {
            datapage = DownloadFlashDataPage<T>(config, PageIdx);
            if (datapage.valid)
                retval.Add(datapage);

            PageIdx++;
            // The index wraps at the ring end. Example: start page 3838 with 4 pages reads 3838,
            // 3839, 0 and 1.
            if (PageIdx >= 3840)
                PageIdx = 0;

            DataSteps++;
            if (prog != null)
            {
                // The first pass fills progress up to 0.95. Example: after 10 of 40 pages,
                // progress is 10/40 × 0.95 = 0.2375.
                ProgressVal = Math.Min(((double)DataSteps / (double)FlashPageCount) * DataOverallProgress, 1.00);
                if (prog(ProgressVal, ctx))
                {
                    // User opted to cancel
                    return new List<T>();
                }
            }
        }

        // datapage now holds the newest buffer page and is kept for the final check after the
        // polling loop.
        if (typeof(T) == typeof(EpochDataPage))
        {
            // For EpochMode, verify if we got the most current buffer datapage
            datapage = DownloadNewestBufferDataPage<T>(config);
        }

        // We may have freed up some data from flash finishing this download at slower rates
        // so check for that scenario and check for new flash pages that may have come in
        do
        {
            // LastPageCount is the count already downloaded, so only the difference is fetched
            // below, continuing from where PageIdx stopped.
            int LastPageCount = FlashPageCount;
            info = GetMonitorInfo();
            if (!info.valid)
                throw new TTR_Exception("DownloadDataPages: No tracking info", TTR_Exception.ERR_DATACORRUPT);

            if (typeof(T) == typeof(RawDataPage))
            {
                FlashPageCount = info.Event_Flash_Count;
                SampleCount = info.Event_Sample_Count;
                if (FlashPageCount > config.Event_Flash_Max_Pages)
                {
                    // Too much data coming in, mode won't be able to download it all fast enough.
                    // Don't spin wheels, move forward
                    break;
                }
            }
            else
            {
                FlashPageCount = info.Data_Flash_Count;
                SampleCount = info.Data_Sample_Count;
                if (FlashPageCount > config.Data_Flash_Max_Pages)
                {
                    // Too much data coming in, mode won't be able to download it all fast enough.
                    // Don't spin wheels, move forward
                    break;
                }
            }


            if (FlashPageCount > 3840)
                throw new TTR_Exception("DownloadDataPages: Too many pages in flash", TTR_Exception.ERR_DATACORRUPT);

            // A page count that shrinks between queries cannot be reconciled with pages already
            // read, so it is treated as corruption.
            if (FlashPageCount < LastPageCount)
                throw new TTR_Exception("DownloadDataPages: Fewer flash pages than last query", TTR_Exception.ERR_DATACORRUPT);

            if (FlashPageCount == LastPageCount)
            {
                // No new flash pages, break out
                break;
            }

            // We have new flash pages, adjust progress bar accordingly
            // This is a little tricky because we have to estimate how many more pages are in flash
            // We'll assume they'll keep coming and come up with an arbitrary total percentage of 99%.
            DataOverallProgress = (DataOverallProgress + (1.00 - DataOverallProgress) * .95);

            // Each pass raises the progress ceiling by 95% of what is left: 0.95, then 0.9975,
            // then 0.999875, so the bar never reaches 1.0 while pages keep arriving.
            for (i = 0; i < FlashPageCount - LastPageCount; i++)
            {
                datapage = DownloadFlashDataPage<T>(config, PageIdx);
                if (datapage.valid)
                    retval.Add(datapage);

                PageIdx++;
                if (PageIdx >= 3840)
                    PageIdx = 0;

                DataSteps++;
                if (prog != null)
                {
                    // DataSteps is not reset between passes, so it is set against all the pages
                    // now in flash: each pass ends at its ceiling, below 1.0.
                    ProgressVal = Math.Min(((double)DataSteps / (double)FlashPageCount) * DataOverallProgress, 1.00);
                    if (prog(ProgressVal, ctx))
                    {
                        // User opted to cancel
                        return new List<T>();
                    }
                }
            }


            // For EpochMode, if we got new flash pages, then
            // verify if we got the most current buffer datapage
            if (typeof(T) == typeof(EpochDataPage))
            {
                // Each pass replaces datapage, so only the buffer page from the last query is
                // considered at the end.
                datapage = DownloadNewestBufferDataPage<T>(config);
            }

        } while (true);

        if (typeof(T) == typeof(EpochDataPage))
        {
            // For EpochMode, do a final check after downloading all flash memory
            if (datapage.valid)
            {
                // Don't add it to the list if it's already there as last entry. This can happen.
                if (retval.Count > 0)
                {
                    // Only the last list entry is compared, so a buffer page matching an earlier
                    // entry would still be added.
                    if (datapage.PageNumber != retval[retval.Count - 1].PageNumber)
                        retval.Add(datapage);
                }
                else
                {
                    retval.Add(datapage);
                }
            }
        }

        // Pages must appear in ascending PageNumber order starting at 0. Each gap is filled with
        // empty new T() placeholders, so list index equals page number. Example: numbers 0, 1, 4
        // give 0, 1, placeholder, placeholder, 4. A number lower than expected, such as a
        // duplicate, throws.
        PageIdx = 0;

        for (i = 0; i < retval.Count; i++)
        {
            if (retval[i].PageNumber == PageIdx)
            {
                ordered.Add(retval[i]);
                PageIdx++;
            }
            else if (retval[i].PageNumber > PageIdx)
            {
                while (PageIdx < retval[i].PageNumber)
                {
                    ordered.Add(new T());		// add placeholders
                    PageIdx++;
                }
                ordered.Add(retval[i]);
                PageIdx++;
            }
            else
            {
                throw new TTR_Exception("DownloadDataPages: Invalid page order", TTR_Exception.ERR_DATACORRUPT);
            }


        }
        return ordered;
    }




    /// <summary>
    /// Requires event mode and a valid init time. It flattens raw pages into one record list,
    /// numbering data sets by changes in TimeOffset and filling missing pages with dummy records.
    /// It then checks that each set has at most one trigger, calibrates every record and gives it a
    /// timestamp. The result is one list per data set.
    /// </summary>
    public List<List<RawDataRecord>> DownloadRawData(DownloadProgress prog, Object ctx)
    {
        List<RawDataRecord> raw = new List<RawDataRecord>();
        List<RawDataPage> pages;
        int Dset = 0;
        int Missing = 0;
        uint Offset = 0;
        bool FirstPage = true;
        DeviceConfig config;
        DateTime StartTime;
        int DataPointSample;
        bool TriggerFound;
        DeviceCal cal;
        List<List<RawDataRecord>> data = new List<List<RawDataRecord>>();

        if (!connected)
            throw new TTR_Exception("DownloadRawData: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        config = GetDeviceConfig();
        if (!config.valid)
            throw new TTR_Exception("DownloadRawData: Invalid device configuration", TTR_Exception.ERR_DATACORRUPT);

        if (!config.Event_Enable)
            throw new TTR_Exception("DownloadEpochData: Device not configured for Event mode", TTR_Exception.ERR_INVALIDCONFIG);

        InitTime inittime = GetInitTime();
        if (!inittime.valid)
            throw new TTR_Exception("DownloadRawData: Invalid init timestamp", TTR_Exception.ERR_DATACORRUPT);

        StartTime = inittime.Time_Date;

        pages = DownloadDataPages<RawDataPage>(prog, ctx);

        // If there are no pages, then just return an empty list
        if (pages.Count == 0) return data;


        // Create a singular list of records in raw,
        // and fill the missed spots with dummy records

        foreach (RawDataPage page in pages)
        {
            if (page.valid)
            {
                // The first valid page fixes the starting offset. Invalid pages before it have
                // already raised Missing, so they are filled with dummies under that first offset.
                if (FirstPage)
                {
                    FirstPage = false;
                    Offset = page.TimeOffset;
                    Dset = 0;
                }

                // Invalid pages seen since the last valid page become 50 dummy records each, but
                // only when the next valid page keeps the same TimeOffset.
                if (page.TimeOffset == Offset)
                {
                    if (Missing > 0)
                    {
                        for (int i = 0; i < Missing * 50; i++)
                        {
                            RawDataRecord dummy = new RawDataRecord();
                            dummy.DataSet = Dset;
                            dummy.TimeOffset = Offset;
                            raw.Add(dummy);
                        }
                        Missing = 0;
                    }
                }
                else
                {
                    // A new TimeOffset starts the next data set and discards the missing count, so
                    // gaps just before a set change get no dummies.
                    Offset = page.TimeOffset;
                    Dset++;
                    Missing = 0;
                }

                foreach (RawDataRecord rec in page.DataRecords)
                {
                    rec.DataSet = Dset;
                    raw.Add(rec);
                }
            }
            else
            {
                Missing++;
            }
        }

        // Sort it all out by data set

        Dset = 0;
        DataPointSample = 0;
        TriggerFound = false;

        // The calibration is fetched only when there are records to convert.
        if (raw.Count > 0)
        {
            cal = GetDeviceCal();
            if (!cal.valid)
                throw new TTR_Exception("DownloadRawData: Invalid device calibration", TTR_Exception.ERR_DATACORRUPT);


            foreach (RawDataRecord rec in raw)
            {

                // A new set restarts the sample counter and the trigger check, so timestamps count
                // from each set's own TimeOffset.
                if (rec.DataSet != Dset)
                {
                    Dset = rec.DataSet;
                    DataPointSample = 0;
                    TriggerFound = false;
                }

                if (rec.Trigger)
                {
                    // Two triggers within one data set make the download fail as corrupt.
                    if (TriggerFound)
                    {
                        throw new TTR_Exception("DownloadRawData: Multiple triggers found in data record", TTR_Exception.ERR_DATACORRUPT);
                    }
                    TriggerFound = true;
                }

                rec.CalibrateData(cal, config.Accel_Range);

                // Both the offset and the sample index are in units of 0.01 s. Example: TimeOffset
                // 500 and sample 3 give StartTime plus 5.03 s. Dummy records are calibrated and
                // timestamped like the rest.
                rec.TimeStamp = StartTime.AddSeconds((rec.TimeOffset * 0.01) + (DataPointSample * 0.01));
                DataPointSample++;
            }

            Dset = 0;
            data.Add(new List<RawDataRecord>());

            // DataSet values rise by one at each change and start at 0, so data[Dset] always
            // addresses the list just added.
            foreach (RawDataRecord rec in raw)
            {
                if (rec.DataSet != Dset)
                {
                    Dset++;
                    data.Add(new List<RawDataRecord>());
                }
                data[Dset].Add(rec);
            }

        }
        return data;

    }



    public static void hexdump(String caption, byte[] Data, int address)
    {
        // Dumps the whole array, so count is Data.Length.
        hexdump(caption, Data, Data.Length, address);
    }

    /// <summary>
    /// Prints rows of 16 bytes: a 4-digit hex address, the bytes in hex, then their text, with 32
    /// to 126 shown as ASCII and anything else as a dot. A short last row is padded with 3 spaces
    /// per absent byte so the text column lines up. Example: 20 bytes give one full row, then 4
    /// bytes followed by 36 spaces. count must not exceed Data.Length.
    /// </summary>
    public static void hexdump(String caption, byte[] Data, int count, int address)
    {
        int i;
        int hex = 0;
        String SpecTxt = "";
        ASCIIEncoding enc = new ASCIIEncoding();
        int SpecPending = 0;

        if (caption != "") Console.Write("{0}({1}):\n", caption, count, address);

        Console.Write("{0:X4}: ", address);

        for (i = 0; i < count; i++)
        {
            Console.Write("{0:X2} ", Data[i]);
            if (Data[i] >= 32 && Data[i] <= 126)
            {
                SpecTxt += enc.GetString(Data, i, 1);
            }
            else
            {
                SpecTxt += ".";
            }
            hex++;
            SpecPending++;

            if (hex % 16 == 0)
            {
                address += 16;
                Console.Write("  {0}", SpecTxt);
                SpecTxt = "";
                SpecPending = 0;
                if (i + 1 < count) Console.Write("\n{0:X4}: ", address);
            }

        }
        if (SpecPending > 0)
        {
            SpecPending = (16 - SpecPending) * 3;
            for (i = 0; i < SpecPending; i++)
            {
                Console.Write(" ");
            }
            Console.Write("  {0}", SpecTxt);
        }
        Console.Write("\n");

    }

        /// <summary>
        /// Copies bitlength bits into new bytes so the first bit becomes the top bit of the first
        /// output byte, and clears unused trailing bits. The copied bits begin with the low
        /// startbit bits of data[idx]. Bytes past the array end read as zero. Example: {0xAB,
        /// 0xCD}, startbit 4, bitlength 12 gives {0xBC, 0xD0}.
        /// </summary>
        public static byte[] LeftJustifyBits(byte[] data, int idx, int startbit, int bitlength)
    {
        byte[] Converted = new byte[(int)Math.Ceiling(((double)bitlength / 8))];
        UInt16 tmp = 0;
        int Offset = idx;
        int i;

        // Shifting by 16 - startbit and casting to UInt16 keeps only the low startbit bits of the
        // first byte, placed at the top of tmp.
        if(Offset<data.Length) tmp=(UInt16)(data[Offset++]<<(16-startbit));

        for(i=0;i<Converted.Length;i++){
            if(Offset<data.Length) tmp|=(UInt16)(data[Offset++]<<(8-startbit));
            Converted[i]=(byte)(tmp>>8);
            if(i==Converted.Length-1) {
                if((bitlength%8)!=0) {
                    // For a bit length that is not a multiple of 8, only the top bitlength % 8
                    // bits of the last byte are kept. Example: 12 bits give the mask 0xF0.
                    Converted[i]&=(byte)(0xFF<<(8-(bitlength%8)));
                }
            }
            tmp<<=8;
        }

        return Converted;

    }

    /// <summary>
    /// Requires data mode plus valid init time and timestamp records. It flattens epoch pages into
    /// one record list, padding short and invalid pages with empty records so every page before the
    /// last spans a full page's worth of epochs. Timestamps are then assigned at epoch intervals.
    /// </summary>
    public  List<EpochDataRecord> DownloadEpochData(DownloadProgress prog, Object ctx)
    {
        DeviceConfig config;
        List<EpochDataPage> pages;
        List<EpochDataRecord> retval = new List<EpochDataRecord>();
        int i, j;
        DateTime StartTime;
        TimeStamp stamp;
        double CurrentEpoch = 0;
        bool EpochOverrideUsed = false;

        if (!connected)
            throw new TTR_Exception("DownloadEpochData: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        config = GetDeviceConfig();
        if (!config.valid)
            throw new TTR_Exception("DownloadEpochData: Invalid device configuration", TTR_Exception.ERR_DATACORRUPT);

        if (!config.Data_Enable)
            throw new TTR_Exception("DownloadEpochData: Device not configured for Data recorder mode", TTR_Exception.ERR_INVALIDCONFIG);

        InitTime inittime = GetInitTime();
        if (!inittime.valid)
            throw new TTR_Exception("DownloadRawData: Invalid init timestamp", TTR_Exception.ERR_DATACORRUPT);

        StartTime = inittime.Time_Date;

        stamp = GetTimeStamp();
        if (!stamp.valid)
            throw new TTR_Exception("DownloadEpochData: Invalid time stamp", TTR_Exception.ERR_DATACORRUPT);

        pages = DownloadDataPages<EpochDataPage>(prog, ctx);

        // If there are no pages, then just return an empty list
        if (pages.Count == 0) return retval;

        // We will iterate through the pages so that we can fill in all of the 'missing' records

        EpochDataPage page;
        // Integer division gives whole records per page. Example: a 24-bit record gives 2064 / 24
        // = 86.
        int MaxPageRecordCount = (2064 / config.DataRecordBitSize());	// Compute maximum records in a page

        for (i = 0; i < pages.Count; i++)
        {
            page = pages[i];
            if (page.valid)
            {
                foreach (EpochDataRecord rec in page.DataRecords)
                {
                    retval.Add(rec);
                }

                // Only pages before the last are padded, because the last page can still be partly
                // filled.
                if ((page.DataRecords.Count < MaxPageRecordCount) && (i != pages.Count - 1))
                {
                    // This wasn't a full page, fill in to make up for it
                    // But not for last page, since it wasn't full on creation
                    for (j = 0; j < MaxPageRecordCount - page.DataRecords.Count; j++)
                    {
                        retval.Add(new EpochDataRecord());
                    }
                }
            }
            else
            {
                // This wasn't a valid page at all, fill in
                for (j = 0; j < MaxPageRecordCount; j++)
                {
                    retval.Add(new EpochDataRecord());
                }
            }
        }

        // Calculate timestamps

        if (retval.Count > 0)
        {
            StartTime = inittime.Time_Date;
            // Timestamps start at the init time plus Seconds_Since_Init. When Seconds_Till_Epoch
            // is positive, it sets the first gap and config.Epoch sets the rest. Example: 20 and
            // 60 give +0, +20, +80, +140.
            StartTime = StartTime.AddSeconds(stamp.Seconds_Since_Init);
            if (stamp.Seconds_Till_Epoch > 0) EpochOverrideUsed = true;
            foreach (EpochDataRecord rec in retval)
            {
                rec.TimeStamp = StartTime.AddSeconds(CurrentEpoch);
                if (EpochOverrideUsed)
                {
                    CurrentEpoch += stamp.Seconds_Till_Epoch;
                    EpochOverrideUsed = false;
                }
                else
                    CurrentEpoch += config.Epoch;
            }
        }

        return retval;
    }

    public  EpochDataRecord GetEpochDataRecordSample(out int missed, out int recordsize)
    {
        byte[] Packet = new byte[0];
        byte[] Data = new byte[0];
        EpochDataRecord record = new EpochDataRecord();
        int dataCount = 0;

        if (!connected)
            throw new TTR_Exception("GetEpochDataRecordSample: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        // The configuration is fetched, from cache when available, before the command, because
        // ParseDataRecord needs it to decode the record.
        DeviceConfig cfg = GetDeviceConfig();

        missed = 0;
        recordsize = 0;

        ExecuteFunction(CMD_DATA_RECORD, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "GetEpochDataRecordSample", Data);

        // An empty reply means no sample, and the caller gets an unparsed record with missed and
        // recordsize left at 0. Otherwise the reply must be 44 bytes: missed count, value count, a
        // 16-bit record size, then the record from offset 4.
        if (Data.Length != 0)
        {
            if (Data.Length != 44)
                throw new TTR_Exception("GetEpochDataRecordSample: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

            missed = Data[0];
            dataCount = Data[1];
            recordsize = ExtractU16(Data, 2);

            record.ParseDataRecord(cfg, Data, 4, dataCount);
        }

        return record;
    }

    public  List<RawDataRecord> GetSamples()
    {
        int missed;

        if (!connected)
            throw new TTR_Exception("GetSamples: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        // Discards the missed-sample count.
        return GetSamples(out missed);
    }

    public  List<RawDataRecord> GetSamples(out int missed)
    {

        if (!connected)
            throw new TTR_Exception("GetSamples: Device not connected", TTR_Exception.ERR_NOTCONNECTED);


        // Callers polling often can pass a DeviceCal to the next overload to skip this lookup.
        DeviceCal cal = GetDeviceCal();
        return GetSamples(cal, out missed);
    }

    /// <summary>
    /// The reply starts with a 6-byte header: record count, 16-bit missed count, signed raw
    /// temperature and data format. Five bytes per record follow, so 3 records make 21 bytes. The
    /// header is checked before it is read, then the total length. Every record gets the one header
    /// temperature and is calibrated with the reply's data format.
    /// </summary>
    public  List<RawDataRecord> GetSamples(DeviceCal cal, out int missed)
    {
        byte[] Packet = new byte[0];
        byte[] Data = new byte[0];
        int numRecords = 0;
        List<RawDataRecord> retval = new List<RawDataRecord>();
        double temperature = 0;
        int dataformat = 0;

        if (!connected)
            throw new TTR_Exception("GetSamples: Device not connected", TTR_Exception.ERR_NOTCONNECTED);

        ExecuteFunction(CMD_STREAM_SAMPLES, Packet, ref Data);

        hexprint(KERNEL_DEBUG_LEVEL_2, "GetSamples", Data);

        if (Data.Length < 6)
            throw new TTR_Exception("GetSamples: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        numRecords = Data[0];
        missed = ExtractU16(Data, 1);
        temperature = ConvertTemperature(ExtractS16(Data, 3));
        dataformat = Data[5];

        if (Data.Length != (numRecords * 5) + 6)
            throw new TTR_Exception("GetSamples: Invalid response length", TTR_Exception.ERR_INVALIDRESPONSE);

        if (numRecords > 0)
        {
            for (int i = 0; i < numRecords; i++)
            {
                RawDataRecord record = new RawDataRecord();
                record.ParseDataRecord(Data, (i * 5) + 6);
                record.Temperature = temperature;
                record.CalibrateData(cal, dataformat);
                retval.Add(record);
            }

        }

        return retval;
    }



}
}
