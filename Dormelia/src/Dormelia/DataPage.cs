using System;

namespace Dormelia
{
    public partial class SensorDevice
    {
        /// <summary>
        /// This is a base class for DataPage decoding.  This base class just stores the 
        /// received bytes from the device.
        /// </summary>
        public class DataPage
        {
            /// <summary>
            /// Valid flag
            /// </summary>
            public bool valid;
            /// <summary>
            /// Page number in flash
            /// </summary>
            public int PageNumber;
            /// <summary>
            /// Number of records in the page
            /// </summary>
            public int Count;
            /// <summary>
            /// Storage of the page's data
            /// </summary>
            public byte[] Data;

            public DataPage()
            {
                valid = false;
                PageNumber = 0;
                Count = 0;
                // Every page is 264 bytes: 2 CRC, 2 page number, 2 record count, then the page
                // payload.
                Data = new byte[264];
            }

            /// <summary>
            /// Equality compares only the raw bytes, not valid, PageNumber or Count. Two nulls are
            /// equal, and one null is not.
            /// </summary>
            private static bool comparequal(DataPage P1, DataPage P2)
            {
                if (Object.ReferenceEquals(P1, P2)) return true;
                if (((object)P1 == null) || ((object)P2 == null)) return false;
                if (P1.Data.Length != P2.Data.Length) return false;
                for (int i = 0; i < P1.Data.Length; i++) if (P1.Data[i] != P2.Data[i]) return false;

                return true;
            }
            public static bool operator ==(DataPage P1, DataPage P2)
            {
                return comparequal(P1, P2);
            }
            public static bool operator !=(DataPage P1, DataPage P2)
            {
                return !comparequal(P1, P2);
            }
            /// <summary>
            /// Ordering uses PageNumber first and Count second. It is not consistent with ==
            /// because == compares bytes, so &gt;= can be true when both fields differ.
            /// </summary>
            public static bool operator >(DataPage P1, DataPage P2)
            {
                if (P1.PageNumber > P2.PageNumber) return true;
                if (P1.PageNumber == P2.PageNumber) if (P1.Count > P2.Count) return true;
                return false;
            }
            public static bool operator <(DataPage P1, DataPage P2)
            {
                if (P1.PageNumber < P2.PageNumber) return true;
                if (P1.PageNumber == P2.PageNumber) if (P1.Count < P2.Count) return true;
                return false;
            }
            public static bool operator >=(DataPage P1, DataPage P2)
            {
                return (P1 > P2 || P1 == P2);
            }
            public static bool operator <=(DataPage P1, DataPage P2)
            {
                return (P1 < P2 || P1 == P2);
            }

            public override bool Equals(Object obj)
            {
                return (this == (obj as DataPage));
            }
            /// <summary>
            /// The hash is taken over the raw bytes, as Equals is, so equal pages share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                HashCode hash = new HashCode();
                hash.AddBytes(Data);
                return hash.ToHashCode();
            }
            public override string ToString()
            {
                string szOut = "";

                szOut += string.Format("valid      = {0}\n", valid);
                szOut += string.Format("PageNumber = {0}\n", PageNumber);
                szOut += string.Format("Count      = {0}\n", Count);

                return szOut;
            }

            public virtual bool ParseDataPage(DeviceConfig config, byte[] data, int idx)
            {
                ushort calcrc = 0;
                ushort crc = 0;
 
                // The buffer is reused: the new bytes overwrite Data before the CRC is checked,
                // even if the check then fails.
                if (data.Length - idx - 264 < 0) throw new ttrbase.TTR_Exception("DataPage: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
                Array.Copy(data, idx, Data, 0, 264);

                calcrc = ttrbase.computecrc16(Data, 2, 262);
                crc = ttrbase.ExtractU16(Data, 0);

                // PageNumber and Count are updated only when the CRC matches. A failed page keeps
                // its previous values.
                if (crc == calcrc)
                {
                    PageNumber = ttrbase.ExtractU16(Data, 2);
                    Count = ttrbase.ExtractU16(Data, 4);

                    valid = true;
                }
                else
                {
                    valid = false;
                }

                return valid;
            }
        }
    }
}
