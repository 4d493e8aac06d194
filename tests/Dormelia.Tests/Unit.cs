using System;
using System.Diagnostics;
using System.IO;
using Dormelia;
using Xunit;

// Every test talks to the one stand-in unit of this process, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dormelia.Tests
{
    static class Unit
    {
        public static readonly string Dir = AppContext.BaseDirectory;

        public static SensorDevice Connect()
        {
            SensorDevice dev = new SensorDevice();
            dev.Connect();
            return dev;
        }

        /// <summary>
        /// Starts init1 or nac1 as the README does, with the stand-in found through
        /// LD_LIBRARY_PATH, and returns what it printed before it ended or was stopped.
        /// </summary>
        public static string Run(string program, string image, int stopAfterMs)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(Dir, program + ".dll"));
            psi.RedirectStandardOutput = true;
            psi.Environment["LD_LIBRARY_PATH"] = Dir;
            if (image != null) psi.Environment["FTD2XX_STUB_IMAGE"] = image;
            using (Process p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(stopAfterMs)) p.Kill();
                p.WaitForExit();
                return output.Result;
            }
        }

        public static int Code(Action action)
        {
            return Assert.Throws<ttrbase.TTR_Exception>(action).ErrorCode;
        }
    }
}
