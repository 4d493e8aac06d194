using System;

namespace Dormelia
{
    public partial class SensorDevice
    {
        /// <summary>
        /// This is a base class for DataRecord decoding.  This is the base class of
        /// RawDataRecord and EventDataRecord.  This class contoins general information
        /// about a DataRecord
        /// </summary>
        [Serializable]
        public class DataRecord
        {
            /// <summary>
            /// Valid flag
            /// </summary>
            public bool valid;
            /// <summary>
            /// Record's TimeStamp
            /// </summary>
            public DateTime TimeStamp;
            /// <summary>
            /// Record's Data
            /// </summary>
            public byte[] Data;

            public DataRecord()
            {
                valid = false;
                TimeStamp = new DateTime();
                // Data starts empty rather than null, so ToString and derived classes see a
                // zero-length array until StoreData runs.
                Data = new byte[0];
            }

            public override string ToString()
            {
                string szOut = "";

                szOut += string.Format("valid     = {0}\n", valid);
                szOut += string.Format("TimeStamp = {0}\n", TimeStamp.ToString("MM/dd/yyyy HH:mm:ss.ff"));

                return szOut;
            }

            public virtual void ParseDataRecord(byte[] data, int idx)
            {
            }
            public void StoreData(byte[] data, int idx, int count)
            {
                // Throws if fewer than count bytes remain after idx. Data is replaced by a fresh
                // copy of exactly count bytes.
                if (data.Length - idx - count < 0) throw new ttrbase.TTR_Exception("DataRecord: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);

                Data = new byte[count];
                Array.Copy(data, idx, Data, 0, count);
            }
        }
    }
}
