using System;
using System.Collections.Generic;

using Dormelia;

namespace nac1
{
	class Program
	{
		static void Main(string[] args)
		{
			// Each step builds its own ttr object and connects separately, so no connection or
			// setting carries from one step to the next.
			list_devices();
			list_device_capabilities();
			simple_stream();
		}

		static void list_devices()
		{
			//
			// Before you can talk with the TTR you must instantiate a ttr object
			//
			SensorDevice ttr = new SensorDevice();

			try {
				// The ttr object inherits from ttrbase
				// ListDevices will enumerate all the connected devices
				List<ttrbase.TTRDevice> lst = ttr.ListDevices();
				// With no devices this prints a count of 0, and the later steps still run.
				Console.WriteLine("Number of connected devices:{0}", lst.Count);
				foreach (ttrbase.TTRDevice d in lst)
					Console.WriteLine("{0}", d.ToString());
			} catch (ttrbase.TTR_Exception e) {
				Console.WriteLine("{0}", e);
			}
		}

		// This function demonstrates how to query a device for its capabilities
		static void list_device_capabilities()
		{
			SensorDevice ttr = new SensorDevice();

			try {
				// In order to talk to the device it must be connected first
				ttr.Connect();

				// Query the device for its capabilities
				SensorDevice.DeviceCaps dcaps = ttr.GetDeviceCaps();
				Console.WriteLine("DeviceCaps: \n{0}", dcaps.ToString());

				// The function AccelRanges returns a list of acceleration
				// ranges that are supported by the device.  
				// Index 0 is range 0, index 1 is range1, etc..
				List<string> ranges = dcaps.AccelRanges();
				Console.WriteLine("Supported acceleration ranges:");
				// The loop index q is the value that SetAccelRange takes, as in SetAccelRange(0)
				// below.
				for (int q = 0; q < ranges.Count; q++) {
					Console.WriteLine("Range: {0} = {1}g", q, ranges[q]);
				}
				Console.WriteLine();

			} catch (ttrbase.TTR_Exception e) {
				Console.WriteLine("{0}", e);
			} finally {
				// Always disconnect when done, also after a failed step
				ttr.Disconnect();
			}
		}

		static void simple_stream()
		{
			SensorDevice ttr = new SensorDevice();

			try {
				ttr.Connect();

				// For fun we will get some basic device information.
				sdcomm.DeviceIdentify di = ttr.Identify();
				Console.WriteLine("Information about connected device:");
				Console.WriteLine("Device Serial # = {0}", di.SerialNumber);
				string ver = di.FirmwareVersion.VersionString();
				Console.WriteLine("Device firmware version = {0}", ver);
				Console.WriteLine();

				// By default TTR-201 has motion monitoring, motion congitive
				// energy saving mode enabled.  To get raw data we need to disable.
				ttr.MonitorDisable();
				ttr.SetAccelSleep(false);

				// 0 is ±8g
				ttr.SetAccelRange(0);

				// Purge the accelerometer
				ttr.AccelPurge();

				// Enable the data streaming mode
				ttr.SampleStreamingEnable(true);

				// By default streaming data will be forwarded at approximately 21 Hz
				Console.WriteLine("Streaming data:\nMissed : X : Y : Z");
				// This loop has no exit, so the Disconnect in the finally block only runs when a
				// TTR_Exception breaks out of it.
				while (true) {
					int missed;
					List<SensorDevice.RawDataRecord> data = ttr.GetSamples(out missed);
					// An empty batch prints nothing and the loop polls again at once, with no
					// delay between calls.
					if (data.Count > 0) {
						// The same missed count is printed on every record of one batch, so it
						// describes the batch and not each sample.
						foreach (var rec in data)
							Console.WriteLine("{0} : {1} : {2} : {3}", missed, rec.X, rec.Y, rec.Z, rec.Temperature);
					}
				}

			} catch (ttrbase.TTR_Exception e) {
				Console.WriteLine("{0}", e);
			} finally {
				ttr.Disconnect();
			}
		}
	}
}
