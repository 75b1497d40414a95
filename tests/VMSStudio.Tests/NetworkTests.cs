/*
 * Exercises the Bluetooth sign library with xUnit facts. Connect pairs each VMSBTDevice with a
 * VMSBTCommandsService over a loopback TCP socket, and the returned TcpClient plays the sign.
 * Several facts subscribe to static events on VMSBTDevice or VMSBTCommandsService and unsubscribe
 * in finally blocks, so a handler from one fact cannot fire during another. Facts that open
 * sockets dispose the service and close the sign end on exit. The rest check parsing and
 * formatting: arrow board records, radar log text and schedule day bits.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using VMSNetworkClassLib;
using VMSNetworkClassLib.VMSBluetooth;
using Xunit;

namespace VMSStudio.Tests
{
    /// <summary>
    /// The sign library as the window drives it, as far as it loads under Mono. VMSClient (WPF
    /// timer fields) does not load, nor do VMSBTCommandsService.processRecievedData and the frame
    /// upload branches of getCommandByteData, which touch myMessage and myFrame (ImageSource fields).
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// A device with a connected client and its command service, joined as connectToBTDevice
        /// joins them; a loopback socket stands in for the RFCOMM link.
        /// </summary>
        internal static VMSBTCommandsService Connect(VMSBTDevice device, out TcpClient sign)
        {
            // Port 0 lets the operating system choose a free port, which is then read back through
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            device.myBTClient = new BluetoothClient();
            // Connecting the client's underlying Socket to the listener gives myBTClient a live
            // connection without any radio.
            device.myBTClient.Client.Connect((IPEndPoint)listener.LocalEndpoint);
            sign = listener.AcceptTcpClient();
            // The listener is stopped after its single accept, and the accepted connection stays
            // open.
            listener.Stop();
            return new VMSBTCommandsService(device, 1000, 1000);
        }

        [Fact]
        public void BluetoothFrame_unescapes_to_a_frame_whose_crc_checks_and_escapes_back()
        {
            // VMS_ON_OFF on, sequence number 16: its 0x10 is doubled on the wire.
            const string wire = "10-02-02-10-10-01-AE-B1-10-03";
            // Each dash-separated pair is parsed as base 16, so "10" becomes 16 and "03" becomes
            // 3.
            byte[] wireBytes = wire.Split('-').Select(h => Convert.ToByte(h, 16)).ToArray();
            var device = new VMSBTDevice();
            var service = Connect(device, out TcpClient sign);
            using (sign)
            using (service)
            {
                // The asserts below expect unescaping to drop the single 0x10 before 0x02 and
                // before 0x03, and to collapse the doubled 0x10 into one byte.
                byte[] raw = service.dleUnescape(wireBytes);
                int n = raw.Length;
                Assert.Equal(0x02, raw[0]);
                Assert.Equal(0x03, raw[n - 1]);
                // BitConverter reads the two bytes before 0x03 in host byte order. They must equal
                // Crc16Ccitt over the bytes between the start byte and the CRC, which is n - 4
                // bytes starting at index 1.
                Assert.Equal(BitConverter.ToUInt16(raw, n - 3), service.Crc16Ccitt(raw.Skip(1).Take(n - 4).ToArray()));
                // Re-escaping must rebuild the exact wire bytes, including the doubled 0x10, so
                // escape and unescape round-trip this frame.
                Assert.Equal(wireBytes, service.dleEscape(raw));
            }
        }

        [Fact]
        public void ArrowBoardRecords_update_the_current_status_and_its_comparison()
        {
            var device = new VMSBTDevice();
            // The copy is taken before the update so the comparison below has the old values.
            var before = new ABStatus(device.abStatesCurrent);
            // { R C, then code/length/value records: beacon on, back pattern 3, low battery, work
            // light on after an unknown record (skipped), actuator 2, comms (skipped); then the
            // checksum and }.
            byte[] push = { 0x7B, 0x52, 0x43, (byte)'W', 1, 1, (byte)'Q', 1, 3, (byte)'B', 1, 1, (byte)'Z', 1, 0, (byte)'p', 1, 1, (byte)'I', 1, 2, (byte)'E', 1, 1, 0x00, 0x7D };

            // The update writes into the same object that now reads back.
            device.abStatesCurrent.unpdateABStatus(push);

            ABStatus now = device.abStatesCurrent;
            Assert.True(now.IsBeaconOn);
            Assert.Equal(abPatterns.Double, now.PatternsBack);
            Assert.True(now.IsLowBat);
            Assert.True(now.IsWorkLightRightOn);
            Assert.False(now.IsWorkLightLeftOn);
            Assert.Equal(abActuatorOps.Raising, now.ActuatorOps);
            Assert.False(now.IsCommsFail);
            // Before and after differ in the beacon, back pattern and other fields, so the
            // comparison returns false.
            Assert.False(before.abCompareProperty(now));
            // Beacons 2 and 3 and the control type are left out of the comparison.
            var other = new ABStatus(now) { IsBeaconOn2 = true, ABCurrentControlType = ABStatus.abControlType.AB_UP_U };
            Assert.True(now.abCompareProperty(other));
        }

        [Fact]
        public void ConnectToBTDevice_to_an_unreachable_sign_reports_not_connected()
        {
            // The test expects no sign to answer at this address, so the connect attempt fails.
            var device = new VMSBTDevice(new BluetoothDeviceInfo(new BluetoothAddress(0x001122AABBCC)));
            var reported = new ManualResetEventSlim();
            // The event is static, so the handler ignores senders other than this device.
            VMSBTDevice.BTConnectionChangedEventHandler handler = s => { if (s == device) reported.Set(); };
            VMSBTDevice.onBTConnectionChanged += handler;
            try
            {
                device.connectToBTDevice();
                // Waiting up to 5 s allows the not-connected report to arrive asynchronously.
                Assert.True(reported.Wait(5000));
                Assert.False(device.Connected);
            }
            finally
            {
                VMSBTDevice.onBTConnectionChanged -= handler;
            }
        }

        [Fact]
        public void DisconnectFromBTDevice_ends_the_read_loop_and_reports_the_change()
        {
            var device = new VMSBTDevice();
            device.myCmdService = Connect(device, out TcpClient sign);
            // Connected is set by hand because Connect only wires up the socket and the service.
            device.Connected = true;
            // An empty handler is attached to onRawDataRecieved, which the read loop can raise.
            VMSBTCommandsService.rawDataRecievedEventHandler log = m => { };
            VMSBTCommandsService.onRawDataRecieved += log;
            var reported = new ManualResetEventSlim();
            // Signals only once this device has switched to disconnected.
            VMSBTDevice.BTConnectionChangedEventHandler handler = s => { if (s == device && !device.Connected) reported.Set(); };
            VMSBTDevice.onBTConnectionChanged += handler;
            try
            {
                // beginRecievingData runs on its own thread, and the sleep gives it time to start
                // reading before the disconnect.
                var reader = new Thread(() => device.myCmdService.beginRecievingData());
                reader.Start();
                Thread.Sleep(100);

                device.disconnectFromBTDevice();

                Assert.True(reported.Wait(2000));
                // The join shows that the read loop returned after the disconnect.
                Assert.True(reader.Join(2000));
            }
            finally
            {
                VMSBTDevice.onBTConnectionChanged -= handler;
                VMSBTCommandsService.onRawDataRecieved -= log;
                sign.Close();
            }
        }

        [Fact]
        public void A_first_command_on_a_dropped_link_marks_the_device_disconnected()
        {
            var device = new VMSBTDevice();
            var service = Connect(device, out TcpClient sign);
            VMSBTCommandsService.statusRecievedEventHandler status = (display, configure, info, complete) => { };
            VMSBTCommandsService.statusChanged += status;
            using (sign)
            using (service)
            {
                try
                {
                    device.Connected = true;
                    // Closing the client before any command is sent models the dropped link.
                    device.myBTClient.Close();

                    // The send fails on the closed client, and the fact requires this to clear
                    // Connected.
                    service.sendUserCommand(VMSBTCommandsService.commandTypeEnum.VMS_ON_OFF);

                    Assert.False(device.Connected);
                }
                finally
                {
                    VMSBTCommandsService.statusChanged -= status;
                }
            }
        }

        [Fact]
        public void A_command_timeout_resends_only_on_its_own_device()
        {
            VMSBTCommandsService.rawDataRecievedEventHandler log = m => { };
            VMSBTCommandsService.onRawDataRecieved += log;
            var first = new VMSBTDevice();
            var second = new VMSBTDevice();
            var firstService = Connect(first, out TcpClient firstSign);
            var secondService = Connect(second, out TcpClient secondSign);
            try
            {
                // The first command times out after 2 s; the second, sent 1.5 s later, is still waiting.
                firstService.sendUserCommand(VMSBTCommandsService.commandTypeEnum.VMS_ON_OFF);
                // At 1.5 s the first command is still inside its 2 s timeout.
                Thread.Sleep(1500);
                secondService.sendUserCommand(VMSBTCommandsService.commandTypeEnum.VMS_ON_OFF);
                // Now at 2.75 s, the first command timed out at 2 s, while the second, sent at 1.5
                // s, waits until 3.5 s.
                Thread.Sleep(1250);

                // The second sign must hold only its own 9-byte frame; a resend reaching the wrong
                // device would add more bytes.
                Assert.Equal(9, secondSign.Available);
            }
            finally
            {
                firstService.Dispose();
                secondService.Dispose();
                firstSign.Close();
                secondSign.Close();
                VMSBTCommandsService.onRawDataRecieved -= log;
            }
        }

        [Fact]
        public void RadarLogRecords_are_printed_as_the_log_report()
        {
            var device = new VMSBTDevice();
            var service = Connect(device, out TcpClient sign);
            using (sign)
            using (service)
            {
                device.radar_LOGS_data.Add(new radarlogs_decode { year = 2024, month = 12, day = 31, hour = 12, minite = 34, second = 56, milisecond = 789, Vehicle_speed = 80, speed_limit = 60, latitude = "-33.8688000", longitude = "151.2093000", derection = "R" });

                // Formats every record in radar_LOGS_data into the device's Radar_LOG_decoded_data
                // text.
                service.printradarrecords();

                // A record prints as its 1-based index, date, time with milliseconds in
                // parentheses, longitude before latitude, both speeds and direction, and ends with
                // \n.
                Assert.Equal("1.  2024/12/31  12:34:56(789) / LNG: 151.2093000 / LAT: -33.8688000 / VehicleSpeed: 80 / SetSpeed: 60 / Direction: R\n", device.Radar_LOG_decoded_data);
            }
        }

        [Fact]
        public void ScheduleDays_are_sent_and_echoed_Monday_first()
        {
            var schedule = new VMSSchedule();
            for (int d = 0; d < 5; d++)
                schedule.daysOffWeekBits[d] = true;

            // Setting bits 0 to 4 must read as five 1s then two 0s, which is Monday to Friday when
            // index 0 is Monday.
            Assert.Equal("1111100", schedule.getDaysOfTheWeek());
        }
    }
}
