using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using LedmatrixControl.VMSStudioClasses;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace VMSNetworkClassLib.VMSBluetooth
{
    /// <summary>
    /// A Bluetooth sign: the scanned BTDevice snapshot, its RFCOMM client and command service, and
    /// the sign state that VMSBTCommandsService reads and writes and the window shows.
    /// </summary>
    public class VMSBTDevice : BTDevice, IDisposable
    {
        public delegate void BTConnectionChangedEventHandler(object sender);
        /// <summary>
        /// Raised when Connected changes and after a failed connect, on the thread that changed it.
        /// </summary>
        public static event BTConnectionChangedEventHandler onBTConnectionChanged;

        /// <summary>
        /// Polling waits this long after a user command; status is polled at pollTime_ms.
        /// </summary>
        private int BlockTime_ms = 2000;
        private int pollTime_ms = 1000;

        private bool vmsStatusOnOff;
        private VMSBTCommandsService.vmsMovementEnum vmsUpDown = VMSBTCommandsService.vmsMovementEnum.UNKNOWN;
        private string vmsMessageID = "0";
        private string batteryLevel = "";
        private string lightSensorLevel = "";
        private bool radarStatus;
        private bool radarShowSpeed;
        private bool radarLog;
        private bool radarShowOSMessage;
        private int radarSLimit;
        private int radarSpeedGap;
        private int radarShowSpeedTime;
        private int radarShowmessageTime;
        private int radarChangetoDefaultMessageTime;
        private int radarOverMessage;
        private int radarSLimitStat;
        private int radarSpeed;
        private int radarDisplaymessageID;
        private char vehicleDirection;
        private string radarLogDecodedData = "";
        private int logMessagecountAvailable;

        public BluetoothClient myBTClient;
        public VMSBTCommandsService myCmdService;

        public string BTPassCode { get; set; }
        public bool isRememberPass { get; set; }
        public string PendUserName { get; set; }
        public string PendPassword { get; set; }
        public bool IS_AB_ONLY { get; set; }
        public int VMS_ROW { get; set; }
        public int VMS_COL { get; set; }
        public bool requestON_OFF { get; set; }
        public bool requestUP_DOWN { get; set; }
        public myMessage MyMessageToBeSent { get; set; }
        public myMessage MyMessageReceiving { get; set; }
        public myMessage currentVMSMessage { get; set; }
        public int frameNumTobeSent { get; set; }
        public ABStatus abStatesCurrent { get; set; } = new ABStatus();
        public ABStatus abStatesToBeSent { get; set; } = new ABStatus();
        public bool ABStatusUpdated { get; set; }
        public bool firstABStatusCompleted { get; set; }
        public enumABConfigBits abConfigBits { get; set; }
        public enumVMSHWConfigBits hwConfigbits { get; set; }
        public bool radarEnableddevice { get; set; }
        public List<radarlogs_decode> radar_LOGS_data { get; set; } = new List<radarlogs_decode>();
        public int Log_messagecount { get; set; }
        public int Log_messagereadcount { get; set; }

        /// <summary>
        /// A placeholder to bind to before any sign is found.
        /// </summary>
        public VMSBTDevice()
        {
        }

        public VMSBTDevice(BluetoothDeviceInfo device_info) : base(device_info)
        {
        }

        /// <summary>
        /// Hides the base property so that every change also raises onBTConnectionChanged.
        /// </summary>
        public new bool Connected
        {
            get { return base.Connected; }
            set
            {
                bool changed = base.Connected != value;
                base.Connected = value;
                if (changed)
                    onBTConnectionChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// The account name: what follows the 9-character sign prefix and the "-" in DeviceName.
        /// </summary>
        public string UserName
        {
            get { return (DeviceName == null || DeviceName.Length <= 10) ? "" : DeviceName.Substring(10); }
        }

        public bool VMS_STATUS_ONOFF
        {
            get { return vmsStatusOnOff; }
            set { vmsStatusOnOff = value; onPropertyChanged(this, "VMS_STATUS_ONOFF"); onPropertyChanged(this, "VMS_STATUS"); }
        }

        /// <summary>
        /// "ON" or "OFF", read from VMS_STATUS_ONOFF.
        /// </summary>
        public string VMS_STATUS
        {
            get { return vmsStatusOnOff ? "ON" : "OFF"; }
        }

        public VMSBTCommandsService.vmsMovementEnum VMS_UPDOWN
        {
            get { return vmsUpDown; }
            set { vmsUpDown = value; onPropertyChanged(this, "VMS_UPDOWN"); onPropertyChanged(this, "VMS_UP_DOWN"); }
        }

        /// <summary>
        /// The name of VMS_UPDOWN: "UP", "DOWN", "RISING", "FALLING" or "UNKNOWN".
        /// </summary>
        public string VMS_UP_DOWN
        {
            get { return vmsUpDown.ToString(); }
        }

        public string VMS_MESSAGE_ID
        {
            get { return vmsMessageID; }
            set { vmsMessageID = value; onPropertyChanged(this, "VMS_MESSAGE_ID"); }
        }

        public string BATTERY_LEVEL
        {
            get { return batteryLevel; }
            set { batteryLevel = value; onPropertyChanged(this, "BATTERY_LEVEL"); }
        }

        public string LIGHT_SENSOR_LEVEL
        {
            get { return lightSensorLevel; }
            set { lightSensorLevel = value; onPropertyChanged(this, "LIGHT_SENSOR_LEVEL"); }
        }

        public bool Radar_Status
        {
            get { return radarStatus; }
            set { radarStatus = value; onPropertyChanged(this, "Radar_Status"); }
        }

        public bool Radar_ShowSpeed
        {
            get { return radarShowSpeed; }
            set { radarShowSpeed = value; onPropertyChanged(this, "Radar_ShowSpeed"); }
        }

        public bool Radar_log
        {
            get { return radarLog; }
            set { radarLog = value; onPropertyChanged(this, "Radar_log"); }
        }

        public bool Radar_ShowOSMessage
        {
            get { return radarShowOSMessage; }
            set { radarShowOSMessage = value; onPropertyChanged(this, "Radar_ShowOSMessage"); }
        }

        public int Radar_SLimit
        {
            get { return radarSLimit; }
            set { radarSLimit = value; onPropertyChanged(this, "Radar_SLimit"); }
        }

        public int Radar_speed_gap
        {
            get { return radarSpeedGap; }
            set { radarSpeedGap = value; onPropertyChanged(this, "Radar_speed_gap"); }
        }

        public int Radar_ShowSpeedTime
        {
            get { return radarShowSpeedTime; }
            set { radarShowSpeedTime = value; onPropertyChanged(this, "Radar_ShowSpeedTime"); }
        }

        public int Radar_ShowmessageTime
        {
            get { return radarShowmessageTime; }
            set { radarShowmessageTime = value; onPropertyChanged(this, "Radar_ShowmessageTime"); }
        }

        public int Radar_Changeto_defaulu_messageTime
        {
            get { return radarChangetoDefaultMessageTime; }
            set { radarChangetoDefaultMessageTime = value; onPropertyChanged(this, "Radar_Changeto_defaulu_messageTime"); }
        }

        public int Radar_OverMessage
        {
            get { return radarOverMessage; }
            set { radarOverMessage = value; onPropertyChanged(this, "Radar_OverMessage"); }
        }

        public int Radar_SLimit_stat
        {
            get { return radarSLimitStat; }
            set { radarSLimitStat = value; onPropertyChanged(this, "Radar_SLimit_stat"); }
        }

        public int Radar_Speed
        {
            get { return radarSpeed; }
            set { radarSpeed = value; onPropertyChanged(this, "Radar_Speed"); }
        }

        public int Radar_displaymessageID
        {
            get { return radarDisplaymessageID; }
            set { radarDisplaymessageID = value; onPropertyChanged(this, "Radar_displaymessageID"); }
        }

        public char Vehicle_Derection
        {
            get { return vehicleDirection; }
            set { vehicleDirection = value; onPropertyChanged(this, "Vehicle_Derection"); }
        }

        public string Radar_LOG_decoded_data
        {
            get { return radarLogDecodedData; }
            set { radarLogDecodedData = value; onPropertyChanged(this, "Radar_LOG_decoded_data"); }
        }

        public int Log_messagecount_Available
        {
            get { return logMessagecountAvailable; }
            set { logMessagecountAvailable = value; onPropertyChanged(this, "Log_messagecount_Available"); }
        }

        /// <summary>
        /// Blocks until the pairing with BTPassCode ends; Authenticated tells the result.
        /// </summary>
        public void pairToBTDevice()
        {
            Authenticated = BluetoothSecurity.PairRequest(btDeiviceInfo.DeviceAddress, BTPassCode);
        }

        /// <summary>
        /// Connects on a background thread and returns at once; the result comes through
        /// onBTConnectionChanged. Once connected, that thread sends the init sequence and then
        /// stays in the service's read loop until the service ends.
        /// </summary>
        public void connectToBTDevice()
        {
            Thread connectThread = new Thread(() =>
            {
                try
                {
                    myBTClient = new BluetoothClient();
                    myBTClient.Connect(btDeiviceInfo.DeviceAddress, BluetoothService.SerialPort);
                    myCmdService = new VMSBTCommandsService(this, BlockTime_ms, pollTime_ms);
                }
                catch (SocketException)
                {
                    myBTClient.Close();
                    if (Connected)
                        Connected = false;
                    else
                        onBTConnectionChanged?.Invoke(this);
                    return;
                }
                Connected = true;
                myCmdService.startInitSeq();
                myCmdService.beginRecievingData();
            });
            connectThread.IsBackground = true;
            connectThread.Start();
        }

        public void disconnectFromBTDevice()
        {
            Dispose();
            Connected = false;
        }

        /// <summary>
        /// The sign's size in LEDs, used for frames sent and read; the message being read is
        /// rebuilt at that size.
        /// </summary>
        public void setVMSSize(int row, int col)
        {
            VMS_ROW = row;
            VMS_COL = col;
            MyMessageReceiving = new myMessage(row, col);
        }

        /// <summary>
        /// When the display changed, shows currentVMSMessage's first frame as its image and tells
        /// the bound views.
        /// </summary>
        public void setDisplayImage(bool displayChanged)
        {
            if (!displayChanged || currentVMSMessage == null || currentVMSMessage.frames.Count == 0)
                return;
            currentVMSMessage.MessageImage = currentVMSMessage.frames[0].FrameImage;
            onPropertyChanged(this, "currentVMSMessage");
        }

        /// <summary>
        /// The arrow board command has ended: what was sent becomes the current state, control type
        /// included, which the up/down wait reads.
        /// </summary>
        public void abSendStatesComplete()
        {
            abStatesCurrent = new ABStatus(abStatesToBeSent);
        }

        /// <summary>
        /// Ends the service and releases the client without raising any event.
        /// </summary>
        public void Dispose()
        {
            if (myCmdService != null)
            {
                myCmdService.endCurrentService();
                myCmdService.Dispose();
            }
            if (myBTClient != null)
            {
                myBTClient.Dispose();
            }
        }
    }
}
