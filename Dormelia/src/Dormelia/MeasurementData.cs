/*
 * Formats one measurement record as text for display and CSV logging, sizes each kind of record,
 * and keeps a copy of received raw bytes. ToString and ToCSVString both switch on the record's
 * Measurement value and print the same group of fields in the same order: ToString as labelled
 * lines, ToCSVString as a comma-joined row. The static CSVHeader returns the matching column names
 * for a kind passed in as an argument, so a header can be written before any record exists.
 * MeasurementLength maps each kind to a fixed count, StoreData copies a slice of a buffer into the
 * Data field, and ParseMeasurementData forwards to its three-argument overload. The
 * MEASUREMENTDATA_ values used as case labels must be distinct compile-time constants.
 */
using System;
using d2xx;


namespace Dormelia
{
public partial class SensorDevice : sdcomm {

    public partial class MeasurementData
    {
        /// <summary>
        /// Builds a readable dump of one record, with one "name = value" line for each field in the
        /// group that Measurement selects. The names match the CSV header columns, except that the
        /// buffer kinds add a g_ prefix.
        /// </summary>
        public override string ToString()
        {
            // This local string named Data hides the Data byte array field that StoreData fills,
            // so inside this method Data always means the text being built, and the field is not
            // read or changed.
            string Data = "";
            // Measurement selects the field group. The groups and their field order here must stay
            // in step with ToCSVString and CSVHeader, so the two text forms describe the same
            // values in the same order.
            switch (Measurement)
            {
                // In the epoch group, the two alert flag words are printed as four upper-case hex
                // digits padded with zeros, so 0x1A prints as 001A, while the counters print in
                // decimal.
                case MEASUREMENTDATA_EPOCH:
                    Data += string.Format("Alert_Flags1           = {0:X4}\n", Alert_Flags1);
                    Data += string.Format("Alert_Flags2           = {0:X4}\n", Alert_Flags2);
                    Data += string.Format("Epoch_Count            = {0}\n", Epoch_Count);
                    Data += string.Format("Epoch_Sample_Count     = {0}\n", Epoch_Sample_Count);
                    Data += string.Format("Epoch_Data_Buffer_Byte = {0}\n", Epoch_Data_Buffer_Byte);
                    Data += string.Format("Epoch_Data_Buffer_Bit  = {0}\n", Epoch_Data_Buffer_Bit);
                    Data += string.Format("Epoch_Record_Size      = {0}\n", Epoch_Record_Size);
                    Data += string.Format("Epoch_First_Sample     = {0}\n", Epoch_First_Sample);
                    break;
                // The X, Y and Z groups have the same nine fields in the same order, with the
                // labels padded so that the equals signs line up within each group.
                case MEASUREMENTDATA_XAS:
                    Data += string.Format("XAS_Epoch_Value           = {0}\n", XAS_Epoch_Value);
                    Data += string.Format("XAS_Epoch_Servo_Level     = {0}\n", XAS_Epoch_Servo_Level);
                    Data += string.Format("XAS_Epoch_Sum             = {0}\n", XAS_Epoch_Sum);
                    Data += string.Format("XAS_Epoch_Average         = {0}\n", XAS_Epoch_Average);
                    Data += string.Format("XAS_Epoch_Min             = {0}\n", XAS_Epoch_Min);
                    Data += string.Format("XAS_Epoch_Max             = {0}\n", XAS_Epoch_Max);
                    Data += string.Format("XAS_Epoch_TC_Max_Duration = {0}\n", XAS_Epoch_TC_Max_Duration);
                    Data += string.Format("XAS_Epoch_TC_Min_Duration = {0}\n", XAS_Epoch_TC_Min_Duration);
                    Data += string.Format("XAS_Epoch_TC_Count        = {0}\n", XAS_Epoch_TC_Count);
                    break;
                case MEASUREMENTDATA_YAS:
                    Data += string.Format("YAS_Epoch_Value           = {0}\n", YAS_Epoch_Value);
                    Data += string.Format("YAS_Epoch_Servo_Level     = {0}\n", YAS_Epoch_Servo_Level);
                    Data += string.Format("YAS_Epoch_Sum             = {0}\n", YAS_Epoch_Sum);
                    Data += string.Format("YAS_Epoch_Average         = {0}\n", YAS_Epoch_Average);
                    Data += string.Format("YAS_Epoch_Min             = {0}\n", YAS_Epoch_Min);
                    Data += string.Format("YAS_Epoch_Max             = {0}\n", YAS_Epoch_Max);
                    Data += string.Format("YAS_Epoch_TC_Max_Duration = {0}\n", YAS_Epoch_TC_Max_Duration);
                    Data += string.Format("YAS_Epoch_TC_Min_Duration = {0}\n", YAS_Epoch_TC_Min_Duration);
                    Data += string.Format("YAS_Epoch_TC_Count        = {0}\n", YAS_Epoch_TC_Count);
                    break;
                case MEASUREMENTDATA_ZAS:
                    Data += string.Format("ZAS_Epoch_Value           = {0}\n", ZAS_Epoch_Value);
                    Data += string.Format("ZAS_Epoch_Servo_Level     = {0}\n", ZAS_Epoch_Servo_Level);
                    Data += string.Format("ZAS_Epoch_Sum             = {0}\n", ZAS_Epoch_Sum);
                    Data += string.Format("ZAS_Epoch_Average         = {0}\n", ZAS_Epoch_Average);
                    Data += string.Format("ZAS_Epoch_Min             = {0}\n", ZAS_Epoch_Min);
                    Data += string.Format("ZAS_Epoch_Max             = {0}\n", ZAS_Epoch_Max);
                    Data += string.Format("ZAS_Epoch_TC_Max_Duration = {0}\n", ZAS_Epoch_TC_Max_Duration);
                    Data += string.Format("ZAS_Epoch_TC_Min_Duration = {0}\n", ZAS_Epoch_TC_Min_Duration);
                    Data += string.Format("ZAS_Epoch_TC_Count        = {0}\n", ZAS_Epoch_TC_Count);
                    break;
                // The VM group has six fields; it has no servo level, min, or separate max and min
                // durations like the axis groups.
                case MEASUREMENTDATA_VM:
                    Data += string.Format("VM_Epoch_AccelV      = {0}\n", VM_Epoch_AccelV);
                    Data += string.Format("VM_Epoch_Max         = {0}\n", VM_Epoch_Max);
                    Data += string.Format("VM_Epoch_Sum         = {0}\n", VM_Epoch_Sum);
                    Data += string.Format("VM_Epoch_Average     = {0}\n", VM_Epoch_Average);
                    Data += string.Format("VM_Epoch_TC_Duration = {0}\n", VM_Epoch_TC_Duration);
                    Data += string.Format("VM_Epoch_TC_Count    = {0}\n", VM_Epoch_TC_Count);
                    break;
                // The three low-pass samples use their default formatting, while the five
                // orientation values are rendered through OrtString().
                case MEASUREMENTDATA_ORT:
                    Data += string.Format("ORT_Epoch_Sample_XLP_G = {0}\n", ORT_Epoch_Sample_XLP_G);
                    Data += string.Format("ORT_Epoch_Sample_YLP_G = {0}\n", ORT_Epoch_Sample_YLP_G);
                    Data += string.Format("ORT_Epoch_Sample_ZLP_G = {0}\n", ORT_Epoch_Sample_ZLP_G);
                    Data += string.Format("ORT_Epoch_Orientation  = {0}\n", ORT_Epoch_Orientation.OrtString());
                    Data += string.Format("ORT_Epoch_Current      = {0}\n", ORT_Epoch_Current.OrtString());
                    Data += string.Format("ORT_Epoch_Old          = {0}\n", ORT_Epoch_Old.OrtString());
                    Data += string.Format("ORT_Epoch_Stable       = {0}\n", ORT_Epoch_Stable.OrtString());
                    Data += string.Format("ORT_Epoch_First        = {0}\n", ORT_Epoch_First.OrtString());
                    Data += string.Format("ORT_Epoch_Durration    = {0}\n", ORT_Epoch_Durration);
                    break;

                // The NZG group prints three values: duration, count and maximum duration.
                case MEASUREMENTDATA_NZG:
                    Data += string.Format("NZG_Epoch_Durration    = {0}\n", NZG_Epoch_Durration);
                    Data += string.Format("NZG_Epoch_Count        = {0}\n", NZG_Epoch_Count);
                    Data += string.Format("NZG_Epoch_MaxDurration = {0}\n", NZG_Epoch_MaxDurration);
                    break;

                // The PW group prints 17 values, grouped as the alert values, the current peak
                // values and the Sig values.
                case MEASUREMENTDATA_PW:
                    Data += string.Format("PW_Epoch_AccelV            = {0}\n", PW_Epoch_AccelV);
                    Data += string.Format("PW_Epoch_NZG_Durration     = {0}\n", PW_Epoch_NZG_Durration);
                    Data += string.Format("PW_Epoch_NZG_Time          = {0}\n", PW_Epoch_NZG_Time);
                    Data += string.Format("PW_Epoch_InPW              = {0}\n", PW_Epoch_InPW);
                    Data += string.Format("PW_Epoch_Alert             = {0}\n", PW_Epoch_Alert);
                    Data += string.Format("PW_Epoch_Alert_Peak        = {0}\n", PW_Epoch_Alert_Peak);
                    Data += string.Format("PW_Epoch_Alert_Durration   = {0}\n", PW_Epoch_Alert_Durration);
                    Data += string.Format("PW_Epoch_Alert_DeltaV      = {0}\n", PW_Epoch_Alert_DeltaV);
                    Data += string.Format("PW_Epoch_Peak              = {0}\n", PW_Epoch_Peak);
                    Data += string.Format("PW_Epoch_Durration         = {0}\n", PW_Epoch_Durration);
                    Data += string.Format("PW_Epoch_DeltaV            = {0}\n", PW_Epoch_DeltaV);
                    Data += string.Format("PW_Epoch_NZG_Accociate     = {0}\n", PW_Epoch_NZG_Accociate);
                    Data += string.Format("PW_Epoch_Sig_Update        = {0}\n", PW_Epoch_Sig_Update);
                    Data += string.Format("PW_Epoch_Sig_Peak          = {0}\n", PW_Epoch_Sig_Peak);
                    Data += string.Format("PW_Epoch_Sig_Durration     = {0}\n", PW_Epoch_Sig_Durration);
                    Data += string.Format("PW_Epoch_Sig_DeltaV        = {0}\n", PW_Epoch_Sig_DeltaV);
                    Data += string.Format("PW_Epoch_Sig_NZG_Accociate = {0}\n", PW_Epoch_Sig_NZG_Accociate);
                    break;

                // The TEMP, BUTTON and VBAT kinds print a fixed placeholder with no trailing
                // newline, unlike the field lines of the other cases.
                case MEASUREMENTDATA_TEMP:
                    Data += "No Measurement Data";
                    break;

                case MEASUREMENTDATA_BUTTON:
                    Data += "No Measurement Data";
                    break;

                case MEASUREMENTDATA_VBAT:
                    Data += "No Measurement Data";
                    break;

                // The calibration group prints the three offsets first and then the three slopes,
                // in X, Y, Z order.
                case MEASUREMENTDATA_CALIBRATION:
                    Data += string.Format("X_Offset = {0}\n", X_Offset);
                    Data += string.Format("Y_Offset = {0}\n", Y_Offset);
                    Data += string.Format("Z_Offset = {0}\n", Z_Offset);
                    Data += string.Format("X_Slope  = {0}\n", X_Slope);
                    Data += string.Format("Y_Slope  = {0}\n", Y_Slope);
                    Data += string.Format("Z_Slope  = {0}\n", Z_Slope);
                    break;

                // The event group prints nine values. The last three are the head, count and tail
                // positions of the pre-buffer.
                case MEASUREMENTDATA_EVENT:
                    Data += string.Format("ER_Event_Start_Time       = {0}\n", ER_Event_Start_Time);
                    Data += string.Format("ER_Event_Start_Ticks      = {0}\n", ER_Event_Start_Ticks);
                    Data += string.Format("ER_Event_Trigered         = {0}\n", ER_Event_Trigered);
                    Data += string.Format("ER_Event_Last_Trigered    = {0}\n", ER_Event_Last_Trigered);
                    Data += string.Format("ER_Event_Time             = {0}\n", ER_Event_Time);
                    Data += string.Format("ER_Event_Motion_Durration = {0}\n", ER_Event_Motion_Durration);
                    Data += string.Format("ER_Event_PreBuffer_Head   = {0}\n", ER_Event_PreBuffer_Head);
                    Data += string.Format("ER_Event_PreBuffer_Count  = {0}\n", ER_Event_PreBuffer_Count);
                    Data += string.Format("ER_Event_PreBuffer_Tail   = {0}\n", ER_Event_PreBuffer_Tail);
                    break;

                // Each buffer kind prints one line per element, so the output follows the array's
                // real Length rather than a fixed size. For example, a 3-element array gives lines
                // indexed [0] to [2].
                case MEASUREMENTDATA_EVENTBUFFER_X:
                    for (int i = 0; i < ER_Event_PreBuffer_X.Length; i++)
                    {
                        Data += string.Format("g_ER_Event_PreBuffer_X[{0}] = {1}\n", i, ER_Event_PreBuffer_X[i]);
                    }
                    break;

                case MEASUREMENTDATA_EVENTBUFFER_Y:
                    for (int i = 0; i < ER_Event_PreBuffer_Y.Length; i++)
                    {
                        Data += string.Format("g_ER_Event_PreBuffer_Y[{0}] = {1}\n", i, ER_Event_PreBuffer_Y[i]);
                    }
                    break;

                case MEASUREMENTDATA_EVENTBUFFER_Z:
                    for (int i = 0; i < ER_Event_PreBuffer_Z.Length; i++)
                    {
                        Data += string.Format("g_ER_Event_PreBuffer_Z[{0}] = {1}\n", i, ER_Event_PreBuffer_Z[i]);
                    }
                    break;

                // Any other Measurement value, including one never set to a known constant, yields
                // a placeholder text instead of an exception.
                default:
                    Data += "No Measurement Selected";
                    break;
            }
            // Lines end with a bare \n, not Environment.NewLine, and the text for a placeholder
            // kind has no line end at all.
            return Data;
        }

        /// <summary>
        /// Builds one CSV row for the current Measurement, with fields in the same order as
        /// ToString and as the names CSVHeader gives for that kind. Values are joined by a bare
        /// comma with no trailing separator, so an NZG row with 12, 4 and 30 reads 12,4,30.
        /// </summary>
        public string ToCSVString()
        {
            string Data = "";
            switch (Measurement)
            {
                // The alert flags keep the X4 hex form here too, so a reader must parse these two
                // columns as hexadecimal; 00FF means 255, not 0xFF read as decimal.
                case MEASUREMENTDATA_EPOCH:
                    Data += string.Format("{0:X4},", Alert_Flags1);
                    Data += string.Format("{0:X4},", Alert_Flags2);
                    Data += string.Format("{0},", Epoch_Count);
                    Data += string.Format("{0},", Epoch_Sample_Count);
                    Data += string.Format("{0},", Epoch_Data_Buffer_Byte);
                    Data += string.Format("{0},", Epoch_Data_Buffer_Bit);
                    Data += string.Format("{0},", Epoch_Record_Size);
                    // The last field of each group has no comma. Adding a field means moving the
                    // comma to the new last field and adding its name to CSVHeader at the same
                    // position.
                    Data += string.Format("{0}", Epoch_First_Sample);
                    break;
                case MEASUREMENTDATA_XAS:
                    Data += string.Format("{0},", XAS_Epoch_Value);
                    Data += string.Format("{0},", XAS_Epoch_Servo_Level);
                    Data += string.Format("{0},", XAS_Epoch_Sum);
                    Data += string.Format("{0},", XAS_Epoch_Average);
                    Data += string.Format("{0},", XAS_Epoch_Min);
                    Data += string.Format("{0},", XAS_Epoch_Max);
                    Data += string.Format("{0},", XAS_Epoch_TC_Max_Duration);
                    Data += string.Format("{0},", XAS_Epoch_TC_Min_Duration);
                    Data += string.Format("{0}", XAS_Epoch_TC_Count);
                    break;
                case MEASUREMENTDATA_YAS:
                    Data += string.Format("{0},", YAS_Epoch_Value);
                    Data += string.Format("{0},", YAS_Epoch_Servo_Level);
                    Data += string.Format("{0},", YAS_Epoch_Sum);
                    Data += string.Format("{0},", YAS_Epoch_Average);
                    Data += string.Format("{0},", YAS_Epoch_Min);
                    Data += string.Format("{0},", YAS_Epoch_Max);
                    Data += string.Format("{0},", YAS_Epoch_TC_Max_Duration);
                    Data += string.Format("{0},", YAS_Epoch_TC_Min_Duration);
                    Data += string.Format("{0}", YAS_Epoch_TC_Count);
                    break;
                case MEASUREMENTDATA_ZAS:
                    Data += string.Format("{0},", ZAS_Epoch_Value);
                    Data += string.Format("{0},", ZAS_Epoch_Servo_Level);
                    Data += string.Format("{0},", ZAS_Epoch_Sum);
                    Data += string.Format("{0},", ZAS_Epoch_Average);
                    Data += string.Format("{0},", ZAS_Epoch_Min);
                    Data += string.Format("{0},", ZAS_Epoch_Max);
                    Data += string.Format("{0},", ZAS_Epoch_TC_Max_Duration);
                    Data += string.Format("{0},", ZAS_Epoch_TC_Min_Duration);
                    Data += string.Format("{0}", ZAS_Epoch_TC_Count);
                    break;
                case MEASUREMENTDATA_VM:
                    Data += string.Format("{0},", VM_Epoch_AccelV);
                    Data += string.Format("{0},", VM_Epoch_Max);
                    Data += string.Format("{0},", VM_Epoch_Sum);
                    Data += string.Format("{0},", VM_Epoch_Average);
                    Data += string.Format("{0},", VM_Epoch_TC_Duration);
                    Data += string.Format("{0}", VM_Epoch_TC_Count);
                    break;
                // OrtString() output goes into the row without quoting, so the row splits into the
                // expected nine columns only when those strings contain no commas.
                case MEASUREMENTDATA_ORT:
                    Data += string.Format("{0},", ORT_Epoch_Sample_XLP_G);
                    Data += string.Format("{0},", ORT_Epoch_Sample_YLP_G);
                    Data += string.Format("{0},", ORT_Epoch_Sample_ZLP_G);
                    Data += string.Format("{0},", ORT_Epoch_Orientation.OrtString());
                    Data += string.Format("{0},", ORT_Epoch_Current.OrtString());
                    Data += string.Format("{0},", ORT_Epoch_Old.OrtString());
                    Data += string.Format("{0},", ORT_Epoch_Stable.OrtString());
                    Data += string.Format("{0},", ORT_Epoch_First.OrtString());
                    Data += string.Format("{0}", ORT_Epoch_Durration);
                    break;
                case MEASUREMENTDATA_NZG:
                    Data += string.Format("{0},", NZG_Epoch_Durration);
                    Data += string.Format("{0},", NZG_Epoch_Count);
                    Data += string.Format("{0}", NZG_Epoch_MaxDurration);
                    break;
                case MEASUREMENTDATA_PW:
                    Data += string.Format("{0},", PW_Epoch_AccelV);
                    Data += string.Format("{0},", PW_Epoch_NZG_Durration);
                    Data += string.Format("{0},", PW_Epoch_NZG_Time);
                    Data += string.Format("{0},", PW_Epoch_InPW);
                    Data += string.Format("{0},", PW_Epoch_Alert);
                    Data += string.Format("{0},", PW_Epoch_Alert_Peak);
                    Data += string.Format("{0},", PW_Epoch_Alert_Durration);
                    Data += string.Format("{0},", PW_Epoch_Alert_DeltaV);
                    Data += string.Format("{0},", PW_Epoch_Peak);
                    Data += string.Format("{0},", PW_Epoch_Durration);
                    Data += string.Format("{0},", PW_Epoch_DeltaV);
                    Data += string.Format("{0},", PW_Epoch_NZG_Accociate);
                    Data += string.Format("{0},", PW_Epoch_Sig_Update);
                    Data += string.Format("{0},", PW_Epoch_Sig_Peak);
                    Data += string.Format("{0},", PW_Epoch_Sig_Durration);
                    Data += string.Format("{0},", PW_Epoch_Sig_DeltaV);
                    Data += string.Format("{0}", PW_Epoch_Sig_NZG_Accociate);
                    break;

                // The placeholder kinds write their text as a single column in place of data
                // values.
                case MEASUREMENTDATA_TEMP:
                    Data += "No Measurement Data";
                    break;

                case MEASUREMENTDATA_BUTTON:
                    Data += "No Measurement Data";
                    break;

                case MEASUREMENTDATA_VBAT:
                    Data += "No Measurement Data";
                    break;

                case MEASUREMENTDATA_CALIBRATION:
                    Data += string.Format("{0},", X_Offset);
                    Data += string.Format("{0},", Y_Offset);
                    Data += string.Format("{0},", Z_Offset);
                    Data += string.Format("{0},", X_Slope);
                    Data += string.Format("{0},", Y_Slope);
                    Data += string.Format("{0}", Z_Slope);
                    break;

                case MEASUREMENTDATA_EVENT:
                    Data += string.Format("{0},", ER_Event_Start_Time);
                    Data += string.Format("{0},", ER_Event_Start_Ticks);
                    Data += string.Format("{0},", ER_Event_Trigered);
                    Data += string.Format("{0},", ER_Event_Last_Trigered);
                    Data += string.Format("{0},", ER_Event_Time);
                    Data += string.Format("{0},", ER_Event_Motion_Durration);
                    Data += string.Format("{0},", ER_Event_PreBuffer_Head);
                    Data += string.Format("{0},", ER_Event_PreBuffer_Count);
                    Data += string.Format("{0}", ER_Event_PreBuffer_Tail);
                    break;

                case MEASUREMENTDATA_EVENTBUFFER_X:
                    // A comma is added only when another element follows. For an array holding 5,
                    // 6 and 7, the text grows 5, then 5,6, then 5,6,7. An empty array leaves the
                    // row empty.
                    for (int i = 0; i < ER_Event_PreBuffer_X.Length; i++)
                    {
                        Data += string.Format("{0}", ER_Event_PreBuffer_X[i]);
                        if ((i + 1) < ER_Event_PreBuffer_X.Length)
                            Data += ",";
                    }
                    break;
                case MEASUREMENTDATA_EVENTBUFFER_Y:
                    for (int i = 0; i < ER_Event_PreBuffer_Y.Length; i++)
                    {
                        Data += string.Format("{0}", ER_Event_PreBuffer_Y[i]);
                        if ((i + 1) < ER_Event_PreBuffer_Y.Length)
                            Data += ",";
                    }
                    break;

                case MEASUREMENTDATA_EVENTBUFFER_Z:
                    for (int i = 0; i < ER_Event_PreBuffer_Z.Length; i++)
                    {
                        Data += string.Format("{0}", ER_Event_PreBuffer_Z[i]);
                        if ((i + 1) < ER_Event_PreBuffer_Z.Length)
                            Data += ",";
                    }
                    break;
                // An unknown Measurement gives a one-column placeholder, matching CSVHeader's
                // default text.
                default:
                    Data += "No Measurement Selected";
                    break;
            }
            // The row is returned without a line end, so the caller adds one per row.
            return Data;
        }

        /// <summary>
        /// Takes the kind as Meas instead of reading Measurement, so it can be called without an
        /// instance. Names are separated by a comma and a space, while ToCSVString rows use a bare
        /// comma, so a reader that keeps spaces sees every name after the first with a leading
        /// blank.
        /// </summary>
        public static string CSVHeader(int Meas)
        {
            string Data = "";
            // The builder is only used by the three buffer cases; every other case assigns a
            // literal straight to Data.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            switch (Meas)
            {
                case MEASUREMENTDATA_EPOCH:
                    Data = "Alert_Flags1, Alert_Flags2, Epoch_Count, Epoch_Sample_Count, Epoch_Data_Buffer_Byte, Epoch_Data_Buffer_Bit, Epoch_Record_Size, Epoch_First_Sample";
                    break;
                case MEASUREMENTDATA_XAS:
                    Data = "XAS_Epoch_Value, XAS_Epoch_Servo_Level, XAS_Epoch_Sum, XAS_Epoch_Average, XAS_Epoch_Min, XAS_Epoch_Max, XAS_Epoch_TC_Max_Duration, XAS_Epoch_TC_Min_Duration, XAS_Epoch_TC_Count";
                    break;
                case MEASUREMENTDATA_YAS:
                    Data = "YAS_Epoch_Value, YAS_Epoch_Servo_Level, YAS_Epoch_Sum, YAS_Epoch_Average, YAS_Epoch_Min, YAS_Epoch_Max, YAS_Epoch_TC_Max_Duration, YAS_Epoch_TC_Min_Duration, YAS_Epoch_TC_Count";
                    break;
                case MEASUREMENTDATA_ZAS:
                    Data = "ZAS_Epoch_Value, ZAS_Epoch_Servo_Level, ZAS_Epoch_Sum, ZAS_Epoch_Average, ZAS_Epoch_Min, ZAS_Epoch_Max, ZAS_Epoch_TC_Max_Duration, ZAS_Epoch_TC_Min_Duration, ZAS_Epoch_TC_Count";
                    break;
                case MEASUREMENTDATA_VM:
                    Data = "VM_Epoch_AccelV, VM_Epoch_Max, VM_Epoch_Sum, VM_Epoch_Average, VM_Epoch_TC_Duration, VM_Epoch_TC_Count";
                    break;
                case MEASUREMENTDATA_ORT:
                    Data = "ORT_Epoch_Sample_XLP_G, ORT_Epoch_Sample_YLP_G, ORT_Epoch_Sample_ZLP_G, ORT_Epoch_Orientation, ORT_Epoch_Current, ORT_Epoch_Old, ORT_Epoch_Stable, ORT_Epoch_First, ORT_Epoch_Durration";
                    break;
                case MEASUREMENTDATA_NZG:
                    Data = "NZG_Epoch_Durration, NZG_Epoch_Count, NZG_Epoch_MaxDurration";
                    break;
                case MEASUREMENTDATA_PW:
                    Data = "PW_Epoch_AccelV, PW_Epoch_NZG_Durration, PW_Epoch_NZG_Time, PW_Epoch_InPW, PW_Epoch_Alert, PW_Epoch_Alert_Peak, PW_Epoch_Alert_Durration, PW_Epoch_Alert_DeltaV, PW_Epoch_Peak, PW_Epoch_Durration, PW_Epoch_DeltaV, PW_Epoch_NZG_Accociate, PW_Epoch_Sig_Update, PW_Epoch_Sig_Peak, PW_Epoch_Sig_Durration, PW_Epoch_Sig_DeltaV, PW_Epoch_Sig_NZG_Accociate";
                    break;
                // The placeholder kinds return the same text that ToCSVString writes for them, so
                // header and row each have one matching column.
                case MEASUREMENTDATA_TEMP:
                    Data = "No Measurement Data";
                    break;

                case MEASUREMENTDATA_BUTTON:
                    Data = "No Measurement Data";
                    break;

                case MEASUREMENTDATA_VBAT:
                    Data = "No Measurement Data";
                    break;

                case MEASUREMENTDATA_CALIBRATION:
                    Data = "X_Offset, Y_Offset, Z_Offset, X_Slope, Y_Slope, Z_Slope";
                    break;

                case MEASUREMENTDATA_EVENT:
                    Data = "ER_Event_Start_Time, ER_Event_Start_Ticks, ER_Event_Trigered, ER_Event_Last_Trigered, ER_Event_Time, ER_Event_Motion_Durration, ER_Event_PreBuffer_Head, ER_Event_PreBuffer_Count, ER_Event_PreBuffer_Tail";
                    break;

                // Buffer headers always list exactly 100 names, indexed 0 to 99, whatever the
                // length of the buffer arrays. A header and a ToCSVString row line up column for
                // column only when the array holds 100 elements.
                case MEASUREMENTDATA_EVENTBUFFER_X:
                    for (int i = 0; i < 100; i++)
                    {

                        builder.AppendFormat("ER_Event_PreBuffer_X[{0}]", i);
                        // The separator is added for i from 0 to 98, so the header ends with
                        // ER_Event_PreBuffer_X[99] and has no trailing comma.
                        if ((i + 1) < 100)
                            builder.Append(",");
                    }
                    // Each call creates its own builder, and each case uses it once, so one axis's
                    // header never carries names from another.
                    Data = builder.ToString();
                    break;
                case MEASUREMENTDATA_EVENTBUFFER_Y:
                    for (int i = 0; i < 100; i++)
                    {

                        builder.AppendFormat("ER_Event_PreBuffer_Y[{0}]", i);
                        if ((i + 1) < 100)
                            builder.Append(",");
                    }
                    Data = builder.ToString();
                    break;

                case MEASUREMENTDATA_EVENTBUFFER_Z:
                    for (int i = 0; i < 100; i++)
                    {

                        builder.AppendFormat("ER_Event_PreBuffer_Z[{0}]", i);
                        if ((i + 1) < 100)
                            builder.Append(",");
                    }
                    Data = builder.ToString();
                    break;


                // Any unknown Meas gives the same placeholder as the default branches of the
                // instance methods.
                default:
                    Data = "No Measurement Selected";
                    break;
            }
            return Data;
        }

        /// <summary>
        /// Returns a fixed count for a kind, taken only from the meas argument. No instance field
        /// is read, so the result does not depend on this record's own Measurement. TEMP, BUTTON,
        /// VBAT and any unknown value all give 0, so this result alone cannot tell an unknown kind
        /// from one that carries no data.
        /// </summary>
        public int MeasurementLength(int meas)
        {
            switch (meas)
            {
                case MEASUREMENTDATA_EPOCH:
                    return 14;
                // The X, Y and Z groups share the same size of 18, as they share the same nine
                // fields.
                case MEASUREMENTDATA_XAS:
                    return 18;
                case MEASUREMENTDATA_YAS:
                    return 18;
                case MEASUREMENTDATA_ZAS:
                    return 18;
                case MEASUREMENTDATA_VM:
                    return 13;
                case MEASUREMENTDATA_ORT:
                    return 12;
                case MEASUREMENTDATA_NZG:
                    return 3;
                case MEASUREMENTDATA_PW:
                    // PW has the largest fixed size of the non-buffer kinds, at 28.
                    return 28;
                case MEASUREMENTDATA_TEMP:
                    return 0;
                case MEASUREMENTDATA_BUTTON:
                    return 0;
                case MEASUREMENTDATA_VBAT:
                    return 0;
                case MEASUREMENTDATA_CALIBRATION:
                    return 12;
                case MEASUREMENTDATA_EVENT:
                    return 16;
                case MEASUREMENTDATA_EVENTBUFFER_X:
                    // Each buffer kind returns 200, twice the 100 columns that CSVHeader lists for
                    // it.
                    return 200;
                case MEASUREMENTDATA_EVENTBUFFER_Y:
                    return 200;
                case MEASUREMENTDATA_EVENTBUFFER_Z:
                    return 200;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Copies count bytes from data, starting at idx, into a new array stored in the Data
        /// field, replacing any earlier contents. Because the bytes are copied, later changes to
        /// the caller's buffer do not reach this record.
        /// </summary>
        public void StoreData(byte[] data, int idx, int count)
        {
            // The check needs idx + count to fit inside data. With a 10-byte buffer, idx 4 and
            // count 6 pass (10 - 4 - 6 = 0), but count 7 gives -1 and throws TTR_Exception with
            // ERR_INVALIDPARAMETER. A null data throws at Length before this check. Negative idx
            // or count are not tested here: a negative count fails at the allocation with
            // OverflowException, and a negative idx fails at Array.Copy.
            if ((data.Length - idx - count) < 0)
                throw new ttrbase.TTR_Exception("StoreData: Invalid Parameter data length", ttrbase.TTR_Exception.ERR_INVALIDPARAMETER);
            // Data is replaced before the copy, so if Array.Copy throws, Data already holds a
            // zeroed array of count bytes. A count of 0 leaves Data as an empty array.
            Data = new byte[count];
            Array.Copy(data, idx, Data, 0, count);
        }
        /// <summary>
        /// Passes meas and data to the three-argument ParseMeasurementData with 0 as the third
        /// argument. This method itself does not read the Data field that StoreData fills.
        /// </summary>
        public void ParseMeasurementData(int meas, byte[] data)
        {
            ParseMeasurementData(meas, data, 0);
        }
    }
}
}
