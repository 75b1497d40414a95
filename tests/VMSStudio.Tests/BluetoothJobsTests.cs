using System;
using System.Net.Sockets;
using VMSNetworkClassLib;
using VMSNetworkClassLib.VMSBluetooth;
using Xunit;

namespace VMSStudio.Tests
{
    /// <summary>
    /// The Bluetooth sign jobs (16-23) from the window's call to the bytes the sign receives, as
    /// far as they load under Mono: the reply parsing and the frame send touch myMessage (an
    /// ImageSource field) and do not.
    /// </summary>
    public class BluetoothJobsTests
    {
        /// <summary>
        /// Runs one window action on a device joined to its service as connectToBTDevice joins
        /// them (a loopback socket stands in for the RFCOMM link) and returns what the sign read.
        /// </summary>
        private static string SignReads(Action<VMSBTDevice, VMSBTCommandsService> action, int byteCount, Action<string> log = null)
        {
            var device = new VMSBTDevice();
            VMSBTCommandsService.rawDataRecievedEventHandler logHandler = m => log?.Invoke(m);
            // onRawDataRecieved is static. The handler is removed in the finally block so later
            // tests do not feed this log.
            VMSBTCommandsService.onRawDataRecieved += logHandler;
            VMSBTCommandsService connected = NetworkTests.Connect(device, out TcpClient sign);
            using (sign)
            using (var service = connected)
            {
                try
                {
                    device.myCmdService = service;
                    action(device, service);
                    NetworkStream stream = sign.GetStream();
                    // A missing byte fails after two seconds instead of hanging the test. Read may
                    // return fewer bytes than asked, hence the loop.
                    stream.ReadTimeout = 2000;
                    byte[] read = new byte[byteCount];
                    for (int n = 0; n < byteCount;)
                        n += stream.Read(read, n, byteCount - n);
                    // Nothing more may follow.
                    stream.ReadTimeout = 300;
                    // A read that times out throws IOException. This passes only if nothing more
                    // arrives within 300 ms. With byteCount 0 it is the only check made.
                    Assert.Throws<System.IO.IOException>(() => stream.ReadByte());
                    // Gives uppercase hex pairs joined by dashes, the form of the expected
                    // strings, and "" for an empty array.
                    return BitConverter.ToString(read);
                }
                finally
                {
                    // Runs even when an assertion above throws, so the socket and the service do
                    // not outlive the test.
                    service.endCurrentService();
                    device.myBTClient.Close();
                    VMSBTCommandsService.onRawDataRecieved -= logHandler;
                }
            }
        }

        [Theory]
        [InlineData("connect", "10-02-04-01-EA-C1-10-03")]                      // 18: the init sequence starts with GET_HWCONFIG
        [InlineData("power", "10-02-02-01-00-CD-91-10-03")]                     // 19: VMS_ON_OFF off
        [InlineData("lower", "10-02-10-10-01-01-EF-AC-10-03")]                  // 19: VMS_UP_DOWN down, type 0x10 doubled
        [InlineData("get frame", "10-02-0E-01-03-00-01-00-0F-8C-10-03")]        // 19: GET_FRAME message 3, frame 1
        [InlineData("radar", "10-02-08-01-01-3C-01-05-03-01-02-01-04-06-01-40-D8-10-03")] // 21: SET_RADAR, 11 bytes
        [InlineData("arrow board", "10-02-0D-01-01-01-04-05-02-F6-81-10-03")]   // 22: SET_AB_CMD front, down, pattern, beacons, lights
        [InlineData("arrow board only", "7B-52-43-70-01-01-F8-7D")]             // 22: {RC p}: the right work light's own state
        [InlineData("account", "10-02-0B-01-44-65-70-6F-74-31-34-33-32-31-54-41-10-03")] // 23: SET_UserPASS, name then password
        public void SignJob_sends_its_command_frame(string job, string expected)
        {
            // Both arrow-board cases share this status. Only ABCurrentControlType and IS_AB_ONLY
            // differ between them.
            var board = new ABStatus { IsFront = true, ActuatorOps = abActuatorOps.Lowering, PatternsFront = abPatterns.WigWag,
                                       IsBeaconOn = true, IsBeaconOn3 = true, IsWorkLightRightOn = true };
            // Reads exactly as many bytes as expected has hex pairs, for example 8 for "connect".
            string sent = SignReads((device, service) =>
            {
                switch (job)
                {
                    case "connect":
                        service.startInitSeq();
                        break;
                    case "power":
                        device.VMS_STATUS_ONOFF = true;
                        service.sendSetVMS_OnOff(device.VMS_STATUS != "ON");
                        break;
                    case "lower":
                        service.sendSetVMS_UpDown(true);
                        break;
                    case "get frame":
                        device.VMS_MESSAGE_ID = "3";
                        service.sendGetCurFrame();
                        break;
                    case "radar":
                        device.Radar_Status = true;
                        device.Radar_SLimit = 60;
                        device.Radar_ShowSpeed = true;
                        device.Radar_speed_gap = 5;
                        device.Radar_ShowSpeedTime = 3;
                        device.Radar_ShowOSMessage = true;
                        // Appears in the frame as 01-02, high byte first.
                        device.Radar_OverMessage = 0x0102;
                        device.Radar_ShowmessageTime = 4;
                        device.Radar_Changeto_defaulu_messageTime = 6;
                        device.Radar_log = true;
                        service.sendRadarconfigurations();
                        break;
                    case "arrow board":
                        board.ABCurrentControlType = ABStatus.abControlType.AB_DOWN_D;
                        service.sendABCMD(board);
                        break;
                    case "arrow board only":
                        device.IS_AB_ONLY = true;
                        board.ABCurrentControlType = ABStatus.abControlType.AB_WR_p;
                        service.sendABCMD(board);
                        break;
                    case "account":
                        device.PendUserName = "Depot1";
                        device.PendPassword = "4321";
                        service.sendUserCommand(VMSBTCommandsService.commandTypeEnum.SET_UserPASS);
                        break;
                }
            }, expected.Split('-').Length);

            Assert.Equal(expected, sent);
        }

        [Fact]
        public void UserCommand_waits_for_the_previous_one_but_the_account_change_does_not()
        {
            string log = "";
            // 9 + 18 is the power frame plus the account frame. Reading exactly that much and then
            // nothing shows the VMS_UP_DOWN frame never went out.
            string sent = SignReads((device, service) =>
            {
                service.sendSetVMS_OnOff(false);
                service.sendSetVMS_UpDown(true);
                device.PendUserName = "Depot1";
                device.PendPassword = "4321";
                service.sendUserCommand(VMSBTCommandsService.commandTypeEnum.SET_UserPASS);
            }, 9 + 18, m => log += m);

            // VMS_ON_OFF (seq 1), no VMS_UP_DOWN, then SET_UserPASS (seq 2).
            Assert.Equal("10-02-02-01-00-CD-91-10-03-10-02-0B-02-44-65-70-6F-74-31-34-33-32-31-AE-39-10-03", sent);
            // Shows the up-down command was held by the wait rule and not lost in the write.
            Assert.Contains("waiting previous cmd to complete", log);
        }

        [Fact]
        public void ArrowBoardCommand_is_not_sent_while_the_board_reports_a_comms_failure()
        {
            string sent = SignReads((device, service) =>
            {
                // The check uses the device's current board state, not the status passed to
                // sendABCMD.
                device.abStatesCurrent.IsCommsFail = true;
                service.sendABCMD(new ABStatus { IsBeaconOn = true, ABCurrentControlType = ABStatus.abControlType.AB_BEACON_W });
            }, 0);

            Assert.Equal("", sent);
        }
    }
}
