/*
 * Holds the configuration data for SensorDevice. DeviceMeasurements and DeviceAlerts store which
 * items are enabled as 16-bit bitmasks, and their boolean properties read and write those masks.
 * DeviceConfig puts one instance of each together with the per-axis XAS/YAS/ZAS, VM, ORT, NZG, PW,
 * ER and TEMP settings and their defaults. Each setter ORs its bit into the backing ushort or ANDs
 * it out, so the raw masks and the properties are two views of the same value. MeasurementBitSize
 * and AlertBitSize turn the enabled set into a bit count, MeasurementString and AlertString turn
 * it into a readable list, and ToString dumps the masks and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dormelia
{
	public partial class SensorDevice : sdcomm
	{
		#region Constants

		/// <summary>
		/// Measurement selection split over two ushort masks. The X, Y, Z and VM threshold counts,
		/// the button press and the battery voltage live in SecondaryMeasurements. Everything else
		/// lives in PrimaryMeasurements.
		/// </summary>
		[Serializable]
		public class DeviceMeasurements
		{
			/// <summary>
			/// Nothing to set up here: both masks start at zero through their field initializers,
			/// so a new instance has no measurement enabled.
			/// </summary>
			public DeviceMeasurements()
			{

			}

			#region Constants

			/// <summary>
			/// The primary flags use all 16 bits, from 0x0001 up to 0x8000. The MEASUREMENT2_*
			/// values below reuse the same low bit values, for example MEASUREMENT2_BUTTON_PRESS
			/// equals MEASUREMENT1_XAS_MAX, so a constant must only be combined with the mask its
			/// prefix names.
			/// </summary>
			public const ushort MEASUREMENT1_XAS_MAX					= 0x0001;
			public const ushort MEASUREMENT1_XAS_MIN					= 0x0002;
			public const ushort MEASUREMENT1_XAS_AVERAGE				= 0x0004;
			public const ushort MEASUREMENT1_YAS_MAX					= 0x0008;
			public const ushort MEASUREMENT1_YAS_MIN					= 0x0010;
			public const ushort MEASUREMENT1_YAS_AVERAGE				= 0x0020;
			public const ushort MEASUREMENT1_ZAS_MAX					= 0x0040;
			public const ushort MEASUREMENT1_ZAS_MIN					= 0x0080;
			public const ushort MEASUREMENT1_ZAS_AVERAGE				= 0x0100;
			public const ushort MEASUREMENT1_VM_MAX						= 0x0200;
			public const ushort MEASUREMENT1_VM_AVERAGE					= 0x0400;
			public const ushort MEASUREMENT1_ORIENTATION				= 0x0800;
			public const ushort MEASUREMENT1_TEMPERATURE				= 0x1000;
			public const ushort MEASUREMENT1_NZG_COUNT					= 0x2000;
			public const ushort MEASUREMENT1_NZG_MAX_DURATION			= 0x4000;
			public const ushort MEASUREMENT1_PW							= 0x8000;
			/// <summary>
			/// Secondary flags use only the low six bits, 0x0001 to 0x0020. The upper ten bits have
			/// no property.
			/// </summary>
			public const ushort MEASUREMENT2_BUTTON_PRESS				= 0x0001;
			public const ushort MEASUREMENT2_BATTERY_VOLTAGE			= 0x0002;
			public const ushort MEASUREMENT2_XAS_TC						= 0x0004;
			public const ushort MEASUREMENT2_YAS_TC						= 0x0008;
			public const ushort MEASUREMENT2_ZAS_TC						= 0x0010;
			public const ushort MEASUREMENT2_VM_TC						= 0x0020;
		
			/// <summary>
			/// Bit widths added by MeasurementBitSize for each enabled flag. The *_TC_COUNT_SIZE
			/// entries carry the MEASUREMENT2 prefix because their flags sit in
			/// SecondaryMeasurements.
			/// </summary>
			public const int MEASUREMENT1_XAS_MAX_SIZE					= 12;
			public const int MEASUREMENT1_XAS_MIN_SIZE					= 12;
			public const int MEASUREMENT1_XAS_AVERAGE_SIZE				= 12;
			public const int MEASUREMENT2_XAS_TC_COUNT_SIZE				= 12;
			public const int MEASUREMENT1_YAS_MAX_SIZE					= 12;
			public const int MEASUREMENT1_YAS_MIN_SIZE					= 12;
			public const int MEASUREMENT1_YAS_AVERAGE_SIZE				= 12;
			public const int MEASUREMENT2_YAS_TC_COUNT_SIZE				= 12;
			public const int MEASUREMENT1_ZAS_MAX_SIZE					= 12;
			public const int MEASUREMENT1_ZAS_MIN_SIZE					= 12;
			public const int MEASUREMENT1_ZAS_AVERAGE_SIZE				= 12;
			public const int MEASUREMENT2_ZAS_TC_COUNT_SIZE				= 12;
			public const int MEASUREMENT1_VM_MAX_SIZE					= 12;
			public const int MEASUREMENT1_VM_AVERAGE_SIZE				= 12;
			public const int MEASUREMENT2_VM_TC_COUNT_SIZE				= 12;
			/// <summary>
			/// FIRST_SIZE 3 plus SIZE 6 gives TOTAL_SIZE 9. MeasurementBitSize adds only the total,
			/// so TOTAL_SIZE must be updated by hand if either part changes.
			/// </summary>
			public const int MEASUREMENT1_ORIENTATION_FIRST_SIZE		= 3;
			public const int MEASUREMENT1_ORIENTATION_SIZE				= 6;
			public const int MEASUREMENT1_ORIENTATION_TOTAL_SIZE		= 9;
			public const int MEASUREMENT1_TEMPERATURE_SIZE				= 13;
			public const int MEASUREMENT1_NZG_COUNT_SIZE				= 8;
			public const int MEASUREMENT1_NZG_MAX_DURATION_SIZE			= 8;
			/// <summary>
			/// The peak-width parts add up to the total: 11 + 13 + 32 + 1 = 57, which is
			/// MEASUREMENT1_PW_TOTAL_SIZE. Only the total is used by MeasurementBitSize.
			/// </summary>
			public const int MEASUREMENT1_PW_PEAK_SIZE					= 11;
			public const int MEASUREMENT1_PW_DURRATION_SIZE				= 13;
			public const int MEASUREMENT1_PW_DELTAV_SIZE				= 32;
			public const int MEASUREMENT1_PW_NZG_SIZE					= 1;
			public const int MEASUREMENT1_PW_TOTAL_SIZE					= 57;
			/// <summary>
			/// The button press is a single bit. The battery voltage takes 12 bits, like the axis
			/// values.
			/// </summary>
			public const int MEASUREMENT2_BUTTON_PRESS_SIZE				= 1;
			public const int MEASUREMENT2_BATTERY_VOLTAGE_SIZE			= 12;

			#endregion

			#region Properties

			/// <summary>
			/// Read-only group checks that are true when any flag of the group is set. The X group
			/// spans both masks, so PrimaryMeasurements = 0 with SecondaryMeasurements = 0x0004
			/// still gives XAxis true.
			/// </summary>
			public bool XAxis						{ get { return	((XAxis_Max)||(XAxis_Min)||(XAxis_Average)||(XAxis_ThresholdCount));	 }}
			public bool YAxis						{ get { return	((YAxis_Max)||(YAxis_Min)||(YAxis_Average)||(YAxis_ThresholdCount));	 }}
			public bool ZAxis						{ get { return	((ZAxis_Max) || (ZAxis_Min) || (ZAxis_Average) || (ZAxis_ThresholdCount)); } }
			/// <summary>
			/// VM has no Min flag, so its group ORs three flags instead of four.
			/// </summary>
			public bool VM							{ get { return	((VM_Max)||(VM_Average)||(VM_ThresholdCount));				 }}
			/// <summary>
			/// Both near-zero-g flags are in PrimaryMeasurements (0x2000 and 0x4000). Either one
			/// makes this true.
			/// </summary>
			public bool Near_ZeroG					{ get { return	((Near_ZeroG_Count)||(Near_ZeroG_MaxDuration));						 }}

			/// <summary>
			/// Each setter ORs its bit in for true and ANDs with the complement for false. ~0x0001
			/// is the int -2, and the unchecked cast turns it into 0xFFFE, so the AND clears only
			/// that bit. Without unchecked, converting the negative constant to ushort would not
			/// compile.
			/// </summary>
			public bool XAxis_Max					{ get { return ((PrimaryMeasurements & MEASUREMENT1_XAS_MAX)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_XAS_MAX; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_XAS_MAX)); }}
			public bool XAxis_Min					{ get { return ((PrimaryMeasurements & MEASUREMENT1_XAS_MIN)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_XAS_MIN; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_XAS_MIN)); }}
			public bool XAxis_Average				{ get { return ((PrimaryMeasurements & MEASUREMENT1_XAS_AVERAGE)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_XAS_AVERAGE; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_XAS_AVERAGE)); }}
			/// <summary>
			/// Threshold-count flags read and write SecondaryMeasurements. Their bit 0x0004 would
			/// mean XAxis_Average in the primary mask.
			/// </summary>
			public bool XAxis_ThresholdCount		{ get { return ((SecondaryMeasurements & MEASUREMENT2_XAS_TC)!=0);}				set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_XAS_TC; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_XAS_TC)); }}
			public bool YAxis_Max					{ get { return ((PrimaryMeasurements & MEASUREMENT1_YAS_MAX)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_YAS_MAX; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_YAS_MAX)); }}
			public bool YAxis_Min					{ get { return ((PrimaryMeasurements & MEASUREMENT1_YAS_MIN)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_YAS_MIN; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_YAS_MIN)); }}
			public bool YAxis_Average				{ get { return ((PrimaryMeasurements & MEASUREMENT1_YAS_AVERAGE)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_YAS_AVERAGE; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_YAS_AVERAGE)); }}
			public bool YAxis_ThresholdCount		{ get { return ((SecondaryMeasurements & MEASUREMENT2_YAS_TC)!=0);}				set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_YAS_TC; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_YAS_TC)); }}
			public bool ZAxis_Max					{ get { return ((PrimaryMeasurements & MEASUREMENT1_ZAS_MAX)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_ZAS_MAX; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_ZAS_MAX)); }}
			public bool ZAxis_Min					{ get { return ((PrimaryMeasurements & MEASUREMENT1_ZAS_MIN)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_ZAS_MIN; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_ZAS_MIN)); }}
			public bool ZAxis_Average				{ get { return ((PrimaryMeasurements & MEASUREMENT1_ZAS_AVERAGE)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_ZAS_AVERAGE; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_ZAS_AVERAGE)); }}
			public bool ZAxis_ThresholdCount		{ get { return ((SecondaryMeasurements & MEASUREMENT2_ZAS_TC)!=0);}				set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_ZAS_TC; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_ZAS_TC)); }}
			public bool VM_Max						{ get { return ((PrimaryMeasurements & MEASUREMENT1_VM_MAX)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_VM_MAX; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_VM_MAX)); }}
			public bool VM_Average					{ get { return ((PrimaryMeasurements & MEASUREMENT1_VM_AVERAGE)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_VM_AVERAGE; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_VM_AVERAGE)); }}
			public bool VM_ThresholdCount			{ get { return ((SecondaryMeasurements & MEASUREMENT2_VM_TC)!=0);}					set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_VM_TC; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_VM_TC)); }}
			/// <summary>
			/// Orientation, Temperature, the two near-zero-g flags and Peak_Width use the top bits
			/// of PrimaryMeasurements, 0x0800 through 0x8000.
			/// </summary>
			public bool Orientation					{ get { return ((PrimaryMeasurements & MEASUREMENT1_ORIENTATION)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_ORIENTATION; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_ORIENTATION)); }}
			public bool Temperature					{ get { return ((PrimaryMeasurements & MEASUREMENT1_TEMPERATURE)!=0);}			set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_TEMPERATURE; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_TEMPERATURE)); }}
			public bool Near_ZeroG_Count			{ get { return ((PrimaryMeasurements & MEASUREMENT1_NZG_COUNT)!=0);}				set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_NZG_COUNT; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_NZG_COUNT)); }}
			public bool Near_ZeroG_MaxDuration		{ get { return ((PrimaryMeasurements & MEASUREMENT1_NZG_MAX_DURATION)!=0);}		set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_NZG_MAX_DURATION; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_NZG_MAX_DURATION)); }}
			public bool Peak_Width					{ get { return ((PrimaryMeasurements & MEASUREMENT1_PW)!=0);}						set { if (value == true) PrimaryMeasurements |= MEASUREMENT1_PW; else PrimaryMeasurements &= unchecked((ushort)(~MEASUREMENT1_PW)); }}
			/// <summary>
			/// Button_Press and Battery_Voltage take bits 0x0001 and 0x0002 of
			/// SecondaryMeasurements.
			/// </summary>
			public bool Button_Press				{ get { return ((SecondaryMeasurements & MEASUREMENT2_BUTTON_PRESS)!=0);}			set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_BUTTON_PRESS; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_BUTTON_PRESS)); }}
			public bool Battery_Voltage				{ get { return ((SecondaryMeasurements & MEASUREMENT2_BATTERY_VOLTAGE)!=0);}		set { if (value == true) SecondaryMeasurements |= MEASUREMENT2_BATTERY_VOLTAGE; else SecondaryMeasurements &= unchecked((ushort)(~MEASUREMENT2_BATTERY_VOLTAGE)); }}

			#endregion

			#region Member Variables / Classes / Arrays

			/// <summary>
			/// Public raw masks, so several flags can be set in one assignment. For example,
			/// PrimaryMeasurements = 0x0007 enables XAxis Max, Min and Average at once.
			/// </summary>
			public ushort PrimaryMeasurements	= 0;
			/// <summary>
			/// Bits above 0x0020 are kept if written here, but they show up only in the hex line of
			/// ToString. MeasurementString and MeasurementBitSize ignore them.
			/// </summary>
			public ushort SecondaryMeasurements	= 0;

			#endregion

			#region General Routines


			/// <summary>
			/// Two four-digit uppercase hex lines come first, so 0x0801 prints as 0801. After them
			/// comes one True/False line per flag, each ending in a newline. The XAxis, VM and
			/// other group properties are not printed.
			/// </summary>
			public override string ToString()
			{
				string Return = "";

				Return += string.Format("Measurements 1         = {0:X4}\n",PrimaryMeasurements);
				Return += string.Format("Measurements 2         = {0:X4}\n",SecondaryMeasurements);
				Return += string.Format("XAxis Max              = {0}\n",XAxis_Max);
				Return += string.Format("XAxis Min              = {0}\n",XAxis_Min);
				Return += string.Format("XAxis Average          = {0}\n",XAxis_Average);
				Return += string.Format("XAxis Threshold Count  = {0}\n",XAxis_ThresholdCount);
				Return += string.Format("YAxis Max              = {0}\n",YAxis_Max);
				Return += string.Format("YAxis Min              = {0}\n",YAxis_Min);
				Return += string.Format("YAxis Average          = {0}\n",YAxis_Average);
				Return += string.Format("YAxis Threshold Count  = {0}\n",YAxis_ThresholdCount);
				Return += string.Format("ZAxis Max              = {0}\n",ZAxis_Max);
				Return += string.Format("ZAxis Min              = {0}\n",ZAxis_Min);
				Return += string.Format("ZAxis Average          = {0}\n",ZAxis_Average);
				Return += string.Format("ZAxis Threshold Count  = {0}\n",ZAxis_ThresholdCount);
				Return += string.Format("VM Max                 = {0}\n",VM_Max);
				Return += string.Format("VM Average             = {0}\n",VM_Average);
				Return += string.Format("VM Threshold Count     = {0}\n",VM_ThresholdCount);
				Return += string.Format("Orientation            = {0}\n",Orientation);
				Return += string.Format("Temperature            = {0}\n",Temperature);
				Return += string.Format("Near ZeroG Count       = {0}\n",Near_ZeroG_Count);
				Return += string.Format("Near ZeroG MaxDuration = {0}\n",Near_ZeroG_MaxDuration);
				Return += string.Format("Peak Width             = {0}\n",Peak_Width);
				Return += string.Format("Button Press           = {0}\n",Button_Press);
				Return += string.Format("Battery Voltage        = {0}\n",Battery_Voltage);
				return Return;
			}

			/// <summary>
			/// Names are listed in the order of the if chain, not in bit order. Each axis's
			/// threshold count follows its average even though it sits in the other mask. No
			/// enabled flag gives an empty string. XAxis_Max plus Battery_Voltage gives "XAxis Max
			/// - Battery Voltage".
			/// </summary>
			public string MeasurementString()
			{
				List<string>	ValidMeasurements	= new List<string>();
				string				MeasurementString	= "";

				if (XAxis_Max)					ValidMeasurements.Add("XAxis Max");
				if (XAxis_Min)					ValidMeasurements.Add("XAxis Min");
				if (XAxis_Average)				ValidMeasurements.Add("XAxis Average");
				if (XAxis_ThresholdCount)		ValidMeasurements.Add("XAxis Threshold Count");
				if (YAxis_Max)					ValidMeasurements.Add("YAxis Max");
				if (YAxis_Min)					ValidMeasurements.Add("YAxis Min");
				if (YAxis_Average)				ValidMeasurements.Add("YAxis Average");
				if (YAxis_ThresholdCount)		ValidMeasurements.Add("YAxis Threshold Count");
				if (ZAxis_Max)					ValidMeasurements.Add("ZAxis Max");
				if (ZAxis_Min)					ValidMeasurements.Add("ZAxis Min");
				if (ZAxis_Average)				ValidMeasurements.Add("ZAxis Average");
				if (ZAxis_ThresholdCount)		ValidMeasurements.Add("ZAxis Threshold Count");
				if (VM_Max)						ValidMeasurements.Add("VM Max");
				if (VM_Average)					ValidMeasurements.Add("VM Average");
				if (VM_ThresholdCount)			ValidMeasurements.Add("VM Threshold Count");
				if (Orientation)				ValidMeasurements.Add("Orientation");
				if (Temperature)				ValidMeasurements.Add("Temperature");
				if (Near_ZeroG_Count)			ValidMeasurements.Add("Near ZeroG Count");
				if (Near_ZeroG_MaxDuration)		ValidMeasurements.Add("Near ZeroG Max Duration");
				if (Peak_Width)					ValidMeasurements.Add("Peak Width");
				if (Button_Press)				ValidMeasurements.Add("Button Press");
				if (Battery_Voltage)			ValidMeasurements.Add("Battery Voltage");

				// The separator is added only when another entry follows, so the result never
				// starts or ends with " - ". One entry yields the bare name.
				for (int i=0;i<ValidMeasurements.Count;i++)
				{
					MeasurementString += ValidMeasurements[i];
					if ((i+1)<ValidMeasurements.Count) MeasurementString += " - ";
				}
				return MeasurementString;
			}

			/// <summary>
			/// Sums the bit widths of the enabled flags and returns 0 when none is set. With
			/// XAxis_Max, Temperature and Peak_Width enabled the result is 12 + 13 + 57 = 82.
			/// </summary>
			public int MeasurementBitSize()
			{
				int BitSize = 0;
				if (XAxis_Max)					BitSize += MEASUREMENT1_XAS_MAX_SIZE;
				if (XAxis_Min)					BitSize += MEASUREMENT1_XAS_MIN_SIZE;
				if (XAxis_Average)				BitSize += MEASUREMENT1_XAS_AVERAGE_SIZE;
				if (XAxis_ThresholdCount)		BitSize += MEASUREMENT2_XAS_TC_COUNT_SIZE;
				if (YAxis_Max)					BitSize += MEASUREMENT1_YAS_MAX_SIZE;
				if (YAxis_Min)					BitSize += MEASUREMENT1_YAS_MIN_SIZE;
				if (YAxis_Average)				BitSize += MEASUREMENT1_YAS_AVERAGE_SIZE;
				if (YAxis_ThresholdCount)		BitSize += MEASUREMENT2_YAS_TC_COUNT_SIZE;
				if (ZAxis_Max)					BitSize += MEASUREMENT1_ZAS_MAX_SIZE;
				if (ZAxis_Min)					BitSize += MEASUREMENT1_ZAS_MIN_SIZE;
				if (ZAxis_Average)				BitSize += MEASUREMENT1_ZAS_AVERAGE_SIZE;
				if (ZAxis_ThresholdCount)		BitSize += MEASUREMENT2_ZAS_TC_COUNT_SIZE;
				if (VM_Max)						BitSize += MEASUREMENT1_VM_MAX_SIZE;
				if (VM_Average)					BitSize += MEASUREMENT1_VM_AVERAGE_SIZE;
				if (VM_ThresholdCount)			BitSize += MEASUREMENT2_VM_TC_COUNT_SIZE;
				// Orientation and peak width add their TOTAL sizes, 9 and 57, rather than their
				// parts.
				if (Orientation)				BitSize += MEASUREMENT1_ORIENTATION_TOTAL_SIZE;
				if (Temperature)				BitSize += MEASUREMENT1_TEMPERATURE_SIZE;
				if (Near_ZeroG_Count)			BitSize += MEASUREMENT1_NZG_COUNT_SIZE;
				if (Near_ZeroG_MaxDuration)		BitSize += MEASUREMENT1_NZG_MAX_DURATION_SIZE;
				if (Peak_Width)					BitSize += MEASUREMENT1_PW_TOTAL_SIZE;
				if (Button_Press)				BitSize += MEASUREMENT2_BUTTON_PRESS_SIZE;
				if (Battery_Voltage)			BitSize += MEASUREMENT2_BATTERY_VOLTAGE_SIZE;

				return BitSize;
			}

			#endregion
		}

		public partial class DeviceAlerts
		{
			/// <summary>
			/// All three alert masks start at zero through their initializers, so no alert is
			/// enabled.
			/// </summary>
			public DeviceAlerts()
			{

			}

			#region Properties


			/// <summary>
			/// Same set-and-clear pattern as DeviceMeasurements, with the unchecked cast for the
			/// same reason. The threshold-count alerts are stored in SecondaryAlerts, the others in
			/// PrimaryAlerts.
			/// </summary>
			public bool YAxis_ThresholdCount		{ get { return ((SecondaryAlerts & ALERT2_YAS_TC)!=0);}			set { if (value == true) SecondaryAlerts |= ALERT2_YAS_TC; else SecondaryAlerts &= unchecked((ushort)(~ALERT2_YAS_TC)); }}
			public bool ZAxis_Max					{ get { return ((PrimaryAlerts & ALERT1_ZAS_MAX)!=0);}			set { if (value == true) PrimaryAlerts |= ALERT1_ZAS_MAX; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_ZAS_MAX)); }}
			public bool ZAxis_Min					{ get { return ((PrimaryAlerts & ALERT1_ZAS_MIN)!=0);}			set { if (value == true) PrimaryAlerts |= ALERT1_ZAS_MIN; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_ZAS_MIN)); }}
			public bool ZAxis_Average				{ get { return ((PrimaryAlerts & ALERT1_ZAS_AVERAGE)!=0);}		set { if (value == true) PrimaryAlerts |= ALERT1_ZAS_AVERAGE; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_ZAS_AVERAGE)); }}
			public bool ZAxis_ThresholdCount		{ get { return ((SecondaryAlerts & ALERT2_ZAS_TC)!=0);}			set { if (value == true) SecondaryAlerts |= ALERT2_ZAS_TC; else SecondaryAlerts &= unchecked((ushort)(~ALERT2_ZAS_TC)); }}
			public bool VM_Max						{ get { return ((PrimaryAlerts & ALERT1_VM_MAX)!=0);}				set { if (value == true) PrimaryAlerts |= ALERT1_VM_MAX; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_VM_MAX)); }}
			public bool VM_Average					{ get { return ((PrimaryAlerts & ALERT1_VM_AVERAGE)!=0);}		set { if (value == true) PrimaryAlerts |= ALERT1_VM_AVERAGE; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_VM_AVERAGE)); }}
			public bool VM_ThresholdCount			{ get { return ((SecondaryAlerts & ALERT2_VM_TC)!=0);}				set { if (value == true) SecondaryAlerts |= ALERT2_VM_TC; else SecondaryAlerts &= unchecked((ushort)(~ALERT2_VM_TC)); }}
			public bool Orientation					{ get { return ((PrimaryAlerts & ALERT1_ORIENTATION)!=0);}		set { if (value == true) PrimaryAlerts |= ALERT1_ORIENTATION; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_ORIENTATION)); }}
			/// <summary>
			/// Temperature alerts have separate low and high flags, while DeviceMeasurements has a
			/// single Temperature flag.
			/// </summary>
			public bool Temperature_Low				{ get { return ((PrimaryAlerts & ALERT1_TEMP_LOW)!=0);}	set { if (value == true) PrimaryAlerts |= ALERT1_TEMP_LOW; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_TEMP_LOW)); }}
			public bool Temperature_High			{ get { return ((PrimaryAlerts & ALERT1_TEMP_HIGH)!=0);}	set { if (value == true) PrimaryAlerts |= ALERT1_TEMP_HIGH; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_TEMP_HIGH)); }}
			public bool Near_ZeroG					{ get { return ((PrimaryAlerts & ALERT1_NZG)!=0);}		set { if (value == true) PrimaryAlerts |= ALERT1_NZG; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_NZG)); }}
			public bool Peak_Width					{ get { return ((PrimaryAlerts & ALERT1_PW)!=0);}			set { if (value == true) PrimaryAlerts |= ALERT1_PW; else PrimaryAlerts &= unchecked((ushort)(~ALERT1_PW)); }}
			/// <summary>
			/// Full_Data, Full_Event and Power_Cycle are stored in Alerts_Global, a third mask
			/// apart from the per-axis alerts.
			/// </summary>
			public bool Full_Data					{ get { return ((Alerts_Global & GALERT1_FULL_DATA)!=0);}	set { if (value == true) Alerts_Global |= GALERT1_FULL_DATA; else Alerts_Global &= unchecked((ushort)(~GALERT1_FULL_DATA)); }}
			public bool Full_Event					{ get { return ((Alerts_Global & GALERT1_FULL_EVENT)!=0);}	set { if (value == true) Alerts_Global |= GALERT1_FULL_EVENT; else Alerts_Global &= unchecked((ushort)(~GALERT1_FULL_EVENT)); }}
			public bool Power_Cycle					{ get { return ((Alerts_Global & GALERT1_POWER)!=0);}	set { if (value == true) Alerts_Global |= GALERT1_POWER; else Alerts_Global &= unchecked((ushort)(~GALERT1_POWER)); }}
			#endregion

			#region Member Variables / Classes / Arrays

			/// <summary>
			/// Three independent masks. Writing one never touches the flags kept in the others.
			/// </summary>
			public ushort Alerts_Global		= 0;
			public ushort PrimaryAlerts		= 0;
			public ushort SecondaryAlerts	= 0;

			#endregion
			#region General Routines


			/// <summary>
			/// Hex values of all three masks come first, then the global flags, then the per-axis
			/// and other alert flags, one True/False line each.
			/// </summary>
			public override string ToString()
			{
				string Return = "";

				Return += string.Format("Alerts Global         = {0:X4}\n",Alerts_Global);
				Return += string.Format("Alerts 1              = {0:X4}\n",PrimaryAlerts);
				Return += string.Format("Alerts 2              = {0:X4}\n",SecondaryAlerts);
				Return += string.Format("Full Data             = {0}\n",Full_Data);
				Return += string.Format("Full Event            = {0}\n",Full_Event);
				Return += string.Format("Power Cycle           = {0}\n",Power_Cycle);
				Return += string.Format("XAxis Max             = {0}\n",XAxis_Max);
				Return += string.Format("XAxis Min             = {0}\n",XAxis_Min);
				Return += string.Format("XAxis Average         = {0}\n",XAxis_Average);
				Return += string.Format("XAxis Threshold Count = {0}\n",XAxis_ThresholdCount);
				Return += string.Format("YAxis Max             = {0}\n",YAxis_Max);
				Return += string.Format("YAxis Min             = {0}\n",YAxis_Min);
				Return += string.Format("YAxis Average         = {0}\n",YAxis_Average);
				Return += string.Format("YAxis Threshold Count = {0}\n",YAxis_ThresholdCount);
				Return += string.Format("ZAxis Max             = {0}\n",ZAxis_Max);
				Return += string.Format("ZAxis Min             = {0}\n",ZAxis_Min);
				Return += string.Format("ZAxis Average         = {0}\n",ZAxis_Average);
				Return += string.Format("ZAxis Threshold Count = {0}\n",ZAxis_ThresholdCount);
				Return += string.Format("VM Max                = {0}\n",VM_Max);
				Return += string.Format("VM Average            = {0}\n",VM_Average);
				Return += string.Format("VM Threshold Count    = {0}\n",VM_ThresholdCount);
				Return += string.Format("Orientation           = {0}\n",Orientation);
				Return += string.Format("Temperature Low       = {0}\n",Temperature_Low);
				Return += string.Format("Temperature High      = {0}\n",Temperature_High);
				Return += string.Format("Near ZeroG            = {0}\n",Near_ZeroG);
				Return += string.Format("Peak Width            = {0}\n",Peak_Width);
				return Return;
			}

			/// <summary>
			/// Global alerts are listed first, then the axis, VM, orientation, temperature,
			/// near-zero-g and peak-width alerts, joined with " - ". No alert set gives an empty
			/// string. Full_Data plus Temperature_High gives "Full Data - Temperature High".
			/// </summary>
			public string AlertString()
			{
				List<string> ValidAlerts	= new List<string>();
				string AlertString			= "";

				if (Full_Data)					ValidAlerts.Add("Full Data");
				if (Full_Event)					ValidAlerts.Add("Full Event");
				if (Power_Cycle)				ValidAlerts.Add("Power Cycle");
				if (XAxis_Max)					ValidAlerts.Add("XAxis Max");
				if (XAxis_Min)					ValidAlerts.Add("XAxis Min");
				if (XAxis_Average)				ValidAlerts.Add("XAxis Average");
				if (XAxis_ThresholdCount)		ValidAlerts.Add("XAxis Threshold Count");
				if (YAxis_Max)					ValidAlerts.Add("YAxis Max");
				if (YAxis_Min)					ValidAlerts.Add("YAxis Min");
				if (YAxis_Average)				ValidAlerts.Add("YAxis Average");
				if (YAxis_ThresholdCount)		ValidAlerts.Add("YAxis Threshold Count");
				if (ZAxis_Max)					ValidAlerts.Add("ZAxis Max");
				if (ZAxis_Min)					ValidAlerts.Add("ZAxis Min");
				if (ZAxis_Average)				ValidAlerts.Add("ZAxis Average");
				if (ZAxis_ThresholdCount)		ValidAlerts.Add("ZAxis Threshold Count");
				if (VM_Max)						ValidAlerts.Add("VM Max");
				if (VM_Average)					ValidAlerts.Add("VM Average");
				if (VM_ThresholdCount)			ValidAlerts.Add("VM Threshold Count");
				if (Orientation)				ValidAlerts.Add("Orientation");
				if (Temperature_Low)			ValidAlerts.Add("Temperature Low");
				if (Temperature_High)			ValidAlerts.Add("Temperature High");
				if (Near_ZeroG)					ValidAlerts.Add("Near ZeroG");
				if (Peak_Width)					ValidAlerts.Add("Peak Width");

				for (int i=0;i<ValidAlerts.Count;i++)
				{
					AlertString += ValidAlerts[i];
					if ((i+1)<ValidAlerts.Count) AlertString += " - ";
				}
				return AlertString;
			}

			/// <summary>
			/// Counts one bit per enabled alert flag. Full_Data, Full_Event and Power_Cycle are
			/// left out, so the maximum is 20. With XAxis_Max, Temperature_Low, Temperature_High
			/// and Power_Cycle set, the result is 3.
			/// </summary>
			public int AlertBitSize()
			{
				int BitSize = 0;
				if (XAxis_Max)			BitSize+= 1;
				if (XAxis_Min)			BitSize+= 1;
				if (XAxis_Average)		BitSize+= 1;
				if (XAxis_ThresholdCount) BitSize+= 1;
				if (YAxis_Max)			BitSize+= 1;
				if (YAxis_Min)			BitSize+= 1;
				if (YAxis_Average)		BitSize+= 1;
				if (YAxis_ThresholdCount) BitSize+= 1;
				if (ZAxis_Max)			BitSize+= 1;
				if (ZAxis_Min)			BitSize+= 1;
				if (ZAxis_Average)		BitSize+= 1;
				if (ZAxis_ThresholdCount) BitSize+= 1;
				if (VM_Max)				BitSize+= 1;
				if (VM_Average)			BitSize+= 1;
				if (VM_ThresholdCount)	BitSize+= 1;
				if (Orientation)		BitSize+= 1;
				if (Temperature_Low)	BitSize+= 1;
				if (Temperature_High)	BitSize+= 1;
				if (Near_ZeroG)			BitSize+= 1;
				if (Peak_Width)			BitSize+= 1;
				return BitSize;
			}

			#endregion
		}


		[Serializable]
		public partial class DeviceConfig
		{
			#region Constants

			private const int MAX_FLASH_PAGE = 3840;

			#endregion
			#region Properties

			/// <summary>
			/// Assigning this property stores the cut-off and then calls SetFilters with it.
			/// Writing Filter_LP_CutOff directly, or relying on its initializer, skips that call.
			/// </summary>
			public double Filter_LP
			{
				set { Filter_LP_CutOff = value; SetFilters(Filter_LP_CutOff);}
				get { return Filter_LP_CutOff; }
			}


			#endregion

			#region Member Variables / Classes / Arrays

			/// <summary>
			/// Data has no initializer, so it stays null until a caller assigns an array. valid
			/// starts false.
			/// </summary>
			public byte[] Data;
			public bool valid						= false;
			public bool Data_Enable					= false;
			public bool Event_Enable				= false;
			/// <summary>
			/// Epoch defaults to 1.0. The range and all flash page fields start at 0 until set.
			/// </summary>
			public double Epoch						= 1.0;
			public int Accel_Range					= 0;
			public int Data_Flash_Start_Page		= 0;
			public int Data_Flash_Max_Pages			= 0;
			public int Event_Flash_Start_Page		= 0;
			public int Event_Flash_Max_Pages		= 0;
			public bool Remote_Start				= false;
			/// <summary>
			/// Delayed_Start is unsigned 32-bit and starts at 0.
			/// </summary>
			public UInt32 Delayed_Start				= 0;
			public int Preprocessing_Time			= 0;
			/// <summary>
			/// The 40 default is set without SetFilters running. Alpha, Beta and Gamma keep their
			/// initial 0 unless assigned or set elsewhere.
			/// </summary>
			public double Filter_LP_CutOff			= 40;
			public int Filter_LP_Alpha				= 0;
			public int Filter_LP_Beta				= 0;
			public int Filter_LP_Gamma				= 0;
			public bool Filter_LP_Enable			= false;
			public bool Store_Enable				= true;
			public string Notes						= "";

			/// <summary>
			/// Each DeviceConfig gets its own empty flag sets. These are reference fields, so
			/// assigning one config's instance to another makes both configs share and change the
			/// same masks.
			/// </summary>
			public DeviceMeasurements Measurement_Enable	= new DeviceMeasurements();
			public DeviceAlerts Alert_Enable				= new DeviceAlerts();

			/// <summary>
			/// X, Y and Z use the same field layout. TC max and min default to +1.0 and -1.0,
			/// duration and all alert limits to 0.0, and the alert count to 0.
			/// </summary>
			public AxisCoupling XAS_Set_Coupling		= AxisCoupling.DC;
			public double XAS_Set_Rate					= 0.1;
			public bool XAS_Set_Abs_Enable				= false;
			public double XAS_Set_TC_Max				= 1.0;
			public double XAS_Set_TC_Min				= -1.0;
			public double XAS_Set_TC_Duration			= 0.0;
			public double XAS_Alert_Max					= 0.0;
			public double XAS_Alert_Min					= 0.0;
			public double XAS_Alert_Average_Max			= 0.0;
			public double XAS_Alert_Average_Min			= 0.0;
			public int XAS_Alert_TC_Count				= 0;

			/// <summary>
			/// Y-axis block, same shape and defaults as the X block.
			/// </summary>
			public AxisCoupling YAS_Set_Coupling		= AxisCoupling.DC;
			public double YAS_Set_Rate					= 0.1;
			public bool YAS_Set_Abs_Enable				= false;
			public double YAS_Set_TC_Max				= 1.0;
			public double YAS_Set_TC_Min				= -1.0;
			public double YAS_Set_TC_Duration			= 0.0;
			public double YAS_Alert_Max					= 0.0;
			public double YAS_Alert_Min					= 0.0;
			public double YAS_Alert_Average_Max			= 0.0;
			public double YAS_Alert_Average_Min			= 0.0;
			public int YAS_Alert_TC_Count				= 0;

			/// <summary>
			/// Z-axis block, same shape and defaults as the X block.
			/// </summary>
			public AxisCoupling ZAS_Set_Coupling		= AxisCoupling.DC;
			public double ZAS_Set_Rate					= 0.1;
			public bool ZAS_Set_Abs_Enable				= false;
			public double ZAS_Set_TC_Max				= 1.0;
			public double ZAS_Set_TC_Min				= -1.0;
			public double ZAS_Set_TC_Duration			= 0.0;
			public double ZAS_Alert_Max					= 0.0;
			public double ZAS_Alert_Min					= 0.0;
			public double ZAS_Alert_Average_Max			= 0.0;
			public double ZAS_Alert_Average_Min			= 0.0;
			public int ZAS_Alert_TC_Count				= 0;

			/// <summary>
			/// VM has a baseline and a single TC max with no min, matching the absence of a VM Min
			/// flag in DeviceMeasurements. Its alert limits start at 0.0.
			/// </summary>
			public double VM_Set_Baseline				= 1.0;
			public bool VM_Set_Abs_Enable				= false;
			public double VM_Set_TC_Max					= 1.0;
			public double VM_Set_TC_Duration			= 0.0;
			public double VM_Alert_Max					= 0.0;
			public double VM_Alert_Average				= 0.0;
			public int VM_Alert_TC_Count				= 0;

			/// <summary>
			/// Each config creates its own DeviceOrientation instance for ORT_Alert_Correct, next
			/// to a stability setting of 0.25.
			/// </summary>
			public double ORT_Set_Stable				= 0.25;
			public DeviceOrientation ORT_Alert_Correct	= new DeviceOrientation();

			/// <summary>
			/// NZG_Alert_Count starts at 1, while the threshold and duration start at 0.5 and 0.18.
			/// </summary>
			public double NZG_Set_Threshold				= 0.5;
			public double NZG_Set_Durration				= 0.18;
			public int NZG_Alert_Count					= 1;

			/// <summary>
			/// Peak width keeps its own NZG threshold and duration, with the same 0.5 and 0.18
			/// defaults as NZG_Set_*. Changing one pair does not change the other.
			/// </summary>
			public double PW_Set_Baseline				= 1.0;
			public double PW_Set_Threshold				= 0.5;
			public double PW_Set_NZG_Time				= 0.05;
			public PW_SortBy PW_Set_SortBy				= PW_SortBy.DeltaV;
			public double PW_Set_NZG_Threshold			= 0.5;
			public double PW_Set_NZG_Durration			= 0.18;

			/// <summary>
			/// Peak-width alert limits start at 0.0 with PW_Alert_NZG off. PW_Alert_Logic_OP holds
			/// the PW_Logic_OP choice and starts as Or.
			/// </summary>
			public double PW_Alert_Peak					= 0.0;
			public double PW_Alert_Durration			= 0.0;
			public double PW_Alert_DeltaV				= 0.0;
			public bool PW_Alert_NZG					= false;
			public PW_Logic_OP PW_Alert_Logic_OP		= PW_Logic_OP.Or;

			/// <summary>
			/// The ER settings have no flag in DeviceMeasurements or DeviceAlerts, unlike the other
			/// groups. Start and stop triggers both default to Button.
			/// </summary>
			public ER_Trigger_Start ER_Set_Trigger_Start = ER_Trigger_Start.Button;
			public ER_Trigger_Stop ER_Set_Trigger_Stop	= ER_Trigger_Stop.Button;
			public double ER_Set_PreTrig_Time			= 0.5;
			public double ER_Set_Record_Time			= 2.0;
			public double ER_Set_Threshold				= 1.5;
			public double ER_Set_Durration				= 0.1;
			public bool ER_Set_LED_Status				= false;

			/// <summary>
			/// Low and high temperature limits pair with Alert_Enable.Temperature_Low and
			/// Temperature_High, and both start at 0.0.
			/// </summary>
			public double TEMP_Alert_Low				= 0.0;
			public double TEMP_Alert_High				= 0.0;

			#endregion


		}
		#endregion
	}
}
