/*
 * The partial MainWindow class holds the sign editor's state and handles events coming from the
 * network and Bluetooth layers. The constructor picks Bluetooth local control or SD-only mode from
 * radio support, loads private TrueType fonts, fills the font list and subscribes to static
 * events. It then shows a sign-size dialog modally, and that dialog's result sets the pixel grid
 * and window title. saveLaseFile keeps the last used file path in a small file in the default
 * workspace; loadLastfile reads it back and reopens that file only when its extension matches the
 * current one. Command-complete events rebind lists or preview the selected client's active
 * message, and log and raw-data events append text to log boxes.
 */
using System;

using System.Linq;

using System.Net.Sockets;

using System.Reflection;

using System.Resources;

using System.Threading;



using System.Net.NetworkInformation;

using System.Text;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Controls.Primitives;


using System.Windows.Media;


using System.Collections.ObjectModel;

using System.IO;

using System.Drawing;

using System.Drawing.Drawing2D;

using System.Drawing.Text;

using Microsoft.Win32;
using ScottPlot;

using System.Xml.Serialization;

using LedmatrixControl;

using LedmatrixControl.VMSStudioClasses;

using GMap.NET;

using GMap.NET.WindowsPresentation;

using System.Windows.Threading;


using InTheHand.Net.Bluetooth;

using InTheHand.Net;

using InTheHand.Net.Sockets;


using VMSNetworkClassLib;

using VMSNetworkClassLib.VMSBluetooth;


using System.Drawing.Imaging;

using System.Windows.Interop;

using WPFCustomMessageBox;

using System.Windows.Markup;

using System.Windows.Forms;

using System.IO.Ports;
using System.IO.IsolatedStorage;


namespace VMSStudio

{
    /// <summary>

    /// Interaction logic for MainWindow.xaml

    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created near the end of the constructor, after all static event handlers have been
        /// subscribed.
        /// </summary>
        private VMSClientsContainer myVmsClientsContainer;

        #region VMSSIZE

        /// <summary>
        /// The chosen column and row counts become the pixel grid size, and the dialog's title
        /// becomes the window title.
        /// </summary>
        public void setVMSSizeTitle(WindowVMSSize windowVMSSize)

        {

            // These sizes are read by instance field initializers, so they must be static. Those
            // initializers run before the constructor body, so selectedVMSMessage and
            // qtMessageToBeSent are built with the sizes that held before this call.
            pixelCol = windowVMSSize.sizeCol;

            pixelRow = windowVMSSize.sizeRow;

            Title = windowVMSSize.windowsTitle;
        }

        #endregion VMSSIZE
        #region MyRegion

        private myTextClass selectedFont = new myTextClass();

        /// <summary>
        /// Set from the size dialog in the constructor. Its windowsTitle decides whether the window
        /// stays open.
        /// </summary>
        private WindowVMSSize windowVMSSize;



        private IPLocationService ipLocationService = new VMSNetworkClassLib.IPLocationService();
        #endregion MyRegion

        #region Private variables

        private TextFormatFlags _textBoxFormat;

        private System.Drawing.Point pt = new System.Drawing.Point(0, 0);

        private StringFormat _stringFormat;

        private VMSClient selectedClient;

        private string lastAddedText;

        private string toolSelected;

        public LedMatrixControl _ledMControl;

        private TextAlignment _textAlignment;

        private int _curItemId = 0;

        private int _baseItemId = 0;

        private int _frameID = 0;



        private ObservableCollection<myFrame> MyFrames = new ObservableCollection<myFrame>();

        private ObservableCollection<myMessage> MyMessages = new ObservableCollection<myMessage>();

        private ObservableCollection<myLayer> myLayers = new ObservableCollection<myLayer>();

        private ObservableCollection<mySymbol> mySymbols = new ObservableCollection<mySymbol>();

        private int prevSelectedFrame;

        private Radarframes radarframes = new Radarframes();

        private System.Threading.Thread RadarThread;

        private myFrame currentFrame;

        private string dirPath;

        private string symbolsDirPath;

        private string fontsDirPath;

        public string workSpacePath;

        private string deafaultWorkspace;

        private string VMSFilePath;

        private softType Software_Type;

        #endregion Private variables

        private BluetoothClient theBluetoothClient;

        private ObservableCollection<VMSBTDevice> myVMSBTDevices;

        /// <summary>
        /// Three separate dispatcher timers, so they tick on the UI thread. vmsMessagePreviewTimer
        /// is stopped whenever the remote sign's preview is cleared.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer messagePreviewTimer = new System.Windows.Threading.DispatcherTimer();

        private System.Windows.Threading.DispatcherTimer vmsMessagePreviewTimer = new System.Windows.Threading.DispatcherTimer();

        private System.Windows.Threading.DispatcherTimer popupTimer = new System.Windows.Threading.DispatcherTimer();

        private System.Media.SoundPlayer soundBeep;

        private bool buttonClicked;

        private int frameCounter = 0;

        private int secCounter = 0;

        private int peviewMessageIndex = 0;

        private int vmsPreviewCount = 0;

        private int vmsFrameCounter = 0;

        private int vmsSecCounter = 0;

        private int previewCount = 0;

        private String framesSymbolPath;

        private ObservableCollection<LedMatrixItem> tempLedMatrixItem = new ObservableCollection<LedMatrixItem>();

        private ObservableCollection<myMessage> importMessages = new ObservableCollection<myMessage>();

        /// <summary>
        /// Its fileName is set to the last path segment when the previous file is reopened on
        /// start.
        /// </summary>
        private myWorkSpace2 ws2 = new myWorkSpace2();

        /// <summary>
        /// Set by the save's worker thread while mainWindow_Closing polls it, hence volatile.
        /// </summary>
        private volatile saveFileStatus savedStatus;

        public string[] quickText = new string[5];

        private string passFilePathDir;

        private string passFilePath;

        private myPassFile mySavePassFile = new myPassFile();

        private string initalisationFileName = "initialisation.vmssetup";

        private int previousSelectedVMS;

        private VMSCommandsService myVMSCommandService = new VMSCommandsService();

        private LedMatrixControl ledMatrix_quickTxt;

        private PrivateFontCollection fontCPrivate = new PrivateFontCollection();

        private myFrame qtFrame;

        private int curLayer = 0;

        private int radarscreensize = 0;

        private VMSClient myclient = new VMSClient();

        public bool Leftdown = false;

        public bool RightDown = false;

        private int selectedlayer = -1;

        private int last_x = 0;

        private string working_derectory = "";

        private int last_y = 0;

        private int newTextStartingY = 0;

        private ObservableCollection<myMessage> previewMessageList = new ObservableCollection<myMessage>();

        /// <summary>
        /// Built with pixelRow and pixelCol as they stand when the window object is created.
        /// </summary>
        private myMessage selectedVMSMessage = new myMessage(pixelRow, pixelCol);

        private int frameSymbolsCount = 0;

        private string Locatepath = "";

        private myMessage qtMessageToBeSent = new myMessage(pixelRow, pixelCol);

        private qTxtParam[] my_qTxtParams= new qTxtParam[5];

        private alignmentEnum currentQTAlignment = alignmentEnum.left;

        private WindowPreviewQText previewFrame;

        private WindowAccountSettings winAccSettings;

        private bool locksidebar = true;

        private int logvisibleclickcounter = 0;

        private RadarState radarstate = RadarState.off;

        private int counter = 0;

        private int idlecounter = 0;

        private bool radardisplay = false;

        #region "Initialize Form"



        public MainWindow()



        {
            // Bluetooth local control is chosen only when a Bluetooth radio is supported on this
            // machine. Otherwise the editor works in SD-only mode.
            if (BluetoothRadio.IsSupported)
            {
                Software_Type = softType.BT_localControl;
            }

            else
            {
                Software_Type = softType.SD_only;
            }

            // The handler is attached to a static event, so it is in place before
            // InitializeComponent creates any controls.
            myTextClass.OnTextChangedEvent += new TextChangedEventHandler(myTextClass_OnTextChangedEvent);

            InitializeComponent();

            // Fonts are taken from a MyFonts folder beside the entry assembly, including
            // subfolders. Directory.GetFiles throws if that folder does not exist, so the folder
            // must be present for the window to open.
            fontsDirPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\MyFonts";
            foreach (string file in Directory.GetFiles(fontsDirPath, "*.ttf", SearchOption.AllDirectories))

            {
                fontCPrivate.AddFontFile(file);
            }



            foreach (System.Windows.Media.FontFamily x in System.Windows.Media.Fonts.SystemFontFamilies)

            {
                comboBoxFontFam.Items.Add(x);
            }

            // The SelectedIndex assignment that follows replaces this selection, so the second
            // entry of the system font list ends up selected.
            comboBoxFontFam.SelectedItem = new System.Windows.Media.FontFamily("Arial");

            comboBoxFontFam.SelectedIndex = 1;

            // All of these are static events, so the handlers keep this window referenced for as
            // long as those events are alive.
            VMSClient.OnClientNewLogMessage += VMSClient_OnClientNewLogMessage;

            VMSClient.onStatusChanged += VMSClient_onStatusChanged;

            VMSClientsContainer.OnNewLogMessage += VMSClientsContainer_OnNewLogMessage;

            VMSClient.onMapMarkerChanged += VMSClient_onMapMarkerChanged;

            Demo.WindowsPresentation.CustomMarkers.CustomMarkerRed.onMouseUpEvent += CustomMarkerRed_onMouseUpEvent;

            VMSClient.onCMDCompleteRecieved += VMSClient_onCMDCompleteRecieved;

            VMSClient.onClientConnected += VMSClient_onClientConnected;

            VMSCommandsService.onVMSCommandsMessage += VMSCommandsService_onVMSCommandsMessage;

            WindowAddMessageToVMS.OnAddMessageToVMS += WindowAddMessageToVMS_OnAddMessageToVMS;

            VMSClient.onRawDataRecieved += VMSClient_onRawDataRecieved;

            abUserControl.onAbStateChange += AbUserControl_onAbStateChange;

            myVmsClientsContainer = new VMSClientsContainer();

            // The font class takes the selected family's name as a string.
            selectedFont.fontfamily = comboBoxFontFam.SelectedItem.ToString();

            // Both modes assigned above pass this test, so the size dialog is shown on every
            // start. ShowDialog blocks until it is closed.
            if (Software_Type == softType.SD_only || Software_Type == softType.BT_localControl)
            {
                windowVMSSize = new WindowVMSSize(this.Software_Type);

                windowVMSSize.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                windowVMSSize.ShowDialog();
            }
            // A title of "None" from the dialog means no size was chosen, and the window is
            // closed.
            if (windowVMSSize.windowsTitle == "None")
                Close();

            setVMSSizeTitle(windowVMSSize);
        }

        #endregion "Initialize Form"



        #region "Form Events"


        #region device_List
        /// <summary>
        /// Writes the path as UTF-8 bytes with no line break, replacing any earlier file. Any I/O
        /// error is written to the console and otherwise ignored.
        /// </summary>
        private async void saveLaseFile(string path)

        {

            // The leading backslash joins the name onto deafaultWorkspace, which holds no trailing
            // separator.
            string fileName = "\\" + "VMSstudiolocationdata.yaml";

            try

            {
                if (System.IO.File.Exists(deafaultWorkspace + fileName))

                {
                    System.IO.File.Delete(deafaultWorkspace + fileName);
                }

                // Write and Close run inside using, so the stream is disposed even if Write
                // throws.
                using (FileStream fs = System.IO.File.Create(deafaultWorkspace + fileName))
                {
                    Byte[] info = new UTF8Encoding(true).GetBytes(path);

                    // Add some information to the file.
                    fs.Write(info, 0, info.Length);

                    fs.Close();

                }

            }

            catch (Exception Ex)

            {
                Console.WriteLine(Ex);
            }
        }

        /// <summary>
        /// Reads back the path stored by saveLaseFile and reopens that file. If the stored file is
        /// missing or unreadable, the error goes to the console, path stays empty and nothing is
        /// loaded.
        /// </summary>
        private void loadLastfile()

        {

            string path = "";
            string[] split = null;

            try

            {

                using (StreamReader sr = System.IO.File.OpenText(deafaultWorkspace + "\\VMSstudiolocationdata.yaml"))

                {

                    // An empty file gives no line, which is taken as no path.
                    path = sr.ReadLine() ?? "";


                    sr.Close();
                }
            }

            catch (Exception ex)

            {

                Console.WriteLine(ex.ToString());
            }

            // The last backslash-separated segment is the file name, so "C:\signs\demo.vms" gives
            // "demo.vms". A path without backslashes yields itself as the only segment.
            split = path.Split(new string[] { @"\" }, StringSplitOptions.None);
            // Reopened, and then saved to, only when it is of this sign size's type.
            if (System.IO.File.Exists(path) && Path.GetExtension(path) == Path.GetExtension(VMSFilePath))
            {
                ws2.fileName = split[split.Length - 1];
                VMSFilePath = path;
                // VMSFilePath is updated first, so later saves go to the reopened file.
                loadVMSFile(path);
            }
        }

        #endregion device_List

        #region "vmsControlWindowTab"


        private void AbUserControl_onAbStateChange(ABStatus ab_State)

        {

            // The A/B state is sent only to the Bluetooth sign selected in the list, and only when
            // a device list exists, is not empty, a sign is selected and it is connected.
            if (myVMSBTDevices == null)

            {

                return;
            }

            if (myVMSBTDevices.Count < 1)

            {

                return;
            }

            if (listBoxBTVMS.SelectedIndex < 0)

            {

                return;
            }

            if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected)

            {

                return;
            }

            // The list box's selected index is used directly as an index into myVMSBTDevices, so
            // both must list devices in the same order.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendABCMD(ab_State);
        }







        #endregion "vmsControlWindowTab"



        #region "Event Handlers for UDP"

        /// <summary>
        /// The non-short-circuit | only joins two comparisons here. Each if block is checked on its
        /// own, so one event type can match at most the blocks that name it.
        /// </summary>
        private void VMSClient_onCMDCompleteRecieved(VMSCommandsService.commandTypeEnum Type)

        {
            if (Type == VMSCommandsService.commandTypeEnum.ValidationandSchedulingDnloadCompleted | Type == VMSCommandsService.commandTypeEnum.WRITE_SCHEDULE)

            {
                // Setting ItemsSource to null before rebinding the same collection makes the list
                // box regenerate its items from the updated list.
                listBoxSchedule.ItemsSource = null;

                listBoxSchedule.ItemsSource = selectedClient.VMSScheduleList;
            }

            if (Type == VMSCommandsService.commandTypeEnum.READ_FRAME | Type == VMSCommandsService.commandTypeEnum.WRITE_FRAME)

            {
                ListBoxVMSMessages.ItemsSource = null;

                ListBoxVMSMessages.ItemsSource = selectedClient.remoteVMSMessages;
            }

            if (Type == VMSCommandsService.commandTypeEnum.VMS_ON_OF)

            {
                try

                {
                    if (selectedClient.vmsOnOff == true)

                    {
                        // setMessageNumber counts from 1, so message 3 is remoteVMSMessages[2]. A
                        // number outside the list throws, and the catch below handles it. The deep
                        // copy keeps preview changes from reaching the stored message.
                        selectedClient.selectedMessage = (myMessage)DeepClone(selectedClient.remoteVMSMessages[(selectedClient.setMessageNumber - 1)]);

                        // The first frame's image serves as the message image. A message with no
                        // frames throws here and ends in the catch.
                        selectedClient.selectedMessage.MessageImage = selectedClient.selectedMessage.frames[0].FrameImage;

                        selectedVMSImageLayout.DataContext = selectedClient.selectedMessage;

                        previewAMessage(selectedClient.selectedMessage);
                    }
                }

                catch (Exception ex)

                {
                    // The active message cannot be shown, so the view is cleared rather than left
                    // on the previous message, and the error is logged.
                    selectedVMSImageLayout.DataContext = null;

                    vmsMessagePreviewTimer.Stop();

                    messageLogBox.AppendText("VMS on/off Error: " + ex.Message + "\n");
                }
            }
            // After a set-message reply, the active message is previewed while the sign is on. If
            // the sign is off, the view is cleared and the preview timer stopped.
            if (Type == VMSCommandsService.commandTypeEnum.SETMESSAGE | Type == VMSCommandsService.commandTypeEnum.BTsetMessageComplete)

            {
                try

                {
                    if (selectedClient.vmsOnOff == true)

                    {
                        selectedClient.selectedMessage = (myMessage)DeepClone(selectedClient.remoteVMSMessages[(selectedClient.setMessageNumber - 1)]);

                        selectedClient.selectedMessage.MessageImage = selectedClient.selectedMessage.frames[0].FrameImage;

                        selectedVMSImageLayout.DataContext = selectedClient.selectedMessage;
                        previewAMessage(selectedClient.selectedMessage);
                    }

                    else

                    {
                        selectedVMSImageLayout.DataContext = null;

                        vmsMessagePreviewTimer.Stop();
                    }
                }

                catch (Exception ex)

                {
                    // Errors leave the view cleared and the timer stopped, and are logged like the
                    // on/off case above.
                    selectedVMSImageLayout.DataContext = null;

                    vmsMessagePreviewTimer.Stop();

                    messageLogBox.AppendText("Set message Error: " + ex.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Command-service messages go to both the general log and the commands log, each scrolled
        /// to its newest line.
        /// </summary>
        private void VMSCommandsService_onVMSCommandsMessage(string message)

        {
            messageLogBox.AppendText(message + "\n");

            messageLogBox.ScrollToEnd();

            commandsMessageLogTextBox.AppendText(message + "\n");

            commandsMessageLogTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Subscribed in the constructor but does nothing with the stream.
        /// </summary>
        private void VMSClient_onClientConnected(NetworkStream NetStream)

        {
        }

        #endregion "Event Handlers for UDP"



        #region "Event Handlers for LOGS"



        /// <summary>
        /// The clients container's log lines are mirrored into both log boxes, in the same way as
        /// command messages.
        /// </summary>
        private void VMSClientsContainer_OnNewLogMessage(string message)

        {
            messageLogBox.AppendText(message + "\n");

            messageLogBox.ScrollToEnd();

            commandsMessageLogTextBox.AppendText(message + "\n");

            commandsMessageLogTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Subscribed to the static status event. No action is taken on status changes.
        /// </summary>
        private void VMSClient_onStatusChanged()

        {
        }




        #endregion "Event Handlers for LOGS"



        #region "Started gui event Handlers"

        #endregion "Started gui event Handlers"

        /// <summary>
        /// Raw data received from clients is shown line by line in its own box, scrolled to the
        /// newest entry.
        /// </summary>
        private void VMSClient_onRawDataRecieved(string message)

        {
            rawDataTextBox.AppendText(message + "\n");

            rawDataTextBox.ScrollToEnd();
        }

        #endregion "Form Events"
    }

}
