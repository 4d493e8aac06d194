/*
 * Runs streaming, live-reading, settings and simulation tests against the connected unit, each
 * test through its own SensorDevice. Streaming() puts the unit into a known state before it turns
 * streaming on: simulation off, unit awake, range 0 and buffer purged. Stop() undoes each of those
 * settings in a finally block and disconnects, so the next test starts from the same state.
 * Between steps the tests sleep so that samples can build up. The assertions expect at most 51
 * samples per reply, with the rest counted as missed, and a unit lying still to read 0, 0, 1 g at
 * 25 degrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dormelia;
using Xunit;

namespace Dormelia.Tests
{
    // Live readings, sample streaming and simulation through the stand-in unit.
    public class StreamTests
    {
        /// <summary>
        /// The purge comes after the range and sleep changes, and streaming is enabled only after
        /// that. The Assert ends the test before any sleep if streaming fails to start.
        /// </summary>
        static SensorDevice Streaming()
        {
            var dev = Unit.Connect();
            dev.SimulateSamplesEnable(false);
            dev.SetAccelSleep(false);
            dev.SetAccelRange(0);
            dev.AccelPurge();
            Assert.True(dev.SampleStreamingEnable(true));
            return dev;
        }

        /// <summary>
        /// Also clears temperature simulation, which Streaming() does not touch, so a test that set
        /// it leaves nothing behind. Streaming goes off first and the unit goes back to sleep last.
        /// </summary>
        static void Stop(SensorDevice dev)
        {
            dev.SampleStreamingEnable(false);
            dev.SimulateSamplesEnable(false);
            dev.SimulateTemperature(false, 0);
            dev.SetAccelRange(0);
            dev.SetAccelSleep(true);
            dev.Disconnect();
        }

        [Fact]
        public void StreamsCalibratedSamplesOfAUnitLyingStill()
        {
            var dev = Streaming();
            try
            {
                // After 150 ms of streaming some samples should be waiting. The bound runs from 5
                // up to the 51 that a reply can carry.
                Thread.Sleep(150);
                SensorDevice.SampleBufferInfo info = dev.GetSampleBufferInfo();
                Assert.InRange(info.Sample_Buffer_Count, 5, 51);

                int missed;
                List<SensorDevice.RawDataRecord> data = dev.GetSamples(out missed);
                Assert.Equal(0, missed);
                // The lower bound is the count just read from the buffer info, since the buffer
                // can only grow between the two calls.
                Assert.InRange(data.Count, info.Sample_Buffer_Count, 51);
                Assert.All(data, r => { Assert.Equal(0, r.X, 3); Assert.Equal(0, r.Y, 3); Assert.Equal(1, r.Z, 3); Assert.Equal(25, r.Temperature); });

                // The reply's data format selects the calibration set.
                dev.SetAccelRange(2);
                // Waits for samples taken at the new range to arrive.
                Thread.Sleep(50);
                // Passing the calibration explicitly converts the samples with range 2's set, and
                // Z must still read 1 g.
                data = dev.GetSamples(dev.GetDeviceCal(), out missed);
                Assert.NotEmpty(data);
                Assert.All(data, r => Assert.Equal(1, r.Z, 3));
                Assert.Equal(2, dev.GetAccelRange());

                dev.AccelPurge();
                Assert.Equal(0, dev.GetSampleBufferInfo().Sample_Buffer_Count);

                int recordsize;
                // With the buffer just purged there is no epoch record, so the reported record
                // size is 0.
                dev.GetEpochDataRecordSample(out missed, out recordsize);
                Assert.Equal(0, recordsize);
            }
            finally { Stop(dev); }
        }

        [Fact]
        public void SamplesThatDoNotFitAReplyAreCountedAsMissed()
        {
            var dev = Streaming();
            try
            {
                // 800 ms of samples is more than one reply holds. Exactly 51 come back, and the
                // overflow, more than ten samples, is counted in missed.
                Thread.Sleep(800);
                int missed;
                Assert.Equal(51, dev.GetSamples(out missed).Count);
                Assert.True(missed > 10);
            }
            finally { Stop(dev); }
        }

        [Fact]
        public void AnAsleepOrStoppedUnitStreamsNothing()
        {
            var dev = Streaming();
            try
            {
                // Sleep and streaming off are checked one at a time. The unit is woken before
                // streaming stops, so only one cause is active in each check.
                dev.SetAccelSleep(true);
                Thread.Sleep(100);
                Assert.Empty(dev.GetSamples());
                dev.SetAccelSleep(false);
                dev.SampleStreamingEnable(false);
                Thread.Sleep(100);
                Assert.Empty(dev.GetSamples());
            }
            finally { Stop(dev); }
        }

        [Fact]
        public void ReadsTheLiveSensors()
        {
            var dev = Unit.Connect();
            try
            {
                short raw = 0;
                Assert.Equal(25.0, dev.GetTemperature());
                Assert.Equal(25.0, dev.GetTemperature(ref raw));
                // The raw reading for 25.0 degrees is 25 × 128 = 3200.
                Assert.Equal(25 * 128, raw);
                Assert.InRange(dev.GetVBat(), 2.0, 3.0);
                // Percent is linear in voltage: 3.0 V gives 0.8333… × 3.0 − 1.5 = 1.0, and 2.4 V
                // gives 0.5. The two values are compared to nine decimal places.
                Assert.Equal(0.8333333333333334 * dev.GetVBat() - 1.5, dev.GetPercentBat(), 9);

                double x, y, z;
                dev.GetCurrentSample(out x, out y, out z);
                Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { x, y, z });

                SensorDevice.SampleFrontEnd fe = dev.GetSampleFrontEnd();
                // The front end shows 2048 counts on an axis at 0 g and 2048 + 1365 = 3413 on Z at
                // 1 g, matching the calibrated 0, 0, 1 above.
                Assert.Equal(2048, fe.Sample_X_Counts);
                Assert.Equal(2048 + 1365, fe.Sample_Z_Counts);
                Assert.Equal(1.0, fe.Sample_ZLP_G);
                Assert.Equal(1.0, fe.Sample_VLP_G);
            }
            finally { dev.Disconnect(); }
        }

        [Fact]
        public void KeepsTheSensorSettings()
        {
            var dev = Unit.Connect();
            // With the cache off each Get reads the unit, so the range check after the failed
            // write shows what the unit really holds.
            dev.CacheEnabled = false;
            SensorDevice.DeviceCal cal = dev.GetDeviceCal();
            try
            {
                dev.SetAccelRange(3);
                Assert.Equal(3, dev.GetAccelRange());
                // Here SetAccelSleep returns the state it was asked for: true after sleeping,
                // false after waking.
                Assert.True(dev.SetAccelSleep(true));
                Assert.False(dev.SetAccelSleep(false));

                dev.SetFilterLP(100, 200, 300);
                dev.SetFilterLP(10.0);
                dev.SetFilterLPEnable(true);
                Assert.True(dev.GetFilterLPEnable());
                dev.SetFilterLPEnable(false);
                Assert.False(dev.GetFilterLPEnable());

                // Zeroing flash page 0 breaks the calibration check, so the next range change is
                // refused with ERR_CALCRCFAIL and range 3 stays. The finally block writes the
                // saved calibration back.
                dev.Flash_Protect(false);
                dev.Flash_Write(0, new byte[264]);
                Assert.Equal(ttrbase.TTR_Exception.ERR_CALCRCFAIL, Unit.Code(() => dev.SetAccelRange(1)));
                Assert.Equal(3, dev.GetAccelRange());
            }
            finally
            {
                dev.SetDeviceCal(cal);
                dev.SetAccelRange(0);
                dev.SetAccelSleep(true);
                dev.Disconnect();
            }
        }

        [Fact]
        public void StreamsTheSimulatedSamplesAndReadings()
        {
            var dev = Streaming();
            try
            {
                dev.SimulateSamplesEnable(true);
                Assert.True(dev.GetSimulateSamplesEnable());
                // Thirty records with XCount 100 to 129 and ZCount 4000 down to 3971 let each
                // returned sample be matched to the one that was sent.
                var sent = Enumerable.Range(0, 30).Select(i => new SensorDevice.RawDataRecord { XCount = (ushort)(100 + i), YCount = 2000, ZCount = (ushort)(4000 - i) }).ToList();
                // One call takes only 25 of the 30 records. The single-record call then adds
                // sent[29], so 26 come back, the last with XCount 129 and ZCount 3971.
                Assert.Equal(25, dev.SimulateSamples(sent));
                Assert.Equal(1, dev.SimulateSamples(sent[29]));
                Thread.Sleep(400);

                int missed;
                List<SensorDevice.RawDataRecord> data = dev.GetSamples(out missed);
                Assert.Equal(26, data.Count);
                Assert.Equal(sent.Take(25).Select(r => r.XCount).Append((ushort)129), data.Select(r => r.XCount));
                Assert.Equal(3971, data[25].ZCount);

                dev.SimulateTemperature(true, -12.5);
                double t;
                Assert.True(dev.GetSimulateTemperature(out t));
                Assert.Equal(-12.5, t);
                Assert.Equal(-12.5, dev.GetTemperature());
                // Turning simulation off ignores the 40 that is passed, and the reading returns to
                // the live 25.0.
                dev.SimulateTemperature(false, 40);
                Assert.False(dev.GetSimulateTemperature(out t));
                Assert.Equal(25.0, dev.GetTemperature());

                dev.SimulateButtonPress(true);
                Assert.True(dev.GetButtonState());
                dev.SimulateButtonPress(false);
                Assert.False(dev.GetButtonState());
                // The press stays latched after release. Reading with false leaves it set, reading
                // with true returns it and clears it, and the next read with false then sees no
                // press.
                Assert.True(dev.GetButtonPressed(false));
                Assert.True(dev.GetButtonPressed(true));
                Assert.False(dev.GetButtonPressed(false));
            }
            finally { Stop(dev); }
        }
    }
}
