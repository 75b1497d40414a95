/*
 * Keeps one remote sign reachable over TCP in step with a WPF view: it connects, unlocks, reads
 * every stored message frame by frame, then polls status and GPS, publishing results through
 * change-notified properties and a map marker. Control runs connectToClient, then
 * conectionCompletion, which opens the writer, sends UNLOCK and starts startWaitForData. That loop
 * assembles replies by expected length and hands each parsed reply to executeCommand, which
 * updates state and often sends the next command. Five DispatcherTimers handle reconnecting,
 * polling, password retries, the reply watchdog and the receive timeout, all sharing the upload
 * and receive flags. The static events are raised without a null check, so each needs a subscriber
 * before a connecting client is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Demo.WindowsPresentation.CustomMarkers;
using GMap.NET;
using GMap.NET.MapProviders;
using LedmatrixControl.VMSStudioClasses;
using System.Threading.Tasks;
using VMSNetworkClassLib.customMarkers;
using System.Xml.Linq;
using System.Net;

using System.Windows.Threading;

namespace VMSNetworkClassLib
{
    /// <summary>
    /// One instance per sign; its properties are bound by name, so each setter raises
    /// PropertyChanged with the exact property name.
    /// </summary>
    public class VMSClient : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Makes Dispose(bool) run its cleanup once; later calls return at the first check.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Wraps IntPtr.Zero and is released in Dispose(true) together with the socket and timers.
        /// </summary>
        SafeHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);
        /// <summary>
        /// Runs the managed cleanup and tells the GC that this object needs no finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The socket is closed and every timer is stopped, the poll and reconnect timers dropped; a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Managed members are touched only on the Dispose() path; with false, only the flag is
            // set.
            if (disposing)
            {
                handle.Dispose();
                // Free any other managed objects here.
                if (client != null)
                {
                    client.Close();
                }
                // A null client makes connectionLost return at once, so a read loop that fails
                // after disposal neither reconnects nor starts a new loop.
                client = null;       
                statusRequestTimer?.Stop();
                reconnectTimer?.Stop();
                passwordRequestTimer?.Stop();
                replyWatchdogTimer?.Stop();
                recievingTimeoutTimer?.Stop();
                statusRequestTimer = null;
                reconnectTimer = null;        
            }

            disposed = true;
        }

        public delegate void StatusChangedEventHandler();
        /// <summary>
        /// Raised by replaceClient just before an incoming socket takes the place of the current
        /// one.
        /// </summary>
        public static event StatusChangedEventHandler onStatusChanged;

        public delegate void NewLogMessageEventHandler(string message);
        /// <summary>
        /// Every log line of this class goes through here, most of them prefixed with the IMEI in
        /// brackets.
        /// </summary>
        public static event NewLogMessageEventHandler OnClientNewLogMessage;

        public delegate void MapMarkerChangedEventHandler(MyGmapMarker mapMarker);
        /// <summary>
        /// Raised with the marker each time a location or marker colour change builds a new shape
        /// or marker.
        /// </summary>
        public static event MapMarkerChangedEventHandler onMapMarkerChanged;

        public delegate void rawDataRecievedEventHandler(string message);
        /// <summary>
        /// Raised with each non-empty chunk as read from the socket, before it is joined into a
        /// full reply.
        /// </summary>
        public static event rawDataRecievedEventHandler onRawDataRecieved;

        public delegate void cmdCompleteRecievedEventHandler(VMSCommandsService.commandTypeEnum Type);
        /// <summary>
        /// Raised by executeCommand once a reply of the given type has been applied; a matching
        /// SETMESSAGE reply raises it twice, first for SETMESSAGE and then for VMS_ON_OF.
        /// </summary>
        public static event cmdCompleteRecievedEventHandler onCMDCompleteRecieved;

        public delegate void ClientConnectedEventHandler(NetworkStream NetStream);
        public static event ClientConnectedEventHandler onClientConnected;

        /// <summary>
        /// CONNECTION_STATUS holds these names as text; for this enum ToString() and ToString("f")
        /// give the same name, so both forms compare equal.
        /// </summary>
        public enum ConnectionStatusEnums
        {
            Unknown,
            Connected,
            Not_Connected,
            Connecting
        }

        /// <summary>
        /// Starts true, so commands other than UNLOCK pass sendCommand before any reply; only an
        /// UNLOCK reply other than "VALID" sets it false.
        /// </summary>
        bool vmsUnlocked = true;
        public int sequenceNumber = 8;
        /// <summary>
        /// One-based index of the frame now being uploaded with WRITE_FRAME; it is reset to 1 each
        /// time an upload ends, fails or times out.
        /// </summary>
        public int frameTobeSent = 1;
        public string MessageString = "";

        /*/////////////// STATUS DATA WORD VARIABLES START HERE */
        private string vmsID;
        private string vmsIMEI;
        private string vmsDescription;
        private string ipAddress;
        private string vmsStatus;
        private string  batteryLevel;
        private string lightSensorLevel;
        private string vmsMessageID;
        /// <summary>
        /// Written by the NOT_CONNECTED setter but not read by its getter, which derives its value
        /// from CONNECTION_STATUS.
        /// </summary>
        private bool notConnected = true;
        private string connectionStatus;
        private string currentLocation;
        /// <summary>
        /// The constructors store the password as given, while the VMS_PASSWORD setter stores it
        /// left-padded with spaces to 20 characters.
        /// </summary>
        private string vmsPassword;
        private string connectButtonContent;
        /// <summary>
        /// Shown until the first status reply brings the sign's time.
        /// </summary>
        private string remoteTime = "00:00";

        /*/////////////// OTHER VARIABLES START HERE */
        private bool amISelected;
        private bool autoConnect;
        /// <summary>
        /// True while a WRITE_FRAME upload runs; sendCommand then rejects every other command and
        /// the status poll skips its tick.
        /// </summary>
        private bool sendingMessageFlag;
        /// <summary>
        /// True from the READ_FRAME reply for message 1 until the last message has arrived; the
        /// status poll stays idle meanwhile.
        /// </summary>
        private bool recievingMessageFlag;
        private bool StopClient;
        /// <summary>
        /// Slot number the upload is aimed at; each WRITE_FRAME reply must echo it, and SENTMSGPOS
        /// cannot change it during an upload.
        /// </summary>
        int sentMessagePosition;
        /// <summary>
        /// Gates sendCommand; conectionCompletion sets it and connectionLost clears it unless the
        /// socket still reports a connection.
        /// </summary>
        bool connectedFlag;
        MyGmapMarker mapMarker;
        /// <summary>
        /// Created per connection with AutoFlush, so each WriteAsync reaches the socket without an
        /// explicit flush.
        /// </summary>
        System.IO.StreamWriter writer;
        System.IO.StreamReader reader;
        private TcpClient client;
        /// <summary>
        /// Row and column counts passed to every myMessage built in this class.
        /// </summary>
        static int row = 20;
        static int col = 20;
        /// <summary>
        /// Message being assembled from READ_FRAME replies; it is added to remoteVMSMessages only
        /// when its last frame arrives.
        /// </summary>
        private myMessage nMessage = new myMessage(row, col);
        /// <summary>
        /// The field has the same name as its type; C# still resolves
        /// VMSCommandsService.commandTypeEnum to the nested type, while the instance calls go to
        /// this field.
        /// </summary>
        VMSCommandsService VMSCommandsService = new VMSCommandsService();

        [NonSerialized] private CustomMarkerRed.markerColor markerColor;
        /// <summary>
        /// Fires every statusRequestFrequency seconds once started, which happens only after all
        /// remote messages have been read.
        /// </summary>
        private DispatcherTimer statusRequestTimer;
        private int statusRequestFrequency = 10;
        private PointLatLng mapLatLng;
        /// <summary>
        /// Retries the connection every 10 seconds while autoConnect is on, and stops once a
        /// connection completes.
        /// </summary>
        private DispatcherTimer reconnectTimer;
        private DispatcherTimer passwordRequestTimer;
        /// <summary>
        /// Restarted by each command sent and stopped by any parsed reply; if 15 seconds pass
        /// without a reply, its tick ends any upload in progress.
        /// </summary>
        private DispatcherTimer replyWatchdogTimer;
        /// <summary>
        /// Command most recently written, which the receive timeout sends again.
        /// </summary>
        private VMSCommandsService.commandTypeEnum lastCMD;

        public bool vmsOnOff;
        public bool vmsOnOffToBeSent;
        public ObservableCollection<myMessage> MyMessages = new ObservableCollection<myMessage> ();
        /// <summary>
        /// Copy of the messages stored on the sign, where the message number minus one is the list
        /// index.
        /// </summary>
        public ObservableCollection<myMessage> remoteVMSMessages = new ObservableCollection<myMessage>();
        /// <summary>
        /// Frames uploaded by WRITE_FRAME; its frame count must match the count each reply reports.
        /// </summary>
        public myMessage MyMessageToBeSent = new myMessage(row, col);
        /// <summary>
        /// Copy of the message the sign is currently showing, replaced by the VMS_ON_OF and
        /// SETMESSAGE replies.
        /// </summary>
        public myMessage selectedMessage = new myMessage(row, col);

        /// <summary>
        /// One-based message and frame counters that the READ_FRAME reply handling advances while
        /// it pulls every message off the sign.
        /// </summary>
        public int messageNumberToRead = 1;
        public int frameNumberToRead = 1;
        /// <summary>
        /// A SETMESSAGE reply counts as confirmed only when it echoes this number.
        /// </summary>
        public int messageNumberToBeSet = 0;

        /// <summary>
        /// Stays -1 until the sign reports its current message; executeCommand uses it minus one as
        /// an index into remoteVMSMessages.
        /// </summary>
        private int mSetMessageNumber = -1;
        /// <summary>
        /// Receive assembly state: recievingData is true between the chunk that starts a reply and
        /// the chunk that completes it, recievedSize counts characters so far and commandDataString
        /// holds them.
        /// </summary>
        private bool recievingData = false;
        private int recievedSize = 0;
        public int scheduleSlotToBeRead = 0;
        private string commandDataString = "";
        private int retryCount;
        private DispatcherTimer recievingTimeoutTimer;

        /// <summary>
        /// Schedules known on the sign, where the slot number minus one is the list index once
        /// slots are filled in order.
        /// </summary>
        public ObservableCollection<VMSSchedule> VMSScheduleList = new ObservableCollection<VMSSchedule>();
        public VMSSchedule VMSScheduleToBeSent = new VMSSchedule();
        /// <summary>
        /// Keeps handlers out of any binary serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; every caller passes this as the
        /// sender.
        /// </summary>
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
                
            }
        }

        /// <summary>
        /// The timers must exist before connectToClient runs, because its failure path starts or
        /// stops reconnectTimer. The connect is not awaited: the constructor returns at its first
        /// await, and later failures are handled inside.
        /// </summary>
        public VMSClient (string IMEI, string IP_Port, string password)
        {
            VMS_IMEI = IMEI;
            VMS_ID = IMEI;
            IP_ADDRESS = IP_Port;
            vmsPassword = password;    
            
            initialisTimers();
            connectToClient();
        }

        /// <summary>
        /// Builds an entry with no timers and no connection; only the two connecting constructors
        /// create the timers.
        /// </summary>
        public VMSClient(string IMEI)
        {
            VMS_IMEI = IMEI;
            VMS_ID = IMEI;
        }

        /// <summary>
        /// The location text is geocoded first; if that fails, no coordinates, marker or location
        /// are set. The coordinate setter may fill CURRENT_LOCATION from a reverse lookup, and the
        /// next line then replaces it with the text given here.
        /// </summary>
        public VMSClient(string IMEI, string ipAddr, string password, string location)
        {
            VMS_IMEI = IMEI;
            VMS_ID = IMEI;
            IP_ADDRESS = ipAddr;
            vmsPassword = password;

            if(address2LatLng(location, out PointLatLng latlng))
            {
                VMS_LOCATION_LATLNG = latlng;
                CURRENT_LOCATION = location;
            }
            

            initialisTimers();
            connectToClient();
        }

        public VMSClient()
        {         
        }

        /// <summary>
        /// Setting the point builds a new marker, red unless the socket is connected, raises
        /// onMapMarkerChanged, and then reverse-geocodes the point synchronously to refresh
        /// CURRENT_LOCATION when the lookup succeeds.
        /// </summary>
        public PointLatLng VMS_LOCATION_LATLNG
        {
            get
            {
                return mapLatLng;
            }
            set
            {
                CustomMarkerRed.markerColor color = CustomMarkerRed.markerColor.Red;
                mapLatLng = value;
                mapMarker = new MyGmapMarker(mapLatLng, vmsID);
                // The colour getter returns the shared Brushes.Green instance itself, so a
                // reference comparison detects the connected case.
                if (CONNECTION_INICATOR_COLOR == Brushes.Green)
                {
                    color = CustomMarkerRed.markerColor.Green;                    
                }
                mapMarker.Shape = new CustomMarkerRed(mapMarker, VMS_ID, currentLocation, color);
                onMapMarkerChanged(mapMarker);

                if (latLng2Address(mapLatLng,out string address))
                {
                    CURRENT_LOCATION = address;
                }
            }   
        }

       
        /// <summary>
        /// With no marker yet, only the colour is stored; it is applied to a marker that already
        /// exists by building a new shape.
        /// </summary>
        public CustomMarkerRed.markerColor VMS_MAP_MARKER_COLOR
        {
            get
            {
                return this.markerColor;
            }
            set
            {
                markerColor = value;

                if (mapMarker != null)
                {
                    mapMarker.Shape = new CustomMarkerRed(mapMarker, VMS_ID, currentLocation, markerColor);
                    onMapMarkerChanged(mapMarker);
                }
            }
        }

        /// <summary>
        /// The event is raised with whatever is assigned, null included.
        /// </summary>
        public MyGmapMarker VMS_MAP_MARKER
        {
            get
            {
                return mapMarker;
            }
            set
            {
                mapMarker = value;
                onMapMarkerChanged(mapMarker);
            }
        }

        /// <summary>
        /// Any assignment retries the connection if a client exists and is not connected, even when
        /// setting false; if no client was ever created, nothing is attempted.
        /// </summary>
        public bool AUTO_CONNECT
        {
            get
            {
                return autoConnect;
            }
            set
            {
                this.autoConnect = value;
                onPropertyChanged(this, "AUTO_CONNECT");

                if (client != null)
                {
                    if (!client.Connected)
                    {  
                        connectToClient();                   
                    }
                }
            }
        }

        public bool AM_I_SELECTED
        {
            get
            {
                return (amISelected);
            }
            set
            {
                amISelected = value;
            }
        }

        /// <summary>
        /// Only the exact status "Not_Connected" gives true; "Connecting" and "Unknown" give false,
        /// as does a status that was never set.
        /// </summary>
        public bool NOT_CONNECTED
        {
            get
            {
                if (CONNECTION_STATUS == ConnectionStatusEnums.Not_Connected.ToString("f"))
                {
                    return true;
                }
                else return false;
            }
            set
            {
                notConnected = value;
            }
        }

        public string CURRENT_LOCATION
        {
            get
            {
                return (currentLocation);
            }
            set
            {
                this.currentLocation = value;
                onPropertyChanged(this, "CURRENT_LOCATION");
            }
        }

        /// <summary>
        /// Returns the live collection itself, so callers see later additions and replacements.
        /// </summary>
        public ObservableCollection<VMSSchedule> SCHEDULE_LIST
        {
            get
            {
                return (this.VMSScheduleList);
            }
        }

        /// <summary>
        /// The getter counts the list each time; the setter ignores its value and only raises the
        /// notification, as executeCommand does after storing a schedule.
        /// </summary>
        public string NUMBEROFSCHEDULES
        {
            get
            {
                return this.VMSScheduleList.Count.ToString();
            }
            set
            {
                onPropertyChanged(this, "NUMBEROFSCHEDULES");
            }
        }


        /// <summary>
        /// Set by status replies: "CURRENT TIME" replaces it and "CURRENT DATE" prefixes the date
        /// to it.
        /// </summary>
        public string REMOTE_TIME
        {
            get
            {
                return (remoteTime);
            }
            set
            {
                this.remoteTime = value;
                onPropertyChanged(this, "REMOTE_TIME");
            }
        }

        public string CONNECT_BUTTON_CONTENT
        {
            get
            {
                return (connectButtonContent);
            }
            set
            {
                this.connectButtonContent = value;
                onPropertyChanged(this, "CONNECT_BUTTON_CONTENT");
            }
        }

        /// <summary>
        /// Parsed with Convert.ToInt32, so text that is not a number throws, and the timer interval
        /// follows at once; for example "30" sets a 30-second poll. This requires the timers made
        /// by a connecting constructor.
        /// </summary>
        public string STATUS_REQUEST_FREQUENCY
        {
            get
            {
                return (this.statusRequestFrequency.ToString());
            }
            set
            {
                this.statusRequestFrequency = Convert.ToInt32(value);
                onPropertyChanged(this, "STATUS_REQUEST_FREQUENCY");
                statusRequestTimer.Interval = new TimeSpan(0, 0, this.statusRequestFrequency);
            }
        }

        /// <summary>
        /// The getter removes every space, inner ones as well; the setter pads on the left to 20
        /// characters, so "abc" is stored as 17 spaces followed by "abc".
        /// </summary>
        public string VMS_PASSWORD
        {
            get
            {
                return (this.vmsPassword.Replace(" ", string.Empty));
            }
            set
            {
                this.vmsPassword = value.PadLeft(20, ' ');
            }
        }

        /// <summary>
        /// Reads and writes the password field exactly as VMS_PASSWORD does.
        /// </summary>
        public string test1
        {
            get
            {
                return (this.vmsPassword.Replace(" ", string.Empty));
            }
            set
            {
                this.vmsPassword = value.PadLeft(20, ' ');
            }
        }

        /// <summary>
        /// Any status other than "Connected", "Connecting" included, sets the button text to
        /// "Connect" and the marker to red. NOT_CONNECTED is notified last because its getter reads
        /// this value.
        /// </summary>
        public string CONNECTION_STATUS
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                connectionStatus = value;
                onPropertyChanged(this, "CONNECTION_STATUS");

                if(connectionStatus == ConnectionStatusEnums.Connected.ToString("f"))
                {
                    this.CONNECT_BUTTON_CONTENT = "Disconnect";
                    VMS_MAP_MARKER_COLOR = CustomMarkerRed.markerColor.Green;
                }
                else
                {
                    this.CONNECT_BUTTON_CONTENT = "Connect";
                    this.VMS_MAP_MARKER_COLOR = CustomMarkerRed.markerColor.Red;
                }

                onPropertyChanged(this, "NOT_CONNECTED");
            }
        }

        /// <summary>
        /// Also set by setMessageNumber, which keeps this text equal to the number.
        /// </summary>
        public string VMS_MESSAGE_ID
        {
            get
            {
                return (vmsMessageID);
            }
            set
            {
                this.vmsMessageID = value;
                onPropertyChanged(this, "VMS_MESSAGE_ID");
            }
        }

        public string LIGHT_SENSOR_LEVEL
        {
            get
            {
                return (lightSensorLevel);
            }
            set
            {
                this.lightSensorLevel = value;
                onPropertyChanged(this, "LIGHT_SENSOR_LEVEL");
            }
        }

        public string BATTERY_LEVEL
        {
            get
            {
                return (batteryLevel);
            }
            set
            {
                this.batteryLevel = value;
                onPropertyChanged(this, "BATTERY_LEVEL");
            }
        }

        public string VMS_STATUS
        {
            get
            {
                return (vmsStatus);
            }
            set
            {
                this.vmsStatus = value;
                onPropertyChanged(this, "VMS_STATUS");
            }
        }

        public string IP_ADDRESS
        {
            get
            {
                return (ipAddress);
            }
            set
            {
                this.ipAddress = value;
                onPropertyChanged(this, "IP_ADDRESS");
            }
        }

        public string VMS_DESCRIPTION
        {
            get
            {
                return (vmsDescription);
            }
            set
            {
                this.vmsDescription = value;
                onPropertyChanged(this, "VMS_DESCRIPTION");
            }
        }

        public string VMS_ID      //this is the string which will be filled into the VMS listbox
        {
            get
            {
                return (vmsID);
            }
            set
            {
                this.vmsID = value;
                onPropertyChanged(this, "VMS_ID");
            }
        }

        public string VMS_IMEI
        {
            get
            {
                return (vmsIMEI);
            }
            set
            {
                this.vmsIMEI = value;
                onPropertyChanged(this, "VMS_IMEI");
            }
        }

        /// <summary>
        /// Computed from the socket with no setter, so code that changes the client raises
        /// PropertyChanged for this name by hand.
        /// </summary>
        public SolidColorBrush CONNECTION_INICATOR_COLOR
        {
            get
            {
                {
                    if (client != null)
                    {
                        if (client.Connected)
                        {
                            return (Brushes.Green);
                        }
                        else return (Brushes.Red);
                    }
                    else return (Brushes.Red);
                }
            }
        }

        /// <summary>
        /// Writes are ignored during an upload, so the target slot cannot move while frames are
        /// still going out.
        /// </summary>
        public int SENTMSGPOS
        {
            set
            {
                if (!this.sendingMessageFlag)
                {
                    this.sentMessagePosition = value;
                }
                
            }
            get
            {
                return (this.sentMessagePosition);
            }
        }

        /// <summary>
        /// Setting 3, for example, makes VMS_MESSAGE_ID "3"; executeCommand indexes
        /// remoteVMSMessages with this value minus one, so it must be at least 1 there.
        /// </summary>
        public int setMessageNumber
        {
            get
            {
                return mSetMessageNumber;
            }
            set
            {
                mSetMessageNumber = value;
                VMS_MESSAGE_ID = mSetMessageNumber.ToString();
            }
        }
        /// <summary>
        /// The status event fires before the swap. Closing the old client ends its pending read,
        /// whose loop then stops; the new client is set up as a completed connect is.
        /// </summary>
        public void replaceClient(TcpClient newClient)
        {           

            // The handler runs while the old client is still in place.
            onStatusChanged();
            if (client != null)
            {
                StopClient = true;
                client.Close();
            }
            // The swap happens in the same synchronous run as Close, so when the old loop's read
            // faults later, it finds that its client is no longer current and returns quietly.
            this.client = newClient;
            onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
            conectionCompletion();
        }

        /// <summary>
        /// Restores the colour that follows from the connection state, removing any other colour
        /// set while selected; without a marker it does nothing.
        /// </summary>
        public void deselectMarker()
        {            
            if (mapMarker != null)
            {
                if (this.connectionStatus == ConnectionStatusEnums.Connected.ToString("f"))
                {
                    VMS_MAP_MARKER_COLOR = CustomMarkerRed.markerColor.Green;
                }
                else
                {
                    VMS_MAP_MARKER_COLOR = CustomMarkerRed.markerColor.Red;
                }
            }
        }

        public async Task<bool> connectToClient()
        {
            try
            {
                CONNECTION_STATUS = ConnectionStatusEnums.Connecting.ToString("f");
                this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                string[] ep = IP_ADDRESS.Split(':');
                // Closing the old socket ends its read loop, which then finds a different client
                // in the field and returns.
                client?.Close();
                client = new TcpClient();              // make a new connection to server
                // Host names, detected by any letter, and numeric addresses go through the same
                // ConnectAsync call, which resolves names itself.
                if (IP_ADDRESS.Any(x => char.IsLetter(x)) == true)
                {
                    await client.ConnectAsync(ep[0], Convert.ToInt32(ep[1]));
                    OnClientNewLogMessage("[" + vmsIMEI + "] connected to: " + ep[0] + ":" + ep[1]);
                    conectionCompletion();
                    return true;
                }
                else
                {
                    await client.ConnectAsync(ep[0], Convert.ToInt32(ep[1]));
                    OnClientNewLogMessage("[" + vmsIMEI + "] connected to: " + ep[0] + ":" + ep[1]);
                    conectionCompletion();
                    return true;
                }
            }
            catch (Exception e)
            {
                // With autoConnect on, the reconnect timer keeps retrying every 10 seconds; with
                // it off, the timer is stopped and the client stays Not_Connected.
                if (autoConnect == true)
                {
                    CONNECTION_STATUS = ConnectionStatusEnums.Not_Connected.ToString();
                    reconnectTimer.Start();
                    this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                    OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error1 :" + "Fail to connect. " + e.Message);
                    return false;
                }
                else
                {
                    reconnectTimer.Stop();
                    OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error1 :" + "Fail to connect. " + e.Message);
                    this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                    CONNECTION_STATUS = ConnectionStatusEnums.Not_Connected.ToString("f");
                    return false;
                }
            }
        }

        /// <summary>
        /// connectToClient handles its own failures and is not awaited, so the empty catch only
        /// covers exceptions thrown before its first await.
        /// </summary>
        private void reconnectTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                connectToClient();
            }
            catch  { }
            
        }

        /// <summary>
        /// Writes raw text through the connection's writer, so it needs a completed connection; a
        /// failed write goes through connectionLost.
        /// </summary>
        public async void sendMessage(string Message)  //this method is used to send commands to the remote server
        {
            try
            {
                await writer.WriteAsync(Message);        //this writes messages to the text stream => to the server
                OnClientNewLogMessage("[" + vmsIMEI + "] Message sent");
            }
            catch (Exception e)
            {
                this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                this.connectionLost();
                OnClientNewLogMessage("[" + vmsIMEI + "]VMSClients Error2 :" + e.Message);
            }
        }

        /// <summary>
        /// Writes bytes straight to the socket stream, bypassing the text writer. Flush on a
        /// NetworkStream has no effect.
        /// </summary>
        public async void sendDataToServer(byte[] data)
        {
            try
            {
                NetworkStream netStream = client.GetStream();
                netStream.Flush();

                await netStream.WriteAsync(data, 0, data.Length);
                OnClientNewLogMessage("[" + vmsIMEI + "] Data sent");
            }
            catch (Exception e)
            {
                this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                this.connectionLost();
                OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error3 :" + e.Message);
            }
        }

        /// <summary>
        /// commandType is the command's enum number as decimal text. Three gates apply in turn: no
        /// connection means the command is only logged; during an upload only WRITE_FRAME passes;
        /// when locked only UNLOCK passes. Text that is not a number throws and goes through
        /// connectionLost.
        /// </summary>
        public async Task sendCommand(string commandType)
        {
            if (!connectedFlag)
            {
                OnClientNewLogMessage("[" + vmsIMEI + "] Not connected");
                return;
            }

            try
            {
                if (Convert.ToInt32(commandType) != (int)VMSCommandsService.commandTypeEnum.WRITE_FRAME)
                {
                    if(sendingMessageFlag)
                    return;
                }

                // A WRITE_FRAME marks the upload as started before anything is written, so
                // concurrent polls and commands are already turned away.
                if (Convert.ToInt32(commandType) == (int)VMSCommandsService.commandTypeEnum.UNLOCK || vmsUnlocked)
                {                   
                    VMSCommandsService.commandTypeEnum cmd = (VMSCommandsService.commandTypeEnum)Convert.ToInt32(commandType);

                    if (cmd == VMSCommandsService.commandTypeEnum.WRITE_FRAME)
                    {
                        sendingMessageFlag = true;
                    }

                    // VMSCommandsService builds the wire text from the command and this client's
                    // state.
                    string data = VMSCommandsService.getCommandStringData(cmd, this);   //this get the command as a string and dates it accordingly
                    // Recorded before the write, so a receive timeout resends this command even if
                    // the write is still pending.
                    lastCMD = cmd;
                    await writer.WriteAsync(data);
                    // Stopping and then starting resets the full 15-second reply window for this
                    // command.
                    replyWatchdogTimer.Stop();
                    replyWatchdogTimer.Start();
                    // The UNLOCK payload is left out of the log; other commands log their full
                    // text.
                    if (cmd == VMSCommandsService.commandTypeEnum.UNLOCK)
                        OnClientNewLogMessage("[" + vmsIMEI + "] Command sent: " + commandType);
                    else
                        OnClientNewLogMessage("[" + vmsIMEI + "] Command sent: " + commandType + "\n" + data);
                }
                else OnClientNewLogMessage("[" + vmsIMEI + "] password invalid.");
            }
            catch (Exception e)
            {
                // Any failure is treated as a possible lost connection; connectionLost restarts
                // the read loop if the socket still reports connected.
                this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                this.connectionLost();
                OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error4 :" + e.Message);
            }

        }

        /// <summary>
        /// Reads up to 1500 characters at a time and joins chunks into replies. A chunk that starts
        /// with "\x02" while nothing is pending opens a reply whose expected length comes from its
        /// third and fourth characters. For example, a 50-character status reply arriving as 30 and
        /// then 20 characters is parsed when recievedSize reaches 50.
        /// </summary>
        private async void startWaitForData(NetworkStream netStream)  //this method is used to wait for the recieving messages from the server
        {
            // The client whose stream this loop reads: replaceClient may swap it while it runs.
            TcpClient readClient = client;
            try
            {
                await netStream.FlushAsync();
                // A new reader per loop; the field is replaced, so only the latest loop's reader
                // is kept there.
                reader = new System.IO.StreamReader(netStream);
                int count = 0;
                int recievedBytes = 0;
                int dataSize = 0;

                while (true)
                {
                    string message = null;
                    List<string> listOfDataWords = new List<string>();
                    char[] recievedChars = new char[1500];

                    try
                    {
                        recievedBytes = await reader.ReadAsync(recievedChars, 0, 1500);
                        // The Substring keeps only the characters read; a read of 0 gives an empty
                        // string.
                        message = new string(recievedChars).Substring(0,recievedBytes);

                        // Ten zero-length reads in a row end the connection; any data resets the
                        // count.
                        if (recievedBytes == 0)
                        {
                            count++;
                            if (count == 10)
                            {
                                // The sign has closed the connection: ours is closed too, and the
                                // catch below ends this loop.
                                readClient.Close();
                                throw new IOException("connection closed by the sign");
                            }
                        }
                        else
                        {
                            count = 0;
                        }
                    }
                    catch
                    {
                        // A replaced client's loop just ends; the new client has its own.
                        if (readClient != client)
                            return;
                        this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                        this.connectionLost();
                        return;
                    }

                    if (message != null)
                    {
                        if (recievedBytes > 0)
                        {                            
                            onRawDataRecieved(message);

                            if(!recievingData)
                            {
                                // A chunk shorter than four characters makes the Substring below
                                // throw, which reaches the outer catch.
                                if(message.Substring(0,1) == "\x02")
                                {
                                    recievingData = true;                                    
                                    dataSize = getCommandDataSize(message.Substring(2,2));
                                    recievingTimeoutTimer.Start();
                                }
                            }
                            // Counts characters decoded by the StreamReader, which
                            // getCommandDataSize's lengths are compared with.
                            recievedSize += recievedBytes;
                            commandDataString += message;

                            // dataSize keeps its last value between replies; before any reply it
                            // is 0, so a chunk without the start marker is parsed at once.
                            if (recievedSize >= dataSize)
                            {
                                recievingData = false;
                                recievingTimeoutTimer.Stop();
                                recievedSize = 0;
                                OnClientNewLogMessage(" Message From " + vmsIMEI + " : " + commandDataString);
                                
                                // Parses the joined text and fills the word list for
                                // executeCommand; the reply's type decides the handling.
                                VMSCommandsService.commandTypeEnum cmd = VMSCommandsService.checkStringCommandType(commandDataString, this, out listOfDataWords);
                                if (cmd != VMSCommandsService.commandTypeEnum.UNKNOWN)
                                {
                                    executeCommand(cmd, listOfDataWords);

                                    OnClientNewLogMessage(vmsIMEI + " command " + cmd.ToString() + " complete");
                                    commandDataString = "";
                                }
                                else
                                {
                                    // An unrecognised reply ends any upload in progress, so the
                                    // next WRITE_FRAME starts again at frame 1.
                                    sendingMessageFlag = false;
                                    sentMessagePosition = 1;
                                    frameTobeSent = 1;
                                    commandDataString = "";
                                    OnClientNewLogMessage(vmsIMEI + " command did not execute " + cmd.ToString() );
                                }
                                commandDataString = "";   
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {   
                // Drops any partial reply; a socket that is still connected gets a fresh loop with
                // a new reader, and otherwise connectionLost takes over.
                commandDataString = "";
                OnClientNewLogMessage(vmsIMEI + " VMSClients Error6");
                if (client.Connected)
                {
                    startWaitForData(client.GetStream());
                }
                else                
                    connectionLost();     
            }
        }

        /// <summary>
        /// Maps the two-character command code in a reply to that reply's total length in
        /// characters; unknown codes give 0, which completes the reply with its first chunk. A code
        /// that is not numeric throws into the read loop's outer catch.
        /// </summary>
        private int getCommandDataSize(string CMDType)
        {
            switch ((VMSCommandsService.commandTypeEnum)Convert.ToInt16(CMDType))
            {                
                case VMSCommandsService.commandTypeEnum.VMS_ON_OF:                   
                   return 23;
                   
                case VMSCommandsService.commandTypeEnum.COMMANDERROR:
                    return 27 ;

                case VMSCommandsService.commandTypeEnum.UNLOCK:
                    return 43;

                case VMSCommandsService.commandTypeEnum.STATUS_REQUEST:
                   return 50;

                case VMSCommandsService.commandTypeEnum.VERSION_REQUEST:
                   return 27;

                case VMSCommandsService.commandTypeEnum.GPS_REQUEST:
                   return 54;

                case VMSCommandsService.commandTypeEnum.WRITE_FRAME:
                   return 29;

                case VMSCommandsService.commandTypeEnum.READ_FRAME:
                   return 1059;

                case VMSCommandsService.commandTypeEnum.SETMESSAGE:
                    return 25;

                case VMSCommandsService.commandTypeEnum.WRITE_SCHEDULE:
                    return 58;

                case VMSCommandsService.commandTypeEnum.READ_SCHEDULE:
                    return 60;


                default:
                    return 0;                    
            }
        }

        /// <summary>
        /// Closes first, so connectionLost sees a socket that is not connected; with autoConnect
        /// on, that call reconnects at once. It requires a client to exist.
        /// </summary>
        public void disconnect()
        {
            client.Close();
            if (reconnectTimer != null)
                reconnectTimer.Stop();
            connectionLost();
        }

        /// <summary>
        /// With no client, as after Dispose, only connectedFlag is cleared. A socket that is no
        /// longer connected is marked Not_Connected and its polling stops, reconnecting when
        /// autoConnect is on. A socket that still reports a connection gets connectedFlag back and
        /// a new read loop.
        /// </summary>
        private async void connectionLost()  //This method is called when the application looses connection with the VMS
        {            
            connectedFlag = false;           
            if(client == null)
            {
                return;
            }

            // TcpClient.Connected reflects the socket state as of its last I/O operation.
            if (!client.Connected)
            {
                if (autoConnect)
                {
                    connectToClient();                   
                }
                this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
                CONNECTION_STATUS = ConnectionStatusEnums.Not_Connected.ToString();

                if(statusRequestTimer != null)
                    statusRequestTimer.Stop();           
            }
            else 
            {
                connectedFlag = true;
                startWaitForData(client.GetStream());
            }
        }

        /// <summary>
        /// The writer and connectedFlag must be set before sendCommand, which writes through the
        /// writer and refuses to send while the flag is false. Upload state is reset to its
        /// first-frame values, and the read loop starts last.
        /// </summary>
        private void conectionCompletion()   //this method is called when connection with a VMS is completed by the application.
        {
            if (reconnectTimer != null)
                reconnectTimer.Stop();
            
            sendingMessageFlag = false;
            sentMessagePosition = 1;
            frameTobeSent = 1;

            writer = new System.IO.StreamWriter(client.GetStream());
            writer.AutoFlush = true;            
            connectedFlag = true;        
            this.onPropertyChanged(this, "CONNECTION_INICATOR_COLOR");
            CONNECTION_STATUS = ConnectionStatusEnums.Connected.ToString("f");
            // Not awaited: sendCommand runs up to its write and returns, and the UNLOCK reply
            // arrives through the read loop.
            sendCommand(((int)VMSCommandsService.commandTypeEnum.UNLOCK).ToString ("D"));
            OnClientNewLogMessage("[" + vmsIMEI + "] password validation in progress...");
            // If vmsUnlocked is already true, the first tick, 3 seconds later, stops this timer.
            passwordRequestTimer.Start();
            startWaitForData(client.GetStream());        
        }

        /// <summary>
        /// Resends UNLOCK every 3 seconds until an UNLOCK reply sets vmsUnlocked.
        /// </summary>
        private void passwordRequestTimer_Tick(object sender, EventArgs e)
        {
            if(vmsUnlocked)
            {
                passwordRequestTimer.Stop();
            }
            else
            {
                sendCommand(((int)VMSCommandsService.commandTypeEnum.UNLOCK).ToString("D"));
            }            
        }

        /// <summary>
        /// A STATUS_REQUEST reply triggers a GPS_REQUEST in executeCommand. If no client exists,
        /// the resulting exception is logged as Error5.
        /// </summary>
        private void statusRequestTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Polling only happens while connected, unlocked and idle. A closed socket goes
                // through connectionLost; a busy or locked one keeps its read loop and skips the poll.
                if (client.Connected && vmsUnlocked && !sendingMessageFlag && !recievingMessageFlag)
                {
                    sendCommand(((int)VMSCommandsService.commandTypeEnum.STATUS_REQUEST).ToString("D"));                 
                }
                else if (!client.Connected)
                {
                    connectionLost();
                }
            }
            catch (Exception ex)
            {
                OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error5 :" + ex.Message);
            }
        }

        /// <summary>
        /// Ends an upload that got no reply for 15 seconds; it stops itself, so it fires once per
        /// command sent.
        /// </summary>
        private void replyWatchdogTimer_Tick(object sender, EventArgs e)
        {
            sendingMessageFlag = false;
            sentMessagePosition = 1;
            frameTobeSent = 1;
            replyWatchdogTimer.Stop();
        }

        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher of the thread that creates the timer, so
        /// construction on the UI thread keeps all handlers and bound property changes on that
        /// thread.
        /// </summary>
        private void initialisTimers()
        {
            reconnectTimer = new DispatcherTimer();
            reconnectTimer.Tick += new EventHandler(reconnectTimer_Tick);
            reconnectTimer.Interval = new TimeSpan(0, 0, 10);

            statusRequestTimer = new DispatcherTimer();
            statusRequestTimer.Tick += new EventHandler(statusRequestTimer_Tick);
            statusRequestTimer.Interval = new TimeSpan(0, 0, statusRequestFrequency);

            passwordRequestTimer = new DispatcherTimer();
            passwordRequestTimer.Tick += new EventHandler(passwordRequestTimer_Tick);
            passwordRequestTimer.Interval = new TimeSpan(0, 0, 3);

            replyWatchdogTimer = new DispatcherTimer();
            replyWatchdogTimer.Tick += new EventHandler(replyWatchdogTimer_Tick);
            replyWatchdogTimer.Interval = new TimeSpan(0, 0, 15);

            recievingTimeoutTimer = new DispatcherTimer();
            recievingTimeoutTimer.Tick += new EventHandler(recievingTimeoutTimer_Tick);
            recievingTimeoutTimer.Interval = new TimeSpan(0, 0, 10);
        }

        /// <summary>
        /// Fires 10 seconds after a reply started without completing; the partial text is dropped
        /// and the last command is sent again, going through sendCommand's gates once more.
        /// </summary>
        private void recievingTimeoutTimer_Tick(object sender, EventArgs e)
        {
            recievingTimeoutTimer.Stop();
            commandDataString = "";
            recievedSize = 0;
            recievingData = false;
            sendCommand(((int)lastCMD).ToString("D"));
        }

        /// <summary>
        /// Each parsed reply stops the watchdog. Failures in any case, such as a missing word or a
        /// number that does not parse, are logged as Error7 and the reply is dropped. Follow-up
        /// commands are not awaited, apart from the READ_FRAME sent after UNLOCK.
        /// </summary>
        private async void executeCommand(VMSCommandsService.commandTypeEnum cmd, List<string> listOfData)  //this method handles the commands recieved from the VMS
        {
            replyWatchdogTimer.Stop();            
            try
            {
                switch (cmd)
                {
                    case VMSCommandsService.commandTypeEnum.WRITE_SCHEDULE:
                        // The echoed fields must match what was sent, with the slot padded to two
                        // digits and the message number to three; slot "4" must come back as "04".
                        // On a mismatch nothing is stored and no event is raised.
                        if (VMSScheduleToBeSent.slotNumber.PadLeft(2, '0') == listOfData[0] &&
                            VMSScheduleToBeSent.messageNumber.PadLeft(3, '0') == listOfData[1] &&
                            VMSScheduleToBeSent.getDaysOfTheWeek() == listOfData[2] &&
                            VMSScheduleToBeSent.startDate == listOfData[3] &&
                            VMSScheduleToBeSent.startTime == listOfData[4] &&
                            VMSScheduleToBeSent.endDate == listOfData[5] &&
                            VMSScheduleToBeSent.endTime == listOfData[6])
                        {
                            // A slot within the list replaces entry slot-1; otherwise the schedule
                            // is appended, so with 2 schedules slot 5 becomes the third entry.
                            if (VMSScheduleList.Count >= Convert.ToInt32(VMSScheduleToBeSent.slotNumber))
                            {
                                VMSScheduleList[Convert.ToInt32(VMSScheduleToBeSent.slotNumber) - 1] = (VMSSchedule)DeepClone(VMSScheduleToBeSent);
                            }
                            else VMSScheduleList.Add((VMSSchedule)DeepClone(VMSScheduleToBeSent));

                            this.onPropertyChanged(this, "NUMBEROFSCHEDULES");
                            this.onPropertyChanged(this, "SCHEDULE_LIST");
                            onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.WRITE_SCHEDULE);
                        }

                        break;

                    case VMSCommandsService.commandTypeEnum.VMS_ON_OF:
                        // "0" blanks the selected message, and "1" copies remote message
                        // setMessageNumber-1, which needs a current message number of at least 1
                        // within the list. The event is raised for any value.
                        if (listOfData[0] == "0")
                        {
                            vmsOnOff = false;
                            VMS_STATUS = "VMS Off";
                            selectedMessage = new myMessage(row, col);
                        }
                        if (listOfData[0] == "1")
                        {
                            vmsOnOff = true;
                            VMS_STATUS = "VMS On";
                            selectedMessage = (myMessage)DeepClone(remoteVMSMessages[setMessageNumber-1]);
                            selectedMessage.MessageImage = selectedMessage.frames[0].FrameImage;
                        }
                        onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.VMS_ON_OF);
                        break;

                    case VMSCommandsService.commandTypeEnum.COMMANDERROR:
                        // ToString("D") prints the command code back as a number, so "07" is
                        // logged as 7.
                        OnClientNewLogMessage("[" + vmsIMEI + "]Command error " + ((VMSCommandsService.commandTypeEnum)Convert.ToInt16(listOfData[0])).ToString("D") + " type " + listOfData[1] + " subtype " + listOfData[2]);
                        break;

                    case VMSCommandsService.commandTypeEnum.NACK:
                        OnClientNewLogMessage("[" + vmsIMEI + "] NACK recieved " );
                        break;

                    case VMSCommandsService.commandTypeEnum.SETMESSAGE:
                        // A mismatching echo sends SETMESSAGE again; a match raises the SETMESSAGE
                        // and VMS_ON_OF events in turn and updates the current number and the
                        // selected copy.
                        if (messageNumberToBeSet == Convert.ToInt32(listOfData[0]))
                        {
                            onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.SETMESSAGE);
                            setMessageNumber = Convert.ToInt32(listOfData[0]);
                            onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.VMS_ON_OF);
                            selectedMessage = (myMessage)DeepClone(remoteVMSMessages[this.setMessageNumber-1]);
                        }
                        else sendCommand(((int)VMSCommandsService.commandTypeEnum.SETMESSAGE).ToString("D"));
                        break;

                    case VMSCommandsService.commandTypeEnum.STATUS_REQUEST:   //the vms status and time is updated over here from the recieved status request data                  

                        // Each word is "NAME:value" and only the text between the first and second
                        // colon is used; unknown names are ignored, and a known name with no colon
                        // throws into the Error7 catch.
                        foreach (string s in listOfData)
                        {
                            string[] split = s.Split(':');
                            string word = split[0];

                            switch (word)
                            {
                                case "BATTERY":
                                    this.BATTERY_LEVEL = split[1];
                                    break;

                                case "LIGHT SENSOR":
                                    this.LIGHT_SENSOR_LEVEL = split[1];
                                    break;

                                case "CURRENT MESSAGE":
                                    this.setMessageNumber = Convert.ToInt32(split[1]);
                                    break;

                                case "STATUS":
                                    switch (split[1])
                                    {
                                        case "0":
                                            vmsOnOff = false;
                                            VMS_STATUS = "VMS Off";
                                            break;

                                        case "1":
                                            vmsOnOff = true;
                                            VMS_STATUS = "VMS On";
                                            break;

                                        case "2":
                                            vmsOnOff = false;
                                            VMS_STATUS = "SD Memory Error";
                                            break;

                                        case "3":
                                            vmsOnOff = false;
                                            VMS_STATUS = "Low Voltage";
                                            break;
                                    }
                                    break;

                                case "CURRENT TIME":
                                    // Inserting at 2 and then 5 turns "123045" into "12:30:45".
                                    this.REMOTE_TIME = split[1].Insert(2, ":").Insert(5, ":");
                                    break;

                                case "CURRENT DATE":
                                    // "112233" becomes "11-22-33" followed by three spaces and the
                                    // current time; the date shows only if "CURRENT TIME" came
                                    // before it in the same reply.
                                    REMOTE_TIME = split[1].Insert(2, "-").Insert(5, "-") + "   " + REMOTE_TIME;
                                    break;
                            }
                        }

                        onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.STATUS_REQUEST);
                        sendCommand(((int)VMSCommandsService.commandTypeEnum.GPS_REQUEST).ToString("D"));      //once the status is recieved it is followed up by sending a get GPS command to the server         
                        break;

                    case VMSCommandsService.commandTypeEnum.GPS_REQUEST:
                        string message = "GPS DATA:";
                        double latitude = 0;
                        double longitude = 0;
                        foreach (string s in listOfData)
                        {
                            message += s;
                            string[] split = s.Split(':');
                            if (split[0] == "LATITUDE")
                                latitude = Convert.ToDouble(split[1]);
                            if (split[0] == "LONGITUDE")
                                longitude = Convert.ToDouble(split[1]);
                        }

                        PointLatLng latLng = new PointLatLng(latitude, longitude);
                        // Assigning only on change avoids a new marker and another reverse lookup
                        // on every poll.
                        if (VMS_LOCATION_LATLNG != latLng)
                            VMS_LOCATION_LATLNG = latLng;
                        break;

                    case VMSCommandsService.commandTypeEnum.UNLOCK:
                        // "VALID" unlocks the sign and starts reading from message 1, frame 1;
                        // messageNumberToRead ends at 1. Any other answer locks it, so sendCommand
                        // then passes only UNLOCK.
                        if (listOfData[0] == "VALID")
                        {
                            vmsUnlocked = true;
                            messageNumberToRead = 0;
                            frameNumberToRead = 1;

                            this.messageNumberToRead = 1;
                            await sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                        }
                        else vmsUnlocked = false;
                        break;

                    case VMSCommandsService.commandTypeEnum.WRITE_FRAME:
                        // A reply arriving when no upload runs is ignored.
                        if (!sendingMessageFlag) return;
                        replyWatchdogTimer.Stop();
                        int sent_messageNumber = Convert.ToInt32(listOfData[0]);                 //message number with which the remote vms responded
                        int sent_framePosition = Convert.ToInt32(listOfData[1]);                 //current frame position
                        int sent_numberOfFrames = Convert.ToInt32(listOfData[2]);                //total number of frames

                        // A reply for another slot or with another frame count resends the current
                        // frame, leaving frameTobeSent unchanged.
                        if (sent_messageNumber != sentMessagePosition || sent_numberOfFrames != MyMessageToBeSent.frames.Count)
                        {
                            sendCommand(((int)VMSCommandsService.commandTypeEnum.WRITE_FRAME).ToString("D"));
                            break;
                        }

                        // With 3 frames, replies for frames 1 and 2 advance frameTobeSent to 2 and
                        // then 3, and a reply of 3 of 3 with frameTobeSent 3 completes the upload.
                        // A reply for any other frame abandons it.
                        if (sent_numberOfFrames == sent_framePosition && frameTobeSent == sent_framePosition)     //if the current frame position is equal to the total number of frames to be sent the message has completed sending
                        {
                            OnClientNewLogMessage("[" + vmsIMEI + "] message ID " + MyMessageToBeSent.MessageID.ToString() + " sent.");

                            // With 2 messages stored, slot 5 is appended at index 2; slot 2
                            // replaces index 1.
                            if (remoteVMSMessages.Count >= sent_messageNumber)
                            {
                                remoteVMSMessages[(sent_messageNumber - 1)] = (myMessage)DeepClone(MyMessageToBeSent);

                            }
                            else
                            {
                                remoteVMSMessages.Add((myMessage)DeepClone(MyMessageToBeSent));
                            }
                            // The stored entry gets its image; the last list entry gets MessageID
                            // equal to the list count.
                            int storedIndex = Math.Min(sent_messageNumber, remoteVMSMessages.Count) - 1;
                            remoteVMSMessages[storedIndex].MessageImage = remoteVMSMessages[storedIndex].frames[0].FrameImage;
                            remoteVMSMessages[remoteVMSMessages.Count - 1].MessageID = remoteVMSMessages.Count;

                            sendingMessageFlag = false;
                            sentMessagePosition = 1;
                            frameTobeSent = 1;

                            onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.WRITE_FRAME);
                        }
                        else if (frameTobeSent == sent_framePosition)                              
                        {
                            frameTobeSent++;
                            sendCommand(((int)VMSCommandsService.commandTypeEnum.WRITE_FRAME).ToString("D"));
                        }
                        else
                        {
                            sendingMessageFlag = false;
                            sentMessagePosition = 1;
                            frameTobeSent = 1;
                            OnClientNewLogMessage("[" + vmsIMEI + "] failed to send message");
                        }
                        break;

                    case VMSCommandsService.commandTypeEnum.READ_FRAME:
                        // Reply words: 0 message number, 1 message total, 2 frame position, 3
                        // frame total, 5 frame data as text.
                        int rcved_messageNumber = Convert.ToInt32(listOfData[0]);
                        int rcved_numberOfMessages = Convert.ToInt32(listOfData[1]);
                        int rcved_framePosition = Convert.ToInt32(listOfData[2]);
                        int rcved_numberOfFrames = Convert.ToInt32(listOfData[3]);

                        if (rcved_messageNumber == 1)
                        {
                            recievingMessageFlag = true;
                        }

                        // Each reply for message 1 clears the list, but nothing is added before
                        // message 1's last frame, so the repeated clears drop nothing new.
                        if (rcved_messageNumber == 1)              //if the first message position is recieved then a new message is created
                        {
                            remoteVMSMessages.Clear();
                        }

                        // Frame 1 starts a new message numbered with the current read counter.
                        if (rcved_framePosition == 1)               //if the first frame arrives the message to be built is a new one
                        {
                            nMessage = new myMessage(VMSClient.row, VMSClient.col);
                            nMessage.MessageID = messageNumberToRead;
                        }


                        // A message number below 1 or frame data under 1024 characters asks again
                        // from frame 1.
                        if (nMessage.MessageID < 1 || listOfData[5].Length < 1024)
                        {
                            this.frameNumberToRead = 1;
                            sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                            break;
                        }
                        else
                        {
                            // An out-of-order frame asks again for the frame still expected,
                            // without changing the counters.
                            if (rcved_framePosition != frameNumberToRead)
                            {
                                OnClientNewLogMessage("[" + vmsIMEI + "]bad frame recieved");
                                sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                                break;
                            }
                            try
                            {
                                // Frame data is converted from text to bytes and stored at
                                // zero-based frame position minus one.
                                this.nMessage.addFrameFromFile(VMSCommandsService.string2Bytes(listOfData[5]), rcved_framePosition - 1);
                                OnClientNewLogMessage("[" + vmsIMEI + "]message " + rcved_messageNumber.ToString() + " Frame " + rcved_framePosition.ToString() + " recieved");

                                // The last frame completes the message; after the last message,
                                // polling starts, and otherwise reading moves to frame 1 of the
                                // next message.
                                if (rcved_framePosition == rcved_numberOfFrames)
                                {
                                    nMessage.MessageImage = nMessage.frames[0].FrameImage;
                                    this.remoteVMSMessages.Add(nMessage);
                                    if (rcved_messageNumber == rcved_numberOfMessages)
                                    {
                                        OnClientNewLogMessage("[" + vmsIMEI + "] all message recieved");
                                        onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum.READ_FRAME);
                                        recievingMessageFlag = false;
                                        statusRequestTimer.Start();
                                    }
                                    else
                                    {
                                        messageNumberToRead++;
                                        frameNumberToRead = 1;
                                        sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                                    }
                                }
                                else
                                {
                                    frameNumberToRead++;
                                    sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                                }
                            }
                            catch
                            {
                                // A frame that cannot be decoded is asked for again with the same
                                // counters.
                                sendCommand(((int)VMSCommandsService.commandTypeEnum.READ_FRAME).ToString("D"));
                            }
                            break;
                        }

                    case VMSCommandsService.commandTypeEnum.NEWLINE:
                        break;                    

                    default:
                        break;
                }
            }
            catch (Exception e2)
            {
                OnClientNewLogMessage("[" + vmsIMEI + "] VMSClients Error7 : Command cannot be excuted.");
            }
        }

        /// <summary>
        /// Round-trips the object through BinaryFormatter and a MemoryStream, so its whole object
        /// graph must be serializable. The copy shares no frames with the original, and callers
        /// cast the result.
        /// </summary>
        public static object DeepClone(object obj)                //this method is used to make a clone of any object.
        {
            object objResult = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, obj);

                ms.Position = 0;
                objResult = bf.Deserialize(ms);
            }
            return objResult;
        }

        /// <summary>
        /// Calls the Google geocoding XML service synchronously and takes the first result's
        /// location. Any failure, whether network, parsing or no result, returns false with (0, 0).
        /// </summary>
        public bool address2LatLng(string address, out PointLatLng yourLatLng) //This method converts an address into a maps latlng
        {
            try
            {
                WebRequest request = WebRequest.Create(String.Format("http://maps.googleapis.com/maps/api/geocode/xml?address={0}&sensor=false", Uri.EscapeDataString(address)));
                XDocument xdoc;
                using (WebResponse response = request.GetResponse())
                    xdoc = XDocument.Load(response.GetResponseStream());

                XElement result = xdoc.Element("GeocodeResponse").Element("result");
                XElement locationElement = result.Element("geometry").Element("location");
                XElement lat = locationElement.Element("lat");
                XElement lng = locationElement.Element("lng");

                yourLatLng = new PointLatLng((double)lat, (double)lng);
                return (true);
            }
            catch (Exception e)
            {
                yourLatLng = new PointLatLng(0, 0);
                return (false);
            }
        }

        /// <summary>
        /// Uses GMap's OpenStreetMap provider; success needs a success status and a non-empty
        /// postal code, and the result joins house number and address with no separator. Every
        /// other outcome returns false with "Unknown".
        /// </summary>
        public bool latLng2Address(PointLatLng latlng, out string yourAddress) //This method converts a maps latlng into an address
        {
            try
            {
                GeoCoderStatusCode status;
                var pp = OpenStreetMapProvider.Instance.GetPlacemark(latlng, out status);
                if (status == GeoCoderStatusCode.G_GEO_SUCCESS)
                    if (pp != null && !string.IsNullOrEmpty(pp.Value.PostalCodeNumber))
                    {
                        yourAddress = pp.Value.HouseNo + pp.Value.Address;
                        return (true);
                    }
                yourAddress = "Unknown";
                return (false);
            }
            catch (Exception e)
            {
                yourAddress = "Unknown";
                return (false);
            }
        }


    }
}
