using System;

namespace Dormelia
{
    public partial class SensorDevice
    {
        /// <summary>
        /// Monitor status information reported by the device
        /// </summary>
        public class MonitorInfo
        {
            public byte[] Data;
            /// <summary>
            /// Valid flag
            /// </summary>
            public bool valid = false;
            /// <summary>
            /// These counts hold single bytes and 16-bit unsigned values from the 18-byte status
            /// block.
            /// </summary>
            public int Info_Count = 0;
            public MonitorState State = MonitorState.Idle;
            public DeviceAlerts Alerts = new DeviceAlerts();
            public int Data_Flash_Count = 0; //Flash usage used for storing sampled data
            public int Data_Sample_Count = 0; //Sample count of sampled data
            public int Event_Flash_Count = 0;  //Flash usage used for storing event (trip) data
            public int Event_Sample_Count = 0; //sample count of Event (trip) data

            public MonitorInfo()
            {
            }
            /// <summary>
            /// Convert the object data to a string representation
            /// </summary>
            /// <returns>string representation of the MonitorInfo object</returns>
            public override string ToString()
            {
                string szOut = "";

                szOut += string.Format("valid               = {0}\n", valid);
                szOut += string.Format("Info_Count          = {0}\n", Info_Count);
                szOut += string.Format("State               = {0}\n", State.ToString());
                szOut += Alerts.ToString();
                szOut += string.Format("Data_Flash_Count    = {0}\n", Data_Flash_Count);
                szOut += string.Format("Data_Sample_Count   = {0}\n", Data_Sample_Count);
                szOut += string.Format("Event_Flash_Count   = {0}\n", Event_Flash_Count);
                szOut += string.Format("Event_Sample_Count  = {0}\n", Event_Sample_Count);

                return szOut;
            }
            /// <summary>
            /// This function stores data in the correct data page structure and validates the crc
            /// </summary>
            /// <param name="data"></param>
            /// <param name="idx"></param>
            /// <param name="count"></param>
            /// <returns></returns>
            public bool StoreData(byte[] data, int idx, int count)
            {
                // Throws if fewer than count bytes are available from idx. The copy then stores
                // exactly count bytes, replacing any earlier Data.
                if (data.Length - idx - count < 0) throw new ttrbase.TTR_Exception("StoreData: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                Data = new byte[count];

                Array.Copy(data, idx, Data, 0, count);

                // The first two bytes are the CRC over the remaining count-2 bytes. On a mismatch
                // the copied Data is still kept.
                return (ttrbase.computecrc16(Data, 2, count - 2) == ttrbase.ExtractU16(Data, 0));
            }
            /// <summary>
            /// Parse the received data from the device to populate the structure
            /// </summary>
            /// <param name="data"></param>
            public void ParseMonitorInfo(byte[] data)
            {
                ParseMonitorInfo(data, 0);
            }
            public void ParseMonitorInfo(byte[] pdata, int idx)
            {
                int items = 2;

                // Block layout: 2 CRC, 1 info count, 1 state, three 16-bit alert words, then four
                // 16-bit counters, 18 bytes in all. A CRC failure leaves every field, including
                // valid, unchanged.
                if (StoreData(pdata, idx, 18))
                {
                    Info_Count = Data[items]; items += 1;

                    // The state byte is cast directly, so an unknown value becomes an undefined
                    // MonitorState without any error.
                    State = (SensorDevice.MonitorState)Data[items]; items += 1;

                    Alerts.PrimaryAlerts = ttrbase.ExtractU16(Data, items); items += 2;
                    Alerts.SecondaryAlerts = ttrbase.ExtractU16(Data, items); items += 2;
                    Alerts.Alerts_Global = ttrbase.ExtractU16(Data, items); items += 2;

                    Data_Flash_Count = ttrbase.ExtractU16(Data, items); items += 2;
                    Data_Sample_Count = ttrbase.ExtractU16(Data, items); items += 2;

                    Event_Flash_Count = ttrbase.ExtractU16(Data, items); items += 2;
                    Event_Sample_Count = ttrbase.ExtractU16(Data, items); items += 2;

                    valid = true;
                }
            }
        }
    }
}
