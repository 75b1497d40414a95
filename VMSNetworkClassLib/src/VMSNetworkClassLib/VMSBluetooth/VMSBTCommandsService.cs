using LedmatrixControl.VMSStudioClasses;
using InTheHand.Net;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Timers;
using System.Windows;

namespace VMSNetworkClassLib.VMSBluetooth
{
    public class VMSBTCommandsService : IDisposable
    {
        public enum commandTypeEnum
        {
            None = 0,
            VERSION_REQUEST = 1,
            VMS_ON_OFF = 2,
            SOFT_RESET = 3,
            GET_HWCONFIG = 4,
            GET_STATUS = 5,
            STOP_RENDERING = 6,
            START_RENDERING = 7,
            SET_RADAR = 8,
            ADD_FRAME = 9,
            ADD_FRAME_RADAR = 10,
            SET_UserPASS = 11,
            GET_PASS = 12,
            SET_AB_CMD = 13,
            GET_FRAME = 14,
            AB_CONFIG_FLAG = 15,    // this to capture a changed ab config register
            VMS_UP_DOWN = 16,
            CMD_ACK = 17,
            CMD_NAC = 18,

            REQUEST_RECORDS = 31,
            RECORDS_ACK = 32,       // to request the next set 

            AB_POWER_P = 50,
            AB_UP_U = 51,
            AB_DOWN_D = 52,
            AB_BEACON_W = 53,       // Beacon strobe
            AB_WL_p = 54,           // Left work light
            AB_WR_p = 55,           // Right work light
            AB_SEQUENCE_Q = 56,     // changing to a specific sequence, send with the index of the sequence to set
            AB_ENABLE_E = 57,

            UNKNOWN = 100,
            ACK = 0x61,
            NACK = 0x60,
        }

        public enum vmsMovementEnum
        {
            UP = 0x00,
            DOWN = 0x01,
            RISING = 0x02,
            FALLING = 0x03,
            UNKNOWN = 0x04,
        }


        public enum enumInitSequence
        {
            GetHWConfig = 0,
            GetStatus = 1,
            SendAB = 2,
            ReadFrame = 3,
            Complete,
        }

        public enum enumCC
        {
            DLE = 0x10,
            STX = 0x02,
            ETX = 0x03,
        }


        private int sequenceNumber
        {
            get
            {
                return seqNumber;
            }
            set
            {
                if (value > 0xff)
                {
                    seqNumber = 1;
                }
                else
                {
                    seqNumber = value;
                }
            }
        }

        private VMSBTDevice senderDEVICE;
        private NetworkStream sendersBTStream;
        private System.Timers.Timer cmdIssuedWaitTimer = new System.Timers.Timer();
        private System.Timers.Timer timerPolling = new System.Timers.Timer();
        private System.Timers.Timer timerABRasingWait = new System.Timers.Timer();
        private bool isCmdBlocked;
        private VMSBTCmdStateClass currentCmdState;
        private int currentReadFrameN;
        private int currentReadMsgN;
        private enumInitSequence initSeq;
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);
        private int seqNumber;

        [System.ComponentModel.Bindable(true)]
        public bool isReceiving;
        public bool abUDWaitFlg;
        public bool abConfigFlgDone;

        public delegate void rawDataRecievedEventHandler(string message);
        public static event rawDataRecievedEventHandler onRawDataRecieved;

        public delegate void statusRecievedEventHandler(bool messageDisplayChange, bool isConfigureCMD, bool isChangeDInfo, bool isCmdComplete);
        public static event statusRecievedEventHandler statusChanged;

        Thread pollThread;
        bool disposed = false;

        public VMSBTCommandsService(VMSBTDevice senderBTDEVICE, int BlockTime_ms, int pollTime_ms)
        {
            senderDEVICE = senderBTDEVICE;
            sendersBTStream = senderDEVICE.myBTClient.GetStream();

            isCmdBlocked = false;
            cmdIssuedWaitTimer.Elapsed -= this.CmdIssuedWaitTimer_Elapsed;
            cmdIssuedWaitTimer.Elapsed += this.CmdIssuedWaitTimer_Elapsed;
            cmdIssuedWaitTimer.Interval = BlockTime_ms;
            cmdIssuedWaitTimer.Enabled = true;

            timerPolling.Elapsed -= this.TimerPolling_Elapsed;
            timerPolling.Elapsed += this.TimerPolling_Elapsed;
            timerPolling.Interval = pollTime_ms;

            timerABRasingWait.Elapsed -= this.TimerABRasingWait_Elapsed;
            timerABRasingWait.Elapsed += this.TimerABRasingWait_Elapsed;
            timerABRasingWait.Interval = 20000;

            sequenceNumber = 0;
        }

        private void VMSBTCmdStateClass_onCmdTimedOut(object sender, int seqNumber, int retryNum, bool failed, VMSBTDevice device)
        {
            if (senderDEVICE == null)
            {
                senderDEVICE = device;
                currentCmdState = senderDEVICE.myCmdService.currentCmdState;
            }
            // The event is shared by every service: each acts only on its own device's command.
            if (device != senderDEVICE)
                return;

            VMSBTCmdStateClass callerObj = (VMSBTCmdStateClass)sender;
            if (failed)
            {
                onRawDataRecieved($"\n" + senderDEVICE.DeviceName + $":failed to respond to cmd {Enum.GetName(typeof(commandTypeEnum), currentCmdState.Command)}\n");
                senderDEVICE.Connected = false;
                endCurrentService();
                VMSBTCmdStateClass.onCmdTimedOut -= this.VMSBTCmdStateClass_onCmdTimedOut;
            }
            else
            {
                if (!callerObj.Completed)
                {
                    sendCommandData(currentCmdState.Command);
                }
                else
                {
                    onRawDataRecieved($"\nCMD {Enum.GetName(typeof(commandTypeEnum), currentCmdState.Command)} complete\n");
                }
            }
        }

        private void CmdIssuedWaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            cmdIssuedWaitTimer.Stop();
            isCmdBlocked = false;
            return;
        }

        private void TimerABRasingWait_Elapsed(object sender, ElapsedEventArgs e)
        {
            abUDWaitFlg = false;
            timerABRasingWait.Stop();
        }

        private void TimerPolling_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (senderDEVICE == null)
            {
                timerPolling.Stop();
                return;
            }

            if(senderDEVICE.Connected == false)
            {
                timerPolling.Stop();
                return;
            }
            sendPollCommand();
            return;
        }

        // ----------------------------------------------------

        public void sendRadarconfigurations()
        {
            sendUserCommand(commandTypeEnum.SET_RADAR);
        }


        public void sendSetVMS_OnOff(bool state)
        {
            senderDEVICE.requestON_OFF = state;
            sendUserCommand(commandTypeEnum.VMS_ON_OFF);

        }

        public void sendSetVMS_UpDown(bool state)
        {
            senderDEVICE.requestUP_DOWN = state;
            sendUserCommand(commandTypeEnum.VMS_UP_DOWN);

        }


        /// <summary>
        ///     fire and forget, we might not even care what the response was
        /// </summary>
        public void sendGetStatus()
        {
            sendUserCommand(commandTypeEnum.GET_STATUS);
        }


        public void sendMessageToVMS()
        {
            if (senderDEVICE.Connected == false)
            {
                onRawDataRecieved("\nNot connected to a VMS, cannot send.\n");
                return;
            }
            senderDEVICE.frameNumTobeSent = 0;
            sendUserCommand(commandTypeEnum.ADD_FRAME);
        }

        public void sendMessageToRadarVMS()
        {
            if (senderDEVICE.Connected == false)
            {
                onRawDataRecieved("\nNot connected to a VMS, cannot send.\n");
                return;
            }
            senderDEVICE.frameNumTobeSent = 0;
        }

        public void sendABCMD(ABStatus ABStatesToSend)
        {
            if (senderDEVICE.abStatesCurrent.IsCommsFail == true)
            {
                return;
            }
            if (abUDWaitFlg)
            {
                if((ABStatesToSend.ABCurrentControlType == ABStatus.abControlType.AB_DOWN_D) || (ABStatesToSend.ABCurrentControlType == ABStatus.abControlType.AB_UP_U))
                {
                    if(((senderDEVICE.abStatesCurrent.ActuatorOps == abActuatorOps.Lowering)&&(ABStatesToSend.ABCurrentControlType == ABStatus.abControlType.AB_DOWN_D)))
                    {
                        return;
                    }
                    if ( ( senderDEVICE.abStatesCurrent.ActuatorOps == abActuatorOps.Raising)&&(ABStatesToSend.ABCurrentControlType == ABStatus.abControlType.AB_UP_U))
                    {
                        return;
                    }
                }
            }
            senderDEVICE.abStatesToBeSent = ABStatesToSend;

            if(senderDEVICE.IS_AB_ONLY)
            {
                sendUserCommand((commandTypeEnum)ABStatesToSend.ABCurrentControlType);
            }
            else
            {
                sendUserCommand(commandTypeEnum.SET_AB_CMD);
            }
        }

        public void endCurrentService()
        {
            stopPolling();
            isReceiving = false;
            if (currentCmdState != null)
            {
                currentCmdState.closeTimedOutTimer();
                currentCmdState.Dispose();
            }
        }


        public void startPolling()
        {
            if (senderDEVICE.IS_AB_ONLY)
            {
                return;
            }
            sendPollCommand();
            timerPolling.Start();

        }

        public void stopPolling()
        {
            timerPolling.Stop();
        }



        public void startInitSeq()
        {
            initSeq = enumInitSequence.GetHWConfig;
            sendInitCMD();
        }

        private void sendInitCMD()
        {
            switch (initSeq)
            {
                case enumInitSequence.GetHWConfig:
                    sendCommandData(commandTypeEnum.GET_HWCONFIG);
                    break;
                case enumInitSequence.GetStatus:
                    sendCommandData(commandTypeEnum.GET_STATUS);
                    break;
                case enumInitSequence.SendAB:
                    break;
                case enumInitSequence.ReadFrame:
                    sendGetCurFrame();
                    break;
                case enumInitSequence.Complete:
                    startPolling();
                    break;
                default:

                    break;
            }
        }

        // -------------------------------------------------------
        // Polling
        // -------------------------------------------------------

        public void sendPollCommand()
        {
            if (initSeq != enumInitSequence.Complete)
            {
                return;
            }

            if(currentCmdState!= null)
            {
                if (!currentCmdState.Completed)
                {
                    return;
                }
            }
            if (pollThread != null)
            {
                pollThread.Abort();
            }
            pollThread = new Thread(() =>
            {
                do
                {
                } while (isCmdBlocked);
                sendCommandData(commandTypeEnum.GET_STATUS);
                return;
            });
            pollThread.Start();
        }


        // register messages received from radar.
        public void GETLOGRECORDS()
        {
            if (senderDEVICE.Log_messagereadcount > senderDEVICE.Log_messagecount_Available)
            {
                senderDEVICE.Log_messagereadcount = senderDEVICE.Log_messagecount_Available;
            }

            // more than 25 records in memory
            if (senderDEVICE.Log_messagereadcount > 25)
            {
                senderDEVICE.Log_messagecount = 25;// request max 25 records
                senderDEVICE.Log_messagereadcount = senderDEVICE.Log_messagereadcount - 25;//last 25 messages
                sendCommandData(VMSBTCommandsService.commandTypeEnum.REQUEST_RECORDS);
            }
            // less than 25 messages in memory
            else if (senderDEVICE.Log_messagereadcount > 0)
            {
                senderDEVICE.Log_messagecount = senderDEVICE.Log_messagereadcount;
                senderDEVICE.Log_messagereadcount = 0;
                sendCommandData(VMSBTCommandsService.commandTypeEnum.REQUEST_RECORDS);
            }

        }


        public void printradarrecords()
        {
            senderDEVICE.Radar_LOG_decoded_data = "";
            for (int i = 0; i < senderDEVICE.radar_LOGS_data.Count; i++)
            {

                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + (i+1).ToString() + "." + "  ";

                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].year.ToString() + "/";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].month.ToString() + "/";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].day.ToString() + "  ";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].hour.ToString() + ":";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].minite.ToString() + ":";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].second.ToString() + "(";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].milisecond.ToString() + ") / LNG: ";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].longitude + " / LAT: ";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].latitude + " / VehicleSpeed: ";                
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].Vehicle_speed.ToString() + " / SetSpeed: ";
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].speed_limit.ToString() + " / Direction: ";                
                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + senderDEVICE.radar_LOGS_data[i].derection + "\n";                
                
            }
        }

        public void GETLOGRECORDS_ACK()
        {
            sendCommandData(VMSBTCommandsService.commandTypeEnum.RECORDS_ACK);
        }



        // -------------------------------------------------------
        // Read the frame
        // -------------------------------------------------------
        public void GetFrameNo(int messageNo)
        {
            currentReadFrameN = 1;
            currentReadMsgN = messageNo;

            sendCommandData(commandTypeEnum.GET_FRAME);
        }

        /// <summary>
        ///     Currently, hard-coded to read the first frame of the message
        ///     and the current message being displayed
        /// </summary>
        public void sendGetCurFrame()
        {
            currentReadFrameN = 1;
            currentReadMsgN = Convert.ToInt16(senderDEVICE.VMS_MESSAGE_ID);
            sendCommandData(commandTypeEnum.GET_FRAME);
        }



        /// <summary>
        ///   Blocks polling until the command issued wait timer elapses and refuses a new
        ///   command while the previous one has not completed (frame and user/password
        ///   sends excepted).
        /// </summary>
        /// <param name="cmd"></param>
        public void sendUserCommand(commandTypeEnum cmd)
        {
            cmdIssuedWaitTimer.Start();
            isCmdBlocked = true;
            if ((currentCmdState != null) && ((cmd != commandTypeEnum.ADD_FRAME) && cmd != commandTypeEnum.SET_UserPASS))
            {
                if (!currentCmdState.Completed)
                {
                    onRawDataRecieved($"\n" + senderDEVICE.DeviceName + ":waiting previous cmd to complete, try again\n");
                    return;
                }
            }
            sendCommandData(cmd);
        }


        // -------------------------------------------------------
        // Send Commands
        // -------------------------------------------------------

        private void sendCommandData(commandTypeEnum cmd)
        {
            if (!senderDEVICE.myBTClient.Client.Connected)
            {
                senderDEVICE.Connected = false;
                currentCmdState?.sequenceComplete();
                senderDEVICE.abSendStatesComplete();
                if (currentCmdState != null)
                    currentCmdState.Completed = true;
                statusChanged(false, false, false, true);
                return;
            }

            sequenceNumber++;

            if (currentCmdState != null)
            {
                if (cmd == commandTypeEnum.ADD_FRAME | cmd == commandTypeEnum.GET_FRAME)
                {
                    currentCmdState.TimedOutValue = 5000; // ms
                }
                else
                {
                    currentCmdState.TimedOutValue = 3000; // ms
                }
            }


            byte[] scb;
            try
            {
                if (currentCmdState == null)
                {
                    currentCmdState = new VMSBTCmdStateClass(sequenceNumber, cmd, 2000, 2, senderDEVICE);// 2secs timeout, 2 repeat
                    VMSBTCmdStateClass.onCmdTimedOut -= this.VMSBTCmdStateClass_onCmdTimedOut;
                    VMSBTCmdStateClass.onCmdTimedOut += this.VMSBTCmdStateClass_onCmdTimedOut;
                    scb = getCommandByteData(cmd, sequenceNumber);
                    sendersBTStream.Write(scb, 0, scb.Length);
                    currentCmdState.startTimedOutTimer();
                }
                else
                {
                    if (currentCmdState.Completed == true)
                    {
                        currentCmdState.SequenceNum = sequenceNumber;
                        currentCmdState.Command = cmd;

                        currentCmdState.Completed = false;
                        scb = getCommandByteData(cmd, sequenceNumber);
                        sendersBTStream.Write(scb, 0, scb.Length);

                        currentCmdState.startTimedOutTimer();

                    }
                    else
                    {
                        currentCmdState.SequenceNum = sequenceNumber;
                        currentCmdState.Command = cmd;
                        scb = getCommandByteData(cmd, sequenceNumber);
                        sendersBTStream.Write(scb, 0, scb.Length);
                        currentCmdState.startTimedOutTimer();
                    }
                }
            }
            catch (IOException ioex)
            {
                senderDEVICE.Connected = false;
                senderDEVICE.abSendStatesComplete();
                statusChanged(false, false, false, true);
                onRawDataRecieved($"\nError VMSBTCommandService-439, IOException: {ioex.Message}\n");
                return;
            }
            
            onRawDataRecieved($"\nCMD {Enum.GetName(typeof(commandTypeEnum), currentCmdState.Command)} sent.\n");
            if (currentCmdState.Command == commandTypeEnum.ADD_FRAME)
            {
                onRawDataRecieved($"{BitConverter.ToString(scb, 0, 17)}.... CRC:{BitConverter.ToString(scb, scb.Length - 4, 2)}\n");
            }
            else
            {
                onRawDataRecieved($"{BitConverter.ToString(scb.ToArray())}\n");
            }
        }

        private void sendCommandAgain(VMSBTCmdStateClass cmdSeq)
        {

            byte[] b = System.Text.Encoding.ASCII.GetBytes($"\n" + senderDEVICE.DeviceName + ":\n");
            sendersBTStream.WriteAsync(b, 0, b.Length);

            byte[] s = getCommandByteData(cmdSeq.Command, 1);
            sendersBTStream.WriteAsync(s, 0, s.Length);
        }


        //------------------------------------------------------------------
        #region Build Byte array from command
        //------------------------------------------------------------------

        /// <summary>
        ///  Builds the bytes for a command.  Simple arrow board commands are framed as
        ///  {RC[code][length][data][checksum]}, all others as
        ///  [STX][type][sequence][data][CRC x2 bytes][ETX], DLE escaped.
        /// </summary>
        /// <param name="_commandType">the command type</param>
        /// <param name="sequenceNum">the sequence number sent with the command</param>
        /// <returns></returns>
        public byte[] getCommandByteData(commandTypeEnum _commandType, int sequenceNum)
        {
            List<byte> byteArrayList = new List<byte>();

            List<byte> levelInfoData = new List<byte>();
            List<byte> cmdData = new List<byte>();
            bool ABCmd = false;
            char ABCode = ' ';
            switch (_commandType)
            {
                case commandTypeEnum.VERSION_REQUEST:

                    break;
                case commandTypeEnum.VMS_ON_OFF:
                    byte onOffState;// enabled
                    if (senderDEVICE.requestON_OFF == true)
                        onOffState = 0x01;
                    else
                        onOffState = 0x00;
                    levelInfoData.Add(Convert.ToByte(onOffState));
                    break;
                case commandTypeEnum.SOFT_RESET:

                    break;
                case commandTypeEnum.GET_HWCONFIG:

                    break;
                case commandTypeEnum.GET_STATUS:

                    break;
                case commandTypeEnum.STOP_RENDERING:

                    break;
                case commandTypeEnum.START_RENDERING:

                    break;
                case commandTypeEnum.SET_RADAR:
                    {
                        byte Radar_Enable = 0x00; //
                        if (senderDEVICE.Radar_Status == true)
                            Radar_Enable = 0x01;
                        else
                            Radar_Enable = 0x00;

                        byte Radar_switch_state = 0x00;// on off 
                        if (senderDEVICE.Radar_ShowSpeed == true)
                            Radar_switch_state = 0x01;
                        else
                            Radar_switch_state = 0x00;

                        byte Radar_speedlimit = (byte)senderDEVICE.Radar_SLimit;
                        byte Radar_Gap = (byte)senderDEVICE.Radar_speed_gap;
                        byte Radar_displayspeed_time = (byte)senderDEVICE.Radar_ShowSpeedTime;

                        byte overmessage_state = 0x00;
                        if (senderDEVICE.Radar_ShowOSMessage == true)
                            overmessage_state = 0x01;
                        else
                            overmessage_state = 0x00;
                        byte overmessage_displaytime = (byte)senderDEVICE.Radar_ShowmessageTime;

                        byte overmessage_report = 0x00;
                        if (senderDEVICE.Radar_log == true)
                            overmessage_report = 0x01;
                        else
                            overmessage_report = 0x00;

                        byte overmessage_H = (byte)(senderDEVICE.Radar_OverMessage >> 8);
                        byte overmessage_L = (byte)(senderDEVICE.Radar_OverMessage & 0x00FF);

                        byte Radar_message_changetime = (byte)senderDEVICE.Radar_Changeto_defaulu_messageTime;

                        // set all data
                        levelInfoData.Add(Radar_Enable);
                        levelInfoData.Add(Radar_speedlimit);
                        levelInfoData.Add(Radar_switch_state);
                        levelInfoData.Add(Radar_Gap);
                        levelInfoData.Add(Radar_displayspeed_time);

                        levelInfoData.Add(overmessage_state);
                        levelInfoData.Add(overmessage_L);
                        levelInfoData.Add(overmessage_H);
                        levelInfoData.Add(overmessage_displaytime);
                        levelInfoData.Add(Radar_message_changetime);
                        levelInfoData.Add(overmessage_report);

                    }
                    break;
                case commandTypeEnum.ADD_FRAME:
                    {
                        byte[] frameByteArr = getBTByteArrayFromFrame_Basic(senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent]);
                        byte[] messageId = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.MessageID);
                        byte[] VMS_DEVICE_ROW = BitConverter.GetBytes((short)senderDEVICE.VMS_ROW);
                        byte[] VMS_DEVICE_COL = BitConverter.GetBytes((short)senderDEVICE.VMS_COL);
                        byte[] frameId = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent].FrameID);
                        byte[] frameTime = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent].FrameTime);
                        byte[] frameTotalCount = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames.Count);


                        levelInfoData.AddRange(messageId);
                        levelInfoData.AddRange(VMS_DEVICE_ROW);
                        levelInfoData.AddRange(VMS_DEVICE_COL);
                        levelInfoData.AddRange(frameId);
                        levelInfoData.AddRange(frameTime);
                        levelInfoData.AddRange(frameTotalCount);
                        levelInfoData.AddRange(new byte[] { 0x00, 0x00, 0x00, 0x00 });
                        levelInfoData.AddRange(frameByteArr);

                    }
                    break;
                case commandTypeEnum.ADD_FRAME_RADAR:
                    {
                        byte[] frameByteArr = getBTByteArrayFromFrame_Basic(senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent]);
                        byte[] messageId = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.MessageID);
                        byte[] VMS_DEVICE_ROW = BitConverter.GetBytes((short)senderDEVICE.VMS_ROW);
                        byte[] VMS_DEVICE_COL = BitConverter.GetBytes((short)senderDEVICE.VMS_COL);
                        byte[] frameId = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent].FrameID);
                        byte[] frameTime = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames[senderDEVICE.frameNumTobeSent].FrameTime);
                        byte[] frameTotalCount = BitConverter.GetBytes((short)senderDEVICE.MyMessageToBeSent.frames.Count);


                        levelInfoData.AddRange(messageId);
                        levelInfoData.AddRange(VMS_DEVICE_ROW);
                        levelInfoData.AddRange(VMS_DEVICE_COL);
                        levelInfoData.AddRange(frameId);
                        levelInfoData.AddRange(frameTime);
                        levelInfoData.AddRange(frameTotalCount);
                        levelInfoData.AddRange(new byte[] { 0x00, 0x00 });
                        levelInfoData.AddRange(frameByteArr);

                    }
                    break;
                case commandTypeEnum.SET_UserPASS:
                    {
                        char[] charArray = senderDEVICE.PendUserName.ToCharArray();
                        byte[] userID = System.Text.Encoding.ASCII.GetBytes(charArray);
                        char[] charArray2 = senderDEVICE.PendPassword.ToCharArray();
                        byte[] userPass = System.Text.Encoding.ASCII.GetBytes(charArray2);

                        levelInfoData.AddRange(userID);
                        levelInfoData.AddRange(userPass);

                    }
                    break;
                case commandTypeEnum.GET_PASS:

                    break;
                case commandTypeEnum.SET_AB_CMD:
                    {
                        byte front = 0x00;
                        if (senderDEVICE.abStatesToBeSent.IsFront == true)
                        {
                            front = 0x01;
                        }
                        levelInfoData.Add(Convert.ToByte((front))); //1:front, 0:rear
                        byte raise_down = 0x00;
                        if (senderDEVICE.abStatesToBeSent.ActuatorOps == abActuatorOps.Raising)
                        {
                            raise_down = 0x00;
                        }
                        else if (senderDEVICE.abStatesToBeSent.ActuatorOps == abActuatorOps.Lowering)
                        {
                            raise_down= 0x01;
                        }
                        else if (senderDEVICE.abStatesToBeSent.ActuatorOps == abActuatorOps.Lowered)
                        {
                            raise_down= 0x01;
                        }
                        else if (senderDEVICE.abStatesToBeSent.ActuatorOps == abActuatorOps.Raised)
                        {
                            raise_down = 0x00;
                        }
                        levelInfoData.Add(Convert.ToByte((raise_down))); // 1: down, 0: up

                        if (front == 1)
                        {
                            levelInfoData.Add(Convert.ToByte((senderDEVICE.abStatesToBeSent.PatternsFront)));
                        }
                        else
                        {
                            levelInfoData.Add(Convert.ToByte((senderDEVICE.abStatesToBeSent.PatternsBack)));
                        }
                        byte beacon = 0x00;
                        beacon = (byte)(beacon | (Convert.ToByte((senderDEVICE.abStatesToBeSent.IsBeaconOn) == true ? 0x01 : 0x00)));
                        beacon = (byte)(beacon | (Convert.ToByte((senderDEVICE.abStatesToBeSent.IsBeaconOn2) == true ? 0x01 << 1 : 0x00 << 1)));
                        beacon = (byte)(beacon | (Convert.ToByte((senderDEVICE.abStatesToBeSent.IsBeaconOn3) == true ? 0x01 << 2 : 0x00 << 2)));
                        levelInfoData.Add(Convert.ToByte((beacon)));

                        byte work;
                        if (!senderDEVICE.abStatesToBeSent.IsWorkLightLeftOn)
                        {
                            if (!senderDEVICE.abStatesToBeSent.IsWorkLightRightOn)
                            {
                                work = 0x00;
                            }
                            else
                            {
                                work = 0x02;
                            }
                        }
                        else
                        {
                            if (!senderDEVICE.abStatesToBeSent.IsWorkLightRightOn)
                            {
                                work = 0x01;
                            }
                            else
                            {
                                work = 0x03;
                            }
                        }
                        levelInfoData.Add(Convert.ToByte((work)));
                    }
                    break;
                case commandTypeEnum.VMS_UP_DOWN:
                    byte vmsUpOrDown = 0x01;// up or down, not on or off
                    if (senderDEVICE.requestUP_DOWN != true)
                        vmsUpOrDown = 0x00;
                    levelInfoData.Add(Convert.ToByte(vmsUpOrDown));
                    break;

                case commandTypeEnum.AB_POWER_P:
                    ABCmd = true;
                    ABCode = 'P';
                    levelInfoData.Add(Convert.ToByte(1));
                    break;
                case commandTypeEnum.AB_UP_U:
                    ABCmd = true;
                    ABCode = 'U';
                    levelInfoData.Add(Convert.ToByte(1));
                    break;
                case commandTypeEnum.AB_DOWN_D:
                    ABCmd = true;
                    ABCode = 'D';
                    levelInfoData.Add(Convert.ToByte(1));
                    break;
                 case commandTypeEnum.AB_BEACON_W:
                    ABCmd = true;
                    ABCode = 'W';
                    levelInfoData.Add(Convert.ToByte(senderDEVICE.abStatesToBeSent.IsBeaconOn == true ? 0x01 : 0x00));
                    break;
                case commandTypeEnum.AB_WL_p:
                case commandTypeEnum.AB_WR_p:
                    ABCmd = true;
                    ABCode = 'p';
                    levelInfoData.Add(Convert.ToByte((_commandType == commandTypeEnum.AB_WR_p ? senderDEVICE.abStatesToBeSent.IsWorkLightRightOn : senderDEVICE.abStatesToBeSent.IsWorkLightLeftOn) == true ? 0x01 : 0x00));
                    break;

                case commandTypeEnum.AB_SEQUENCE_Q:
                    ABCmd = true;
                    ABCode = 'Q';
                    levelInfoData.Add(Convert.ToByte( senderDEVICE.abStatesToBeSent.PatternsBack));
                    break;

                case commandTypeEnum.AB_ENABLE_E:
                    ABCmd = true;
                    ABCode = 'E';
                    levelInfoData.AddRange(BitConverter.GetBytes((short)327));
                    break;

                case commandTypeEnum.GET_FRAME:
                    byte[] frameNumber = BitConverter.GetBytes(Convert.ToInt16(currentReadFrameN));
                    byte[] msgNumber = BitConverter.GetBytes(Convert.ToInt16(currentReadMsgN));
                    levelInfoData.AddRange(msgNumber);
                    levelInfoData.AddRange(frameNumber);
                    break;

                case commandTypeEnum.REQUEST_RECORDS:
                    byte recordcount = (byte)senderDEVICE.Log_messagecount;
                    levelInfoData.Add(recordcount);
                    break;
                case commandTypeEnum.RECORDS_ACK:
                    byte recordackcount = (byte)senderDEVICE.Log_messagecount;
                    levelInfoData.Add(recordackcount);
                    break;
                default:

                    break;
            }

            if (ABCmd) // different params
            {
                cmdData.Add(Convert.ToByte('R'));
                cmdData.Add(Convert.ToByte('C'));
                cmdData.Add(Convert.ToByte(ABCode));
                cmdData.Add(Convert.ToByte((levelInfoData.Count)));
                cmdData.AddRange(levelInfoData);

                byte calcBCC = 0;
                foreach(byte B in cmdData)
                {
                    calcBCC += B;
                }
                calcBCC = (byte)(~calcBCC);
                byteArrayList.Add(Convert.ToByte('{'));
                byteArrayList.AddRange(cmdData);
                byteArrayList.Add(calcBCC);
                byteArrayList.Add(Convert.ToByte('}'));


                return byteArrayList.ToArray();
            }
            else
            {
                //STX A TYPE SEQ 01 len CRClowhi ETX
                cmdData.Add(Convert.ToByte(_commandType));
                cmdData.Add(Convert.ToByte(sequenceNum));
                cmdData.AddRange(levelInfoData);
                ushort crcw = Crc16Ccitt(cmdData.ToArray());


                byteArrayList.Add(Convert.ToByte(VMSBTCommandsService.enumCC.STX));
                byteArrayList.Add(Convert.ToByte(_commandType));
                byteArrayList.Add(Convert.ToByte(sequenceNum));
                byteArrayList.AddRange(levelInfoData);
                byteArrayList.AddRange(BitConverter.GetBytes(crcw));
                byteArrayList.Add(Convert.ToByte(VMSBTCommandsService.enumCC.ETX));

                return dleEscape(byteArrayList.ToArray());
            }

        }
        #endregion
        //------------------------------------------------------------------
        //------------------------------------------------------------------

        /// <summary>
        ///     This async function reads the data coming from the VMS
        /// </summary>
        /// <returns></returns>
        public async void beginRecievingData()
        {
            await sendersBTStream.FlushAsync();
#if DEBUG
            Debug.WriteLine("Awaiting for data...");
#endif
            byte x;
            List<byte> receivedData = new List<byte>();

            bool startRead = false;

            isReceiving = true;
            bool setRegisterFlg = false;
            while (isReceiving)
            {

                try
                {
                    if (sendersBTStream.DataAvailable)
                    {
                        x = (byte)sendersBTStream.ReadByte();

                        receivedData.Add(x);

                        if (senderDEVICE.IS_AB_ONLY)
                        {
                            if (x=='{')
                            {
                                receivedData.Clear();
                                receivedData.Add(x);
                                setRegisterFlg = true;
                            }
                            if (setRegisterFlg && x == '}')
                            {
                                startRead = false;
                                onRawDataRecieved("Slave AB only" + senderDEVICE.DeviceName + $" response:\n{BitConverter.ToString(receivedData.ToArray())}");
                                processABRecievedData(receivedData.ToArray());
                                receivedData.Clear();
                            }
                        }
                        else
                        {
                            if (x == (byte)enumCC.DLE) // if it matches DLE
                            {
                                x = (byte)sendersBTStream.ReadByte();
                                receivedData.Add(x);
                                if (x == (byte)enumCC.STX) // if it matches DLE-STX
                                {
                                    receivedData.Clear();
                                    receivedData.Add((byte)enumCC.DLE);
                                    receivedData.Add((byte)enumCC.STX);
                                    startRead = true;
                                }
                                else if (x == (byte)enumCC.ETX) // found the end
                                {
                                    startRead = false;
                                    onRawDataRecieved("Slave " + senderDEVICE.DeviceName + $" response:\n{BitConverter.ToString(receivedData.ToArray())}");
                                    processRecievedData(receivedData.ToArray());
                                    receivedData.Clear();
                                }
                            }
                            else if ((startRead == false) && (x == 0x0A))
                            {

                                startRead = false;
                                onRawDataRecieved(senderDEVICE.DeviceName + $" uncomplete data:\n{BitConverter.ToString(receivedData.ToArray())}char:" + System.Text.Encoding.UTF8.GetString(receivedData.ToArray()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Some other exception, tell the user
                    if(senderDEVICE != null)
                    {
                        senderDEVICE.Connected = false;
                    }


                    onRawDataRecieved($"\nstream receiver exception:" + ex.Message + $"\n");
                    break;
                }
            }
        }

        /// <summary>
        ///      New non-cmd models require different responses
        /// </summary>
        /// <param name="receivedData"></param>
        public void processABRecievedData(byte[] receivedData)
        {
            if (currentCmdState == null)
            {
                onRawDataRecieved($"\nCommand state null:VMSBTCommandService.cs/745\n");
                return;
            }
            if (!abConfigFlgDone)
            {
                // scan for config bit
                int i = 0;
                foreach (byte j in receivedData)
                {
                    i++;
                    if (j == 0x45 && i + 1 < receivedData.Length)
                    {
                        senderDEVICE.abConfigBits = (enumABConfigBits)BitConverter.ToInt16(receivedData, i);
                        abConfigFlgDone = true;
                        // send a blank, we reconfigured an internal config setting
                        statusChanged(false, true, false, currentCmdState.Completed);
                        return;
                    }
                }
                
                statusChanged(false, true, false, currentCmdState.Completed);

            }
            if (receivedData.Length < 4)
            {
                onRawDataRecieved($"\nCommand bad length\n");
                return;
            }
            if (receivedData[3] == 0x41)// "A" - Ack received
            {
                currentCmdState.sequenceComplete();
                senderDEVICE.abSendStatesComplete();
                currentCmdState.Completed = true;
                statusChanged(false, false, false, currentCmdState.Completed);

                if((currentCmdState.Command == commandTypeEnum.AB_UP_U)|| (currentCmdState.Command == commandTypeEnum.AB_DOWN_D))
                {
                    timerABRasingWait.Start();
                    abUDWaitFlg = true;
                }
            }
            else
            {
                senderDEVICE.abStatesCurrent.unpdateABStatus(receivedData);

                statusChanged(false, false, false, currentCmdState.Completed);
            }

            return;
        }

        private static byte crc8(byte[] receivedData)
        {
            byte CRC = 0x00;
            foreach( byte i in receivedData)
            {
                CRC += i;
            }
            CRC = (byte)(~CRC);
            return CRC;
        }
        /// <summary>
        /// Processes recieved data from the VMS
        /// </summary>
        /// <param name="receivedData"></param>
        public void processRecievedData(byte[] receivedData)
        {
            byte[] unEscapeArray = dleUnescape(receivedData);
            if (unEscapeArray.Length < 6)
            {
                onRawDataRecieved($"\nCommand bad length\n");
                return;
            }
            // must remove DLE tx...and STX
            byte[] UHDARdataFrame = new byte[unEscapeArray.Length - 4];
            Array.Copy(unEscapeArray, 1, UHDARdataFrame, 0, (unEscapeArray.Length - 4));
            // Compute check sums
            ushort CRCcalc = Crc16Ccitt(UHDARdataFrame);
            ushort CRCreceived = (ushort)(BitConverter.ToInt16(unEscapeArray, unEscapeArray.Length - 3));
            if (CRCcalc != CRCreceived)
            {
                onRawDataRecieved($"\nCommand bad CRC\n");
                return;
            }

            switch (unEscapeArray[1])
            {
                case 0x01:
                    if (unEscapeArray[2] == currentCmdState.SequenceNum)
                    {
                        currentCmdState.sequenceComplete();
                        goto default;
                    }
                    else
                    {
                        onRawDataRecieved($"\nCommand bad sequence response\n");
                        return;
                    }
                case 0x02: //NACK, bad sequence number
                    onRawDataRecieved($"\nSlave Error:\n{unEscapeArray.ToString()}\nResend CMD:{currentCmdState.Command.ToString()}\n");
                    // For a GET_FRAME, we don't want to repeat the cmd
                    if (currentCmdState.Command == commandTypeEnum.GET_FRAME)
                    {
                        currentCmdState.Completed = true;
                        statusChanged(false, false, false, currentCmdState.Completed);
                        if (initSeq == enumInitSequence.ReadFrame)
                        {
                            initSeq++;
                            sendInitCMD();
                        }
                    }
                    else
                    {
                        sendCommandData(currentCmdState.Command);
                    }
                    break;
                case 0x03:
                    onRawDataRecieved($"\nSlave request resend... Resending CMD:{currentCmdState.Command.ToString()}\n");
                    sendCommandData(currentCmdState.Command);
                    break;
                case 0x04:
                    onRawDataRecieved($"\nSlave radar response.\n");
                    currentCmdState.Completed = true;
                    currentCmdState.sequenceComplete();
                    break;
                case 0x00: //no error from slave
                default:
                    onRawDataRecieved($"\nCommand completed\n");
                    switch (currentCmdState.Command)
                    {
                        case commandTypeEnum.GET_STATUS:// read vmsdev module structure
                            if (unEscapeArray.Length < 25)
                            {
                                onRawDataRecieved($"\nCommand bad length\n");
                                break;
                            }
                            bool messageDisplayChanged;
                            if (senderDEVICE.VMS_STATUS_ONOFF == Convert.ToBoolean(unEscapeArray[3]))
                            {
                                messageDisplayChanged = false;
                            }
                            else
                            {
                                messageDisplayChanged = true;
                            }
                            senderDEVICE.VMS_STATUS_ONOFF = Convert.ToBoolean(unEscapeArray[3]);
                            senderDEVICE.BATTERY_LEVEL = (BitConverter.ToInt16(unEscapeArray, 4) / 100.0).ToString();
                            senderDEVICE.LIGHT_SENSOR_LEVEL = Convert.ToInt16(unEscapeArray[6]).ToString();
                            senderDEVICE.VMS_MESSAGE_ID = BitConverter.ToInt16(unEscapeArray, 7).ToString();
                            //update radar reading
                            senderDEVICE.Radar_SLimit_stat = unEscapeArray[10];
                            //update VMS motion status
                            senderDEVICE.VMS_UPDOWN = (vmsMovementEnum)unEscapeArray[11];

                            // v2 - update ab
                            senderDEVICE.abStatesCurrent.IsCommsFail = Convert.ToBoolean(unEscapeArray[18]);
                            senderDEVICE.abStatesCurrent.IsLowBat = Convert.ToBoolean(unEscapeArray[19]);
                            if (!abUDWaitFlg)
                            {
                                senderDEVICE.abStatesCurrent.ActuatorOps = (abActuatorOps)unEscapeArray[20];
                            }
                            senderDEVICE.abStatesCurrent.PatternsBack = (abPatterns)unEscapeArray[21];
                            senderDEVICE.abStatesCurrent.PatternsFront = (abPatterns)unEscapeArray[22];
                            senderDEVICE.abStatesCurrent.IsBeaconOn = Convert.ToBoolean(unEscapeArray[23] & 0x01);
                            senderDEVICE.abStatesCurrent.IsBeaconOn2 = Convert.ToBoolean(unEscapeArray[23] & 0x02);
                            senderDEVICE.abStatesCurrent.IsBeaconOn3 = Convert.ToBoolean(unEscapeArray[23] & 0x04);
                            if ((unEscapeArray[24] & 0x01) == 0x01)
                            {
                                senderDEVICE.abStatesCurrent.IsWorkLightLeftOn = true;
                            }
                            else
                            {
                                senderDEVICE.abStatesCurrent.IsWorkLightLeftOn = false;
                            }
                            if ((unEscapeArray[24] & 0x02) == 0x02)
                            {
                                senderDEVICE.abStatesCurrent.IsWorkLightRightOn = true;
                            }
                            else
                            {
                                senderDEVICE.abStatesCurrent.IsWorkLightRightOn = false;
                            }

                            // radar status
                            if (unEscapeArray.Length > 30)
                            {
                                senderDEVICE.Radar_displaymessageID = BitConverter.ToInt16(unEscapeArray, 25);
                                senderDEVICE.Radar_Speed = unEscapeArray[27];
                                senderDEVICE.Vehicle_Derection = (char)unEscapeArray[28];
                                senderDEVICE.Log_messagecount_Available = unEscapeArray[29] | (unEscapeArray[30] << 8);
                            }

                            currentCmdState.Completed = true;
                            senderDEVICE.ABStatusUpdated = true;
                            statusChanged(messageDisplayChanged, false, false, currentCmdState.Completed);
                            if (initSeq == enumInitSequence.GetStatus)
                            {
                                initSeq = enumInitSequence.ReadFrame;
                                sendInitCMD();
                            }
                            break;
                        case commandTypeEnum.GET_HWCONFIG:
                            if (unEscapeArray.Length < 12)
                            {
                                onRawDataRecieved($"\nCommand bad length\n");
                                break;
                            }
                            if (initSeq == enumInitSequence.GetHWConfig)
                            {
                                senderDEVICE.hwConfigbits = (VMSNetworkClassLib.VMSBluetooth.enumVMSHWConfigBits) BitConverter.ToInt16(unEscapeArray, 3);
                                senderDEVICE.abConfigBits = (enumABConfigBits)BitConverter.ToInt16(unEscapeArray, 10);
                                //if the response is longer than, then the device has radar
                                if (unEscapeArray.Length > 22)
                                {
                                    senderDEVICE.radarEnableddevice = true;
                                    if (unEscapeArray[12] > 0)
                                    {
                                        senderDEVICE.Radar_Status = true;
                                    }
                                    else { senderDEVICE.Radar_Status = false; }

                                    senderDEVICE.Radar_SLimit = unEscapeArray[13];
                                    if (unEscapeArray[14] > 0)
                                    {
                                        senderDEVICE.Radar_ShowSpeed = true;
                                    }
                                    else { senderDEVICE.Radar_ShowSpeed = false; }

                                    senderDEVICE.Radar_speed_gap = unEscapeArray[15];
                                    senderDEVICE.Radar_ShowSpeedTime = unEscapeArray[16];
                                    if (unEscapeArray[17] > 0)
                                    {
                                        senderDEVICE.Radar_ShowOSMessage = true;
                                    }
                                    else { senderDEVICE.Radar_ShowOSMessage = false; }

                                    senderDEVICE.Radar_OverMessage = (ushort)((unEscapeArray[18]) + (unEscapeArray[19] << 8));
                                    senderDEVICE.Radar_ShowmessageTime = unEscapeArray[20];
                                    senderDEVICE.Radar_Changeto_defaulu_messageTime = unEscapeArray[21];
                                    if (unEscapeArray[22] > 0)
                                    {
                                        senderDEVICE.Radar_log = true;
                                    }
                                    else { senderDEVICE.Radar_log = false; }

                                }
                                else
                                {
                                    senderDEVICE.radarEnableddevice = false;
                                }
                                currentCmdState.Completed = true;
                                statusChanged(false, true, false, currentCmdState.Completed);
                                initSeq = enumInitSequence.GetStatus;
                                sendInitCMD();
                            }
                            else
                            {
                                sendInitCMD();
                            }
                            break;
                        case commandTypeEnum.SET_RADAR:
                            currentCmdState.Completed = true;
                            statusChanged(true, false, false, currentCmdState.Completed);
                            currentCmdState.sequenceComplete();
                            break;
                        case commandTypeEnum.ADD_FRAME:
                            senderDEVICE.frameNumTobeSent++;
                            if (senderDEVICE.frameNumTobeSent < senderDEVICE.MyMessageToBeSent.frames.Count)
                            {
                                sendCommandData(commandTypeEnum.ADD_FRAME);
                                statusChanged(false, false, false, currentCmdState.Completed);
                            }
                            else
                            {
                                //there will have to be a deep copy here
                                senderDEVICE.currentVMSMessage = (myMessage)DeepClone(senderDEVICE.MyMessageToBeSent);
                                //clear frames
                                senderDEVICE.currentVMSMessage.frames = new System.Collections.ObjectModel.ObservableCollection<myFrame>();
                                foreach (myFrame eachFrame in senderDEVICE.MyMessageToBeSent.frames)
                                {
                                    myFrame eachFrameClone = new myFrame((senderDEVICE.MyMessageToBeSent.frames[0].NbLedRows), (senderDEVICE.MyMessageToBeSent.frames[0].NbLedColumns));
                                    eachFrameClone = (myFrame)DeepClone(eachFrame);
                                    senderDEVICE.currentVMSMessage.frames.Add(eachFrameClone);
                                }
                                senderDEVICE.currentVMSMessage.MessageImage = (senderDEVICE.currentVMSMessage.frames[0].FrameImage);

                                currentCmdState.Completed = true;
                                statusChanged(true, false, false, currentCmdState.Completed);
                                senderDEVICE.frameNumTobeSent = 0;
                            }
                            break;
                        case commandTypeEnum.ADD_FRAME_RADAR:
                            senderDEVICE.frameNumTobeSent++;
                            if (senderDEVICE.frameNumTobeSent < senderDEVICE.MyMessageToBeSent.frames.Count)
                            {
                                sendCommandData(commandTypeEnum.ADD_FRAME_RADAR);

                                statusChanged(false, false, false, currentCmdState.Completed);

                            }
                            else
                            {
                                //there will have to be a deep copy here
                                senderDEVICE.currentVMSMessage = (myMessage)DeepClone(senderDEVICE.MyMessageToBeSent);
                                //clear frames
                                senderDEVICE.currentVMSMessage.frames = new System.Collections.ObjectModel.ObservableCollection<myFrame>();
                                foreach (myFrame eachFrame in senderDEVICE.MyMessageToBeSent.frames)
                                {
                                    myFrame eachFrameClone = new myFrame((senderDEVICE.MyMessageToBeSent.frames[0].NbLedRows), (senderDEVICE.MyMessageToBeSent.frames[0].NbLedColumns));
                                    eachFrameClone = (myFrame)DeepClone(eachFrame);
                                    senderDEVICE.currentVMSMessage.frames.Add(eachFrameClone);
                                }
                                senderDEVICE.currentVMSMessage.MessageImage = (senderDEVICE.currentVMSMessage.frames[0].FrameImage);

                                currentCmdState.Completed = true;
                                statusChanged(true, false, false, currentCmdState.Completed);
                                senderDEVICE.frameNumTobeSent = 0;
                            }
                            break;
                        case commandTypeEnum.GET_FRAME:
                            if (unEscapeArray.Length < 14)
                            {
                                break;
                            }
                            if (unEscapeArray[13] == 0)
                            {
                                currentCmdState.Completed = true;
                                statusChanged(false, false, false, currentCmdState.Completed);
                                if (initSeq == enumInitSequence.ReadFrame)
                                {
                                    initSeq++;
                                    sendInitCMD();
                                }
                                break; 
                            }
                            if (unEscapeArray.Length < 22)
                            {
                                break;
                            }

                            short ColumnCount = BitConverter.ToInt16(unEscapeArray, 7);

                            int FrameID = BitConverter.ToInt16(unEscapeArray, 9);
                            int FrameTime = BitConverter.ToInt16(unEscapeArray, 11);
                            int FrameCount = BitConverter.ToInt16(unEscapeArray, 13);

                            byte[] frameByteArr = new byte[unEscapeArray.Length - 22];
                            Array.Copy(unEscapeArray, 19, frameByteArr, 0, (unEscapeArray.Length - 22));

                            // if the vms is not as defined here, break out.  This is to compensate for a user changing
                            // a vms mid stream and all sorts of issues arising.
                            if (ColumnCount != senderDEVICE.VMS_COL)
                            {
                                currentCmdState.Completed = true;
                                if (initSeq == enumInitSequence.ReadFrame)
                                {
                                    initSeq++;
                                    sendInitCMD();
                                }
                                break;
                            }

                            senderDEVICE.MyMessageReceiving.addFrameFromData_Basic(frameByteArr, FrameID - 1, FrameTime, FrameID);
                            senderDEVICE.MyMessageReceiving.MessageImage = (senderDEVICE.MyMessageReceiving.frames[0].FrameImage);

                            currentReadFrameN = currentReadFrameN + 1;
                            if (currentReadFrameN > FrameCount)
                            {
                                senderDEVICE.currentVMSMessage = senderDEVICE.MyMessageReceiving;
                                currentReadFrameN = 0;
                                currentCmdState.Completed = true;
                                statusChanged(true, false, false, currentCmdState.Completed);
                                if (initSeq == enumInitSequence.ReadFrame)
                                {
                                    initSeq++;
                                    sendInitCMD();
                                }

                            }
                            else // setup frame read curren frame
                            {
                                sendCommandData(commandTypeEnum.GET_FRAME);
                                statusChanged(false, false, false, currentCmdState.Completed);
                            }
                            break;

                        case commandTypeEnum.SET_AB_CMD:
                            if (initSeq == enumInitSequence.SendAB)
                            {
                                initSeq++;
                                sendInitCMD();
                            }
                            senderDEVICE.abSendStatesComplete();
                            currentCmdState.Completed = true;
                            statusChanged(false, false, false, currentCmdState.Completed);
                            if((senderDEVICE.abStatesCurrent.ABCurrentControlType == ABStatus.abControlType.AB_UP_U) || (senderDEVICE.abStatesCurrent.ABCurrentControlType== ABStatus.abControlType.AB_DOWN_D))
                            {
                                timerABRasingWait.Start();
                                abUDWaitFlg = true;
                            }
                            break;

                        case commandTypeEnum.VMS_ON_OFF:
                            senderDEVICE.VMS_STATUS_ONOFF = senderDEVICE.requestON_OFF;

                            currentCmdState.Completed = true;
                            statusChanged(true, false, false, currentCmdState.Completed);
                            break;
                        case commandTypeEnum.VMS_UP_DOWN:
                            currentCmdState.Completed = true;
                            statusChanged(true, false, false, currentCmdState.Completed);
                            break;
                        case commandTypeEnum.SET_UserPASS:
                            currentCmdState.Completed = true;
                            statusChanged(false, false, true, currentCmdState.Completed);
                            break;

                        case commandTypeEnum.REQUEST_RECORDS:

                            int log_messageOKnumber = unEscapeArray[3];

                            if (log_messageOKnumber == 0)
                            {
                                senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + "unavailable";
                                currentCmdState.Completed = true;
                                statusChanged(false, false, false, currentCmdState.Completed);
                                break;
                            }
                            else
                            {
                                //groups of 35 per, 
                                int recordnumber = 6; // first 
                                for (int i = 0; i < log_messageOKnumber; i++)
                                {
                                    try
                                    {
                                        string Direction = "A";
                                        if (unEscapeArray[recordnumber + 32] != 0)
                                            Direction = "R";
                                        
                                        senderDEVICE.radar_LOGS_data.Add(new radarlogs_decode { year = unEscapeArray[recordnumber + 0] + 2000, month = unEscapeArray[recordnumber + 1], day = unEscapeArray[recordnumber + 2] , hour = unEscapeArray[recordnumber + 3], minite = unEscapeArray[recordnumber + 4], second = unEscapeArray[recordnumber + 5], milisecond = unEscapeArray[recordnumber + 6] | (unEscapeArray[recordnumber + 7] << 8), Vehicle_speed = unEscapeArray[recordnumber + 31], speed_limit = unEscapeArray[recordnumber + 30], latitude = System.Text.Encoding.UTF8.GetString(unEscapeArray, recordnumber+19, 11), longitude = System.Text.Encoding.UTF8.GetString(unEscapeArray, recordnumber + 8, 11), derection = Direction });
                                    }
                                    catch {
                                        senderDEVICE.Radar_LOG_decoded_data = senderDEVICE.Radar_LOG_decoded_data + "data error";
                                    }
                                    recordnumber += 35;
                                }
                            }
                            currentCmdState.Completed = true;
                            statusChanged(false, false, false, currentCmdState.Completed);
                            printradarrecords();
                            GETLOGRECORDS_ACK(); //send one more ack
                            break;
                        case commandTypeEnum.CMD_ACK:
                            currentCmdState.Completed = true;
                            statusChanged(false, false, false, currentCmdState.Completed);
                            break;

                        case commandTypeEnum.RECORDS_ACK:
                            currentCmdState.Completed = true;
                            statusChanged(false, false, false, currentCmdState.Completed);
                            GETLOGRECORDS();
                            break;

                        case commandTypeEnum.VERSION_REQUEST:
                        case commandTypeEnum.SOFT_RESET:
                        case commandTypeEnum.STOP_RENDERING:
                        case commandTypeEnum.START_RENDERING:
                        case commandTypeEnum.GET_PASS:
                        case commandTypeEnum.AB_CONFIG_FLAG:
                            break;
                    }
                    break;
            }
        }


        public ushort Crc16Ccitt(byte[] bytes)
        {
            // polynomial G(x) =x16+x12+x5+1 (hex 1021)
            // initial value 0xffff

            // A 256 entry lookup table is built on each call.
            ushort[] table = new ushort[256];
            const ushort poly = 4129; // 0x1021
            ushort initialValue = 0xffff;
            ushort accumulator = initialValue;

            // This builds the CCITT table list.
            Console.WriteLine("table begins:");
            for (int i = 0; i < table.Length; ++i)
            {
                ushort temp = 0, a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }


            foreach (var byteValue in bytes) // "bytes" is the array of bytes to be hashed
            {
                accumulator = (ushort)((accumulator << 8) ^ table[(accumulator >> 8) ^ (0xff & byteValue)]);
            }

            return accumulator;
        }

        /// <summary>
        /// DLE padding - prefixes a DLE, doubles every DLE in the data and inserts a DLE before the last byte
        /// </summary>
        /// <param name="dataToEscape"></param>
        /// <returns></returns>
        public byte[] dleEscape(byte[] dataToEscape)
        {
            List<byte> escapedData = new List<byte>();
            escapedData.Add((byte)enumCC.DLE);
            foreach (byte x in dataToEscape)
            {
                if (x == (byte)enumCC.DLE)
                {
                    escapedData.Add(x);
                    escapedData.Add(x);
                }
                else
                {
                    escapedData.Add(x);
                }
            }
            escapedData.Insert((escapedData.Count - 1), (byte)enumCC.DLE);
            return escapedData.ToArray();
        }

        public byte[] dleUnescape(byte[] dataToUnescape)
        {
            List<byte> unEscapedData = new List<byte>();
            Boolean dle = false;
            foreach (byte x in dataToUnescape)
            {
                if (x == (byte)enumCC.DLE && dle == false)
                {
                    dle = true;
                    continue;
                }
                else
                {
                    unEscapedData.Add(x);
                    dle = false;
                    continue;
                }

            }
            return unEscapedData.ToArray();
        }


        public char[] bytes2CharArray(byte[] bytesArray)
        {
            return System.Text.Encoding.ASCII.GetString(bytesArray).ToCharArray();
        }

        public byte[] string2Bytes(string someString)
        {
            return System.Text.Encoding.ASCII.GetBytes(someString);

        }

        public string bytes2String(byte[] someBytes)
        {
            return System.Text.Encoding.ASCII.GetString(someBytes);

        }

        public static object DeepClone(object obj)
        {

            object objResult = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);

                ms.Position = 0;
                objResult = bf.Deserialize(ms);
            }
            return objResult;
        }

        /// <summary>
        /// Get the byte array to display the given frame, two pixel colour codes per byte
        /// </summary>
        private byte[] getBTByteArrayFromFrame(myFrame vmsFrame)
        {
            int colCount = vmsFrame.NbLedColumns;
            int rowCount = vmsFrame.NbLedRows;
            byte[] framePixelByte = new byte[vmsFrame.FrameLedOn.Length];
            for (int col = 0; col < colCount; col++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    Color pixColor = vmsFrame.FrameLedOn[col, row];
                    int pixColorCode = 0;

                    if (pixColor.Name == "ff000000" || pixColor.Name == "Black")
                        pixColorCode = 0;
                    if (pixColor.Name == "ffff0000" || pixColor.Name == "Red")
                        pixColorCode = 1;
                    if (pixColor.Name == "ff25d325" || pixColor.Name == "ff008000" || pixColor.Name == "Green")
                        pixColorCode = 2;
                    if (pixColor.Name == "ff0000ff" || pixColor.Name == "Blue")
                        pixColorCode = 3;
                    if (pixColor.Name == "ffffa500" || pixColor.Name == "Orange")
                        pixColorCode = 4;
                    if (pixColor.Name == "ffffffff" || pixColor.Name == "White")
                        pixColorCode = 5;

                    framePixelByte[col + row * colCount] = (byte)pixColorCode;
                }
            }
            int pixIteration = 0;
            int j = 0;
            byte[] pixRGBArray = new byte[rowCount * colCount / 2];
            for (byte i = 0; i < (rowCount / 4); i++)
            {
                for (byte k = 0; k < (colCount / 4); k++)
                {
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + k * 4]) << 4) | (framePixelByte[j + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + 2 + k * 4]) << 4) | (framePixelByte[j + 2 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount + k * 4]) << 4) | (framePixelByte[j + colCount + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount + 2 + k * 4]) << 4) | (framePixelByte[j + colCount + 2 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount * 2 + k * 4]) << 4) | (framePixelByte[j + colCount * 2 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount * 2 + 2 + k * 4]) << 4) | (framePixelByte[j + colCount * 2 + 2 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount * 3 + k * 4]) << 4) | (framePixelByte[j + colCount * 3 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                    pixRGBArray[pixIteration] = (byte)(((framePixelByte[j + colCount * 3 + 2 + k * 4]) << 4) | (framePixelByte[j + colCount * 3 + 2 + k * 4 + 1]));
                    pixIteration = pixIteration + 1;
                }
                j = j + 4 * colCount;
            }            
            return (pixRGBArray);
        }


        private byte[] getBTByteArrayFromFrame_Basic(myFrame vmsFrame)
        {
            int columnCount = vmsFrame.NbLedColumns;
            int rowCount = vmsFrame.NbLedRows;
            byte[] framePixelByte = new byte[vmsFrame.FrameLedOn.Length];

            for (int column = 0; column < columnCount; column++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    Color pixColor = vmsFrame.FrameLedOn[column, row];
                    int pixColorCode = 0;

                    if (pixColor.Name == "ff000000" || pixColor.Name == "Black")
                        pixColorCode = 0;
                    if (pixColor.Name == "ffff0000" || pixColor.Name == "Red")
                        pixColorCode = 1;
                    if (pixColor.Name == "ff25d325" || pixColor.Name == "ff008000" || pixColor.Name == "Green")
                        pixColorCode = 2;
                    if (pixColor.Name == "ff0000ff" || pixColor.Name == "Blue")
                        pixColorCode = 3;
                    if (pixColor.Name == "ffffa500" || pixColor.Name == "Orange")
                        pixColorCode = 4;
                    if (pixColor.Name == "ffffffff" || pixColor.Name == "White")
                        pixColorCode = 5;

                    framePixelByte[(column + (row * columnCount))] = (byte)pixColorCode;
                }

            }
            return (framePixelByte);
        }

        #region IDisposable Support
        public void Dispose()
        {
            VMSBTCmdStateClass.onCmdTimedOut-=this.VMSBTCmdStateClass_onCmdTimedOut;
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                handle.Dispose();
                isReceiving = false;
                if (currentCmdState != null)
                {
                    currentCmdState.Dispose();
                }
                currentCmdState = null;

                if (cmdIssuedWaitTimer != null)
                {
                    cmdIssuedWaitTimer.Stop();
                    cmdIssuedWaitTimer.Dispose();
                }
                if (timerPolling != null)
                {
                    timerPolling.Stop();
                    timerPolling.Dispose();
                }
            }

            disposed = true;
        }
        #endregion
    }
}
