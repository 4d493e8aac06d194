using System;
using System.Threading;

namespace init1
{
    class Program
    {
        static void Main(string[] args)
        {
            Init_Event();
        }
        static void Init_Event()
        {
            // Initialize a new instance of the ttr device object.
            Dormelia.SensorDevice ttr_object = new Dormelia.SensorDevice();
            // Initialize a new instance of the DeviceConfig object.
            Dormelia.SensorDevice.DeviceConfig config = new Dormelia.SensorDevice.DeviceConfig();

            config.SetModeEnable(false, true, 0);
            config.Accel_Range = 0;
            config.Remote_Start = false;
            config.Delayed_Start = 0;
            config.Notes = "Mission ID Notes";
            config.ER_Set_Trigger_Start = Dormelia.SensorDevice.DeviceConfig.ER_Trigger_Start.Immediate;// [Button,Motion,Immediate]
            config.ER_Set_Trigger_Stop = Dormelia.SensorDevice.DeviceConfig.ER_Trigger_Stop.Button;// [Button,Time,Continuous]
            config.ER_Set_PreTrig_Time = 0;
            config.ER_Set_LED_Status = false;

            // A step that throws skips every later step, so recording is never triggered after a
            // failed erase or configuration.
            try
            {
                //1. Open USB Connection
                //command to make a new connection
                ttr_object.Connect();

                //3. Disable Monitor
                ttr_object.MonitorDisable();

                //4. Erase Data
                ttr_object.EraseData();

                //5. Config Unit
                ttr_object.SetDeviceConfig(config);

                //6. Purge the accel
                ttr_object.AccelPurge();

                //7 . Enable Monitor
                ttr_object.MonitorEnable();


                //5. Send Start Config
                if (!config.Remote_Start && config.Delayed_Start == 0)
                {
                    // With the settings above this trigger always fires; a true Remote_Start or a
                    // nonzero Delayed_Start skips it, so recording does not start here.
                    ttr_object.SoftwareTrigger();
                }
            }

            // Catch for any exceptions.
            catch (Exception test_exception)
            {
                // Write exceptions to the console.
                Console.WriteLine("{0}", test_exception);
            }


            finally
            {
                // Disconnect runs even when Connect or any later step threw.
                ttr_object.Disconnect();
            }
        }
    }
}
