/*
 * Holds eleven boolean flags, one per device block name, and fills them from an 11-byte run of a
 * reply buffer. ParseDeviceCRC reads one byte per flag, starting at a caller-given offset, in a
 * fixed wire order that differs from the order the fields are declared in. ToString prints the
 * flags in declaration order, one per line.
 */
using System.Xml.Serialization;
using System.Windows;

namespace Dormelia
{
    public partial class SensorDevice : sdcomm
    {
        #region DeviceCRC
        public class DeviceCRC
        {
            public bool cal_crc;
            public bool devinfo_crc;
            public bool devinfo2_crc;
            public bool devcaps_crc;
            public bool devcaps2_crc;
            public bool config_crc;
            public bool timestamp_crc;
            public bool trackinfo1_crc;
            public bool trackinfo2_crc;
            public bool password_crc;
            public bool inittime_crc;

            /// <summary>
            /// Every flag starts false, so an instance that was never parsed reports false for each
            /// block.
            /// </summary>
            public DeviceCRC()
            {
                cal_crc = false;
                devinfo_crc = false;
                devinfo2_crc = false;
                devcaps_crc = false;
                devcaps2_crc = false;
                config_crc = false;
                timestamp_crc = false;
                trackinfo1_crc = false;
                trackinfo2_crc = false;
                password_crc = false;
                inittime_crc = false;
            }

            /// <summary>
            /// The flags are listed in declaration order, not in the byte order ParseDeviceCRC
            /// reads them in.
            /// </summary>
            public override string ToString()
            {
                string s = "";
                s += string.Format("cal_crc        = {0}\n", this.cal_crc);
                s += string.Format("devinfo_crc    = {0}\n", this.devinfo_crc);
                s += string.Format("devinfo2_crc   = {0}\n", this.devinfo2_crc);
                s += string.Format("devcaps_crc    = {0}\n", this.devcaps_crc);
                s += string.Format("devcaps2_crc   = {0}\n", this.devcaps2_crc);
                s += string.Format("config_crc     = {0}\n", this.config_crc);
                s += string.Format("timestamp_crc  = {0}\n", this.timestamp_crc);
                s += string.Format("trackinfo1_crc = {0}\n", this.trackinfo1_crc);
                s += string.Format("trackinfo2_crc = {0}\n", this.trackinfo2_crc);
                s += string.Format("password_crc   = {0}\n", this.password_crc);
                s += string.Format("inittime_crc   = {0}\n", this.inittime_crc);
                return s;
            }

            /// <summary>
            /// Parses from the start of the buffer, so the buffer needs at least 11 bytes.
            /// </summary>
            public void ParseDeviceCRC(byte[] data)
            {
                this.ParseDeviceCRC(data, 0);
            }

            public void ParseDeviceCRC(byte[] data, int idx)
            {
                // The check accepts any idx with idx + 11 <= data.Length; for a 20-byte buffer the
                // largest accepted idx is 9.
                if (data.Length - idx - 11 < 0)
                    throw new ttrbase.TTR_Exception("ParseDeviceStatus: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                // Wire order is cal, devinfo, config, timestamp, trackinfo1, trackinfo2 and
                // password at offsets 0 to 6, then devcaps, inittime, devinfo2 and devcaps2 at 7
                // to 10. Keep these offsets matched to the byte layout, not to the field list.
                this.cal_crc = ttrbase.ExtractBoolU8(data, idx);
                this.devinfo_crc = ttrbase.ExtractBoolU8(data, idx + 1);
                this.config_crc = ttrbase.ExtractBoolU8(data, idx + 2);
                this.timestamp_crc = ttrbase.ExtractBoolU8(data, idx + 3);
                this.trackinfo1_crc = ttrbase.ExtractBoolU8(data, idx + 4);
                this.trackinfo2_crc = ttrbase.ExtractBoolU8(data, idx + 5);
                this.password_crc = ttrbase.ExtractBoolU8(data, idx + 6);
                this.devcaps_crc = ttrbase.ExtractBoolU8(data, idx + 7);
                this.inittime_crc = ttrbase.ExtractBoolU8(data, idx + 8);
                this.devinfo2_crc = ttrbase.ExtractBoolU8(data, idx + 9);
                this.devcaps2_crc = ttrbase.ExtractBoolU8(data, idx + 10);
            }
            

        }
        #endregion
    }
}
