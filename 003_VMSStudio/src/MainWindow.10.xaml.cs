using GMap.NET;
using GMap.NET.WindowsPresentation;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Bluetooth.AttributeIds;
using InTheHand.Net.Bluetooth.Factory;
using InTheHand.Net.Sockets;
using ScottPlot;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Media.Animation;
using VMSNetworkClassLib;


namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to this in InitializeComponent and null before that call.
        /// </summary>
        internal MainWindow mainWindow;
        internal Grid mainParentGrid = new Grid();
        internal Grid mainWindowLayout = new Grid();
        internal Popup popupMessageWindow = new Popup();
        internal TextBlock popupTextMessage = new TextBlock();
        internal TabControl MainTabs = new TabControl();
        internal TabItem VMS_LocalControls = new TabItem();
        internal Grid localControlsMainGrid = new Grid();
        internal Border roundBorder = new Border();
        internal Grid VMS_Device_list_Grid = new Grid();
        /// <summary>
        /// This border, deviceListMenuBorder, abStatusMenuBorder, abControlMenuBorder and
        /// importMenuBorder all run btnDeviceMenu_Clicked on MouseDown. That handler serves all of
        /// them and can only tell them apart by sender.
        /// </summary>
        internal Border SidebarOpenner = new Border();
        internal Border viewDeviceList = new Border();
        private Border deviceListMenuBorder = new Border();
        internal TextBlock Device_list = new TextBlock();
        internal Grid gridDeviceList = new Grid();
        internal ListBox listBoxBTVMS = new ListBox();
        internal ProgressBar bt_pb = new ProgressBar();
        internal Button btn_scanForVMS = new Button();
        internal Border Logsmenu = new Border();
        internal TextBox txtBoxMessageLogLocalControls = new TextBox();
        internal TabControl tabDeviceControls = new TabControl();
        internal TabItem overViewTab = new TabItem();
        internal StackPanel panelWelcomeMsg = new StackPanel();
        internal Grid gridMainDeviceOverview = new Grid();
        internal StackPanel gridDeviceOverview = new StackPanel();
        internal Border abView = new Border();
        internal StackPanel stackPanelABView = new StackPanel();
        internal Grid gridABStatus = new Grid();
        private Border abStatusMenuBorder = new Border();
        internal abStatusControl abStatusControl1 = new abStatusControl();
        internal Grid gridABControl = new Grid();
        private Border abControlMenuBorder = new Border();
        internal abUserControl abUserControls = new abUserControl();
        internal Border vmsView = new Border();
        internal Grid gridVMSStatesControls = new Grid();
        internal Grid gridVMSStatesOverview = new Grid();
        /// <summary>
        /// Shares btnVMSpwr_Click with btnVMSpwr, so power toggles from the overview and from the
        /// device tab run the same code.
        /// </summary>
        internal Button btnOVVMSpwr = new Button();
        internal Button btnOVVMSUp = new Button();
        internal Button btnOVVMSDown = new Button();
        internal Button btnOVVMSsettings = new Button();
        internal Button btnGF = new Button();
        internal TabItem vmsTabLocalControls = new TabItem();
        internal Grid vmsControlsListsGrid = new Grid();
        internal Grid controlStatusGrid = new Grid();
        internal Border vmsStatusRootGird = new Border();
        internal Grid gridLayoutVMSImage = new Grid();
        internal Border borderVMSImage = new Border();
        internal Grid statusTableGird = new Grid();
        internal Label content1 = new Label();
        internal Button btnVMSpwr = new Button();
        internal Button btnRtnToOV = new Button();
        internal Grid gridQTControl = new Grid();
        private StackPanel quickTextPanel = new StackPanel();
        internal TextBox txtBox_line1 = new TextBox();
        internal ComboBox comboxL1Color = new ComboBox();
        internal TextBox txtBox_line2 = new TextBox();
        internal ComboBox comboxL2Color = new ComboBox();
        internal TextBox txtBox_line3 = new TextBox();
        internal ComboBox comboxL3Color = new ComboBox();
        internal TextBox txtBox_line4 = new TextBox();
        internal ComboBox comboxL4Color = new ComboBox();
        internal ToggleButton btnAlignL = new ToggleButton();
        internal ToggleButton btnAlignC = new ToggleButton();
        internal ToggleButton btnAlignR = new ToggleButton();
        internal Button btn_previewTxt = new Button();
        /// <summary>
        /// Sends on PreviewMouseDown, so it fires on press with any mouse button and not from the
        /// keyboard. The preview button above acts on PreviewMouseUp.
        /// </summary>
        internal Button btn_sendQT = new Button();
        internal Grid messageListGrid1 = new Grid();
        internal TextBox textBoxSearchMsg = new TextBox();
        /// <summary>
        /// Shares ListBoxMessage_PreviewMouseLeftButtonUp with ListBoxMessage, so that handler must
        /// not assume which list raised it.
        /// </summary>
        internal ListBox ListBoxControlMessage = new ListBox();
        internal Button btnViewList = new Button();
        internal Button btnEditList = new Button();
        internal TabItem RadarTab = new TabItem();
        internal Grid RadarGrid = new Grid();
        internal ToggleButton Radar_Status = new ToggleButton();
        internal ToggleButton Radar_ShowSpeed = new ToggleButton();
        internal ToggleButton Radar_log = new ToggleButton();
        /// <summary>
        /// The six radar text boxes all run Radar_widget_changes on TextChanged, once per edit, so
        /// the handler sees partial and empty values while the user types. Saving is a separate
        /// action on btnRtnToOV2.
        /// </summary>
        internal TextBox Radar_SLimit = new TextBox();
        internal TextBox Radar_OverMessage = new TextBox();
        internal TextBox Radar_ShowSpeedTime = new TextBox();
        internal TextBox Radar_ShowMessageTime = new TextBox();
        internal TextBox Radar_ShowMessageGap = new TextBox();
        internal TextBox Radar_ChangetodefaulumessageTime = new TextBox();
        internal ToggleButton Radar_ShowOSM = new ToggleButton();
        internal TextBlock radarspeed = new TextBlock();
        internal TextBlock Direction = new TextBlock();
        /// <summary>
        /// Shares btnRtnToOV_Click with btnRtnToOV, so both buttons lead back the same way.
        /// </summary>
        internal Button btnRtnToOV1 = new Button();
        internal Button btnRtnToOV2 = new Button();
        internal Grid gridLayoutVMSImage1 = new Grid();
        internal Border borderVMSImage1 = new Border();
        internal TabItem LogsTab = new TabItem();
        internal Grid LogsTabGrid = new Grid();
        internal TextBox reportcountreq = new TextBox();
        internal Button btnGENreport = new Button();
        internal Button btnClearreport = new Button();
        internal Button btnGENgraph = new Button();
        internal TextBox Logreportblock = new TextBox();
        internal TabItem MessageEditorTab = new TabItem();
        internal Grid mainLayout = new Grid();
        internal Border framesSection = new Border();
        internal TabControl framesTab123 = new TabControl();
        internal TabItem TabItemFrames = new TabItem();
        internal Button buttonAddFrame = new Button();
        internal Button buttonRemoveFrame = new Button();
        internal Button buttonFramesUp = new Button();
        internal Button buttonFramesDown = new Button();
        internal Button buttonFramesDuplicate = new Button();
        internal ListBox listBoxFrames = new ListBox();
        internal Button buttonClearAllFrames = new Button();
        /// <summary>
        /// ButtonAddFrameToMsg2 on the layers tab runs the same ButtonAddFrameToMsg_Click.
        /// </summary>
        internal Button ButtonAddFrameToMsg = new Button();
        internal TabItem layersTabItem = new TabItem();
        internal Button buttonAddLayers = new Button();
        internal Button buttonUpLayers = new Button();
        internal Button buttonDownLayers = new Button();
        internal Button buttonRemoveLayer = new Button();
        internal ListBox listBoxLayers = new ListBox();
        internal Button ButtonAddFrameToMsg2 = new Button();
        internal Grid ledMatrixGridContainer = new Grid();
        internal Grid DrawingPanel = new Grid();
        internal Popup popupSymbolsWindow = new Popup();
        /// <summary>
        /// Leaving this grid with the pointer runs the same close handler as buttonCloseSymbols, so
        /// the symbols popup closes on MouseLeave.
        /// </summary>
        private Grid symbolsPopupGrid = new Grid();
        internal ListBox listboxSymbols = new ListBox();
        internal Button buttonCloseSymbols = new Button();
        internal RadioButton buttonColor1 = new RadioButton();
        /// <summary>
        /// The colour buttons act on PreviewMouseDown, which fires on press for any mouse button,
        /// before and instead of a completed Click. Keyboard activation does not reach these
        /// handlers.
        /// </summary>
        internal Button buttonRedColor = new Button();
        internal Button buttonAmberColor = new Button();
        internal Button buttonGreenColor = new Button();
        internal Button buttonBlackColor = new Button();
        internal Button buttonBlueColor = new Button();
        internal Button buttonWhiteColor = new Button();
        internal ComboBox comboboxShiftSteps = new ComboBox();
        internal Grid navigationButtonsGrid = new Grid();
        internal Button buttonUp = new Button();
        internal Button buttonCenter = new Button();
        internal Button buttonDown = new Button();
        internal Button buttonLeft = new Button();
        internal Button buttonRight = new Button();
        internal Border EditTextSection = new Border();
        /// <summary>
        /// Bold, italic and underline each attach one handler to Click, Checked and Unchecked. A
        /// single mouse click raises both Checked or Unchecked and Click, so the handler runs twice
        /// per click and must give the same result when repeated.
        /// </summary>
        internal CheckBox checkBoxBoldText = new CheckBox();
        internal CheckBox checkBoxItalicText = new CheckBox();
        internal CheckBox checkBoxULText = new CheckBox();
        internal Button buttonAddText = new Button();
        internal TextBox textBox = new TextBox();
        internal ComboBox comboBoxFontFam = new ComboBox();
        internal ComboBox comboBoxFontSize = new ComboBox();
        internal Button buttonSymbols = new Button();
        internal Grid gridDrawTools = new Grid();
        /// <summary>
        /// The text tool has its own Checked and Unchecked handlers. Line, circle, rectangle, pen,
        /// ellipse and the two fill tools share toolsChangedEvent on Checked, besides their own
        /// Click handler.
        /// </summary>
        internal RadioButton radioToolBtnText = new RadioButton();
        internal RadioButton radioToolBtnLine = new RadioButton();
        internal RadioButton radioToolBtnCircle = new RadioButton();
        internal RadioButton radioToolBtnRect = new RadioButton();
        internal RadioButton radioToolBtnPen = new RadioButton();
        internal RadioButton radioToolBtnEllipse = new RadioButton();
        internal RadioButton radioToolBtnFillCircle = new RadioButton();
        internal RadioButton radioToolBtnFillRect = new RadioButton();
        /// <summary>
        /// Move and zoom attach only Click, so selecting them never raises toolsChangedEvent.
        /// </summary>
        internal RadioButton radioToolBtnFillMove = new RadioButton();
        internal RadioButton radioToolBtnFillzoom = new RadioButton();
        internal Border LoadingIcon = new Border();
        internal Border Imagedisplay = new Border();
        /// <summary>
        /// Its Child is set to myLedMatrixControl in InitializeComponent, before the matrix events
        /// are attached.
        /// </summary>
        internal WindowsFormsHost ledMatrixcontrolHost = new WindowsFormsHost();
        /// <summary>
        /// A Windows Forms control, so its Click and mouse events are Windows Forms events, not WPF
        /// routed events. MouseUp, MouseEnter and MouseLeave all run DOTBOARD_MouseUp, so that
        /// handler also runs when the pointer crosses the edge with no button held.
        /// </summary>
        internal LedmatrixControl.LedMatrixControl myLedMatrixControl = new LedmatrixControl.LedMatrixControl();
        internal Label gridCoordinateLabel = new Label();
        internal Button btnRtnToVMSControl = new Button();
        internal ComboBox comboInvOldColr = new ComboBox();
        internal Button btn_invertColor = new Button();
        internal ComboBox comboInvNewColr = new ComboBox();
        internal Button saveToSymbol = new Button();
        internal Button openImage = new Button();
        internal Button undoBtn = new Button();
        internal Button redoBtn = new Button();
        internal TextBlock drawingTipsLabel = new TextBlock();
        internal DockPanel stack_msgListEditor = new DockPanel();
        internal Grid mainMessagesGrid = new Grid();
        internal Button buttonMSGUp = new Button();
        internal Button buttonMSGUpUp = new Button();
        internal Button buttonMSGUpDown = new Button();
        internal Button buttonMSGDown = new Button();
        /// <summary>
        /// Its PreviewMouseWheel handler is also attached to ListBoxVMSMessages.
        /// </summary>
        internal ListBox ListBoxMessage = new ListBox();
        internal TextBox workSpaceLocation = new TextBox();
        internal Button buttonClearMsg = new Button();
        internal Button printButton = new Button();
        internal Button locateWorkSpace = new Button();
        internal Button saveFile = new Button();
        internal Button saveMessage = new Button();
        internal Button loadFile = new Button();
        internal TabItem ImportTab = new TabItem();
        private Border importMenuBorder = new Border();
        internal Grid importGrid = new Grid();
        internal ListBox ListBoxImportFiles = new ListBox();
        internal Popup popupMessageImportWindow = new Popup();
        internal TextBlock popupTextImportMessage = new TextBlock();
        internal TextBlock importPath = new TextBlock();
        internal Button LoacateBtn = new Button();
        internal Button SelectBtn = new Button();
        internal Button DeselectBtn = new Button();
        internal Button RemoveAllBtn = new Button();
        internal Button AddToLsitBtn = new Button();
        internal TabItem VMSControlTab = new TabItem();
        internal Grid mainVMSControlGrid = new Grid();
        internal Grid VMSListGridControl = new Grid();
        internal Grid mapParentGrid = new Grid();
        internal Grid mapGird = new Grid();
        internal GMapControl myMap = new GMapControl();
        internal Button ExpandMapButton = new Button();
        internal ListBox ListBoxVMS = new ListBox();
        internal TextBox IMEIStringTextBox = new TextBox();
        internal TextBox IPEndPointTextBox = new TextBox();
        internal TextBox passwordTextBox = new TextBox();
        internal Button addVMSButton = new Button();
        internal TextBox messageLogBox = new TextBox();
        internal Grid VMSControlsSubGridLayout = new Grid();
        internal TextBlock titleCurrentVMS = new TextBlock();
        internal Grid statusLayoutRoot = new Grid();
        internal Grid selectedVMSImageLayout = new Grid();
        internal ListBox ListBoxVMSMessages = new ListBox();
        internal Label vmsIDLabel = new Label();
        internal Label labelCurrentVMSID = new Label();
        internal Label labelCurrentConnectionStatus = new Label();
        internal Label labelCurrentIP = new Label();
        internal TextBlock labelCurrentLocation = new TextBlock();
        internal Label labelCurrentVMSStatus = new Label();
        internal Label labelCurrentMessageID = new Label();
        internal Label labelCurrentVMSBatLvl = new Label();
        internal Label labelCurrentVMSLightLvl = new Label();
        internal Label labelRemoteTime = new Label();
        internal Label labelNumberOfSchedules = new Label();
        internal ToggleButton showSchedulesBtn = new ToggleButton();
        internal ListBox listBoxSchedule = new ListBox();
        internal Grid VMSControllerGrid = new Grid();
        internal TextBlock controlsTitle = new TextBlock();
        internal Button VMSOnBtn = new Button();
        internal Button VMSOffBtn = new Button();
        internal CheckBox schedulingChkBox = new CheckBox();
        /// <summary>
        /// Message, schedule type, display number and slot boxes handle DropDownOpened, so their
        /// items can be refilled each time the list opens.
        /// </summary>
        internal ComboBox comboxBoxSelectMessage = new ComboBox();
        internal Button setBtn = new Button();
        internal TextBlock rmvMessageLabel = new TextBlock();
        internal ComboBox comboxBoxRemoveMessage = new ComboBox();
        internal ComboBox scheduleTypeCmbox = new ComboBox();
        internal StackPanel scheduleLayout = new StackPanel();
        internal StackPanel weekDayTickBoxLayout = new StackPanel();
        internal CheckBox checkBoxMon = new CheckBox();
        internal CheckBox checkBoxTue = new CheckBox();
        internal CheckBox checkBoxWed = new CheckBox();
        internal CheckBox checkBoxThu = new CheckBox();
        internal CheckBox checkBoxFri = new CheckBox();
        internal CheckBox checkBoxSat = new CheckBox();
        internal CheckBox checkBoxSun = new CheckBox();
        internal TextBlock sdLabel = new TextBlock();
        internal TextBox sDateTxtbox = new TextBox();
        internal TextBox sMonthTxtbox = new TextBox();
        internal TextBox sYeaTxtox = new TextBox();
        internal ComboBox onHourCB = new ComboBox();
        internal ComboBox onMinCB = new ComboBox();
        internal TextBox eDateTxtbox = new TextBox();
        internal TextBox eMonthTxtbox = new TextBox();
        internal TextBox eYeaTxtox = new TextBox();
        internal ComboBox offHourCB = new ComboBox();
        internal ComboBox offMinCB = new ComboBox();
        internal ComboBox displayMsgNumberScheduleCmbox = new ComboBox();
        internal ComboBox slotNumberScheduleCmbox = new ComboBox();
        internal Button addScheduleBtn = new Button();
        internal Grid messageListGrid = new Grid();
        internal TextBlock messageListTitle = new TextBlock();
        /// <summary>
        /// Wheel, mouse-up and MouseEnter are handled here. Mouse-up and wheel use the tunnelling
        /// Preview events, so they run before the list's own handling.
        /// </summary>
        internal ListBox controlListBoxMessage = new ListBox();
        internal TextBlock messageListEmptyTB = new TextBlock();
        internal TabItem CommandsTab = new TabItem();
        internal Grid listGridCommandsVMS = new Grid();
        internal TextBox rawDataTextBox = new TextBox();
        internal TextBox commandsMessageLogTextBox = new TextBox();
        internal Button sendCMDBtn = new Button();
        internal TextBox sendCommandTextBox = new TextBox();

        /// <summary>
        /// Every control already exists from its field initializer, so this only attaches handlers.
        /// A field given a new control after this call keeps no handlers, and the new control must
        /// be wired again.
        /// </summary>
        private void InitializeComponent()
        {
            mainWindow = this;
            mainWindow.Loaded += mainWindow_Loaded;
            mainWindow.Closing += mainWindow_Closing;
            mainWindow.Activated += mainWindow_Activated;
            mainWindow.Closed += mainWindow_Closed;

            VMS_LocalControls.PreviewMouseLeftButtonUp += VMS_LocalControls_PreviewMouseLeftButtonUp;

            roundBorder.MouseEnter += btnDeviceMenu_Enter;
            roundBorder.MouseLeave += btnDeviceMenu_leaved;
            roundBorder.MouseLeftButtonUp += btnDevicebar_Clicked;
            SidebarOpenner.MouseDown += btnDeviceMenu_Clicked;
            deviceListMenuBorder.MouseDown += btnDeviceMenu_Clicked;

            listBoxBTVMS.SelectionChanged += listBoxBTVMS_SelectionChanged;
            btn_scanForVMS.Click += btn_scanForVMS_Click;

            tabDeviceControls.SelectionChanged += TabControl_SelectionChanged;
            gridDeviceOverview.SizeChanged += gridDeviceOverview_SizeChanged;
            abStatusMenuBorder.MouseDown += btnDeviceMenu_Clicked;
            abControlMenuBorder.MouseDown += btnDeviceMenu_Clicked;

            gridVMSStatesOverview.SizeChanged += gridVMSStatesOverview_SizeChanged;
            btnOVVMSpwr.Click += btnVMSpwr_Click;
            btnOVVMSUp.Click += btnOVVMSUp_Click;
            btnOVVMSDown.Click += btnOVVMSDown_Click;
            btnOVVMSsettings.Click += btnOVVMSsettings_Click;
            btnGF.Click += btnGF_Click;

            vmsStatusRootGird.SizeChanged += vmsStatusRootGird_SizeChanged;
            btnVMSpwr.Click += btnVMSpwr_Click;
            btnRtnToOV.Click += btnRtnToOV_Click;
            quickTextPanel.GotFocus += gridQTControl_GotFocus;
            quickTextPanel.LostFocus += gridQTControl_LostFocus;
            btnAlignL.Checked += btnAlignL_Checked;
            btnAlignC.Checked += btnAlignC_Checked;
            btnAlignR.Checked += btnAlignR_Checked;
            btn_previewTxt.PreviewMouseUp += btn_previewTxt_ClickAsync;
            btn_sendQT.PreviewMouseDown += btn_sendQT_Click;

            ListBoxControlMessage.PreviewMouseLeftButtonUp += ListBoxMessage_PreviewMouseLeftButtonUp;
            ListBoxControlMessage.SelectionChanged += ListBoxControlMessage_SelectionChanged;
            btnViewList.PreviewMouseLeftButtonUp += viewAllMsgList_Click;
            btnEditList.Click += btnEditList_Click;

            Radar_SLimit.TextChanged += Radar_widget_changes;
            Radar_OverMessage.TextChanged += Radar_widget_changes;
            Radar_ShowSpeedTime.TextChanged += Radar_widget_changes;
            Radar_ShowMessageTime.TextChanged += Radar_widget_changes;
            Radar_ShowMessageGap.TextChanged += Radar_widget_changes;
            Radar_ChangetodefaulumessageTime.TextChanged += Radar_widget_changes;
            btnRtnToOV1.Click += btnRtnToOV_Click;
            btnRtnToOV2.Click += Radar_Save_changes;

            btnGENreport.Click += GETLOGRECORDS;
            btnClearreport.Click += RECORDS_CLEAR;
            btnGENgraph.Click += RECORDS_Plot;

            MessageEditorTab.PreviewMouseLeftButtonUp += MessageEditorTab_PreviewMouseLeftButtonUp;
            TabItemFrames.MouseLeftButtonUp += TabItemFrames_MouseLeftButtonUp;
            buttonAddFrame.Click += buttonAddFrame_Click;
            buttonRemoveFrame.Click += buttonRemoveFrame_Click;
            buttonFramesUp.Click += buttonFramesUp_Click;
            buttonFramesDown.Click += buttonFramesDown_Click;
            buttonFramesDuplicate.Click += buttonFramesDuplicate_Click;
            listBoxFrames.PreviewMouseLeftButtonUp += listBoxFrames_PreviewMouseLeftButtonUp;
            listBoxFrames.SelectionChanged += listBoxFrames_SelectionChanged;
            buttonClearAllFrames.Click += buttonClearAllFrames_Click;
            ButtonAddFrameToMsg.Click += ButtonAddFrameToMsg_Click;

            buttonAddLayers.Click += buttonAddLayers_Click;
            buttonUpLayers.Click += buttonUpLayers_Click;
            buttonDownLayers.Click += buttonDownLayers_Click;
            buttonRemoveLayer.Click += buttonRemoveLayer_Click;
            listBoxLayers.PreviewMouseLeftButtonUp += listBoxLayers_PreviewMouseLeftButtonUp;
            listBoxLayers.SelectionChanged += listBoxLayers_SelectionChanged;
            ButtonAddFrameToMsg2.Click += ButtonAddFrameToMsg_Click;

            popupSymbolsWindow.LostFocus += popupSymbolsWindow_LostFocus;
            symbolsPopupGrid.MouseLeave += buttonCloseSymbols_Click;
            listboxSymbols.SelectionChanged += listboxSymbols_SelectionChanged;
            listboxSymbols.PreviewMouseWheel += listboxSymbols_PreviewMouseWheel;
            buttonCloseSymbols.Click += buttonCloseSymbols_Click;

            buttonRedColor.PreviewMouseDown += buttonRedColor_Click;
            buttonAmberColor.PreviewMouseDown += buttonAmberColor_Click;
            buttonGreenColor.PreviewMouseDown += buttonGreenColor_Click;
            buttonBlackColor.PreviewMouseDown += buttonBlackColor_Click;
            buttonBlueColor.PreviewMouseDown += buttonBlueColor_Click;
            buttonWhiteColor.PreviewMouseDown += buttonWhiteColor_Click;

            buttonUp.Click += buttonUp_Click;
            buttonCenter.Click += buttonCenter_Click;
            buttonDown.Click += buttonDown_Click;
            buttonLeft.Click += buttonLeft_Click;
            buttonRight.Click += buttonRight_Click;

            checkBoxBoldText.Click += checkBoxBoldText_Click;
            checkBoxBoldText.Checked += checkBoxBoldText_Click;
            checkBoxBoldText.Unchecked += checkBoxBoldText_Click;
            checkBoxItalicText.Click += checkBoxItalicText_Click;
            checkBoxItalicText.Checked += checkBoxItalicText_Click;
            checkBoxItalicText.Unchecked += checkBoxItalicText_Click;
            checkBoxULText.Click += checkBoxULText_Click;
            checkBoxULText.Checked += checkBoxULText_Click;
            checkBoxULText.Unchecked += checkBoxULText_Click;
            buttonAddText.Click += buttonAddText_Click;
            textBox.TextChanged += TextBox_TextChanged;
            comboBoxFontFam.SelectionChanged += comboBoxFontFam_SelectionChanged;
            comboBoxFontSize.SelectionChanged += comboBoxFontSize_SelectionChanged;
            buttonSymbols.Click += buttonSymbols_Click;

            radioToolBtnText.Click += radioToolBtnText_Click;
            radioToolBtnText.Checked += radioToolBtnText_Checked;
            radioToolBtnText.Unchecked += radioToolBtnText_Unchecked;
            radioToolBtnLine.Click += radioToolBtnLine_Click;
            radioToolBtnLine.Checked += toolsChangedEvent;
            radioToolBtnCircle.Click += radioToolBtnCircle_Click;
            radioToolBtnCircle.Checked += toolsChangedEvent;
            radioToolBtnRect.Click += radioToolBtnRect_Click;
            radioToolBtnRect.Checked += toolsChangedEvent;
            radioToolBtnPen.Click += radioToolBtnPen_Click;
            radioToolBtnPen.Checked += toolsChangedEvent;
            radioToolBtnEllipse.Click += radioToolBtnEllipse_Click;
            radioToolBtnEllipse.Checked += toolsChangedEvent;
            radioToolBtnFillCircle.Click += radioToolBtnFillCircle_Click;
            radioToolBtnFillCircle.Checked += toolsChangedEvent;
            radioToolBtnFillRect.Click += radioToolBtnFillRect_Click;
            radioToolBtnFillRect.Checked += toolsChangedEvent;
            radioToolBtnFillMove.Click += radioToolBtnMove_Click;
            radioToolBtnFillzoom.Click += radioToolBtnZoom_Click;

            ledMatrixcontrolHost.Child = myLedMatrixControl;
            myLedMatrixControl.Click += myLedMatrixControl_Click;
            myLedMatrixControl.MouseUp += DOTBOARD_MouseUp;
            myLedMatrixControl.MouseLeave += DOTBOARD_MouseUp;
            myLedMatrixControl.MouseEnter += DOTBOARD_MouseUp;

            btnRtnToVMSControl.Click += btnRtnToVMSControl_Click;
            btn_invertColor.Click += invertColorBtnClickAsync;
            saveToSymbol.PreviewMouseLeftButtonDown += saveToSymbol_PreviewMouseLeftButtonDown;
            openImage.Click += openImage_Click;
            undoBtn.Click += undoBtn_Click;
            redoBtn.Click += redoBtn_Click;

            buttonMSGUp.Click += buttonMSGUp_Click;
            buttonMSGUpUp.Click += buttonMSGUpUp_Click;
            buttonMSGUpDown.Click += buttonMSGDownDown_Click;
            buttonMSGDown.Click += buttonMSGDown_Click;
            ListBoxMessage.SelectionChanged += ListBoxMessage_SelectionChanged;
            ListBoxMessage.PreviewMouseLeftButtonUp += ListBoxMessage_PreviewMouseLeftButtonUp;
            ListBoxMessage.PreviewMouseWheel += ListBoxMessage_PreviewMouseWheel;
            buttonClearMsg.Click += buttonClearMsg_Click;
            printButton.PreviewMouseLeftButtonUp += testButton_Click;
            locateWorkSpace.Click += Change_workspace;
            saveFile.Click += saveFile_Click;
            saveMessage.PreviewMouseLeftButtonDown += saveMessage_PreviewMouseLeftButtonDown;
            loadFile.Click += loadFile_Click;

            importMenuBorder.MouseDown += btnDeviceMenu_Clicked;
            LoacateBtn.PreviewMouseLeftButtonUp += LocateBtn_Click;
            SelectBtn.PreviewMouseLeftButtonUp += SelectBtn_Click;
            DeselectBtn.PreviewMouseLeftButtonUp += DeselectBtn_Click;
            RemoveAllBtn.PreviewMouseLeftButtonUp += RemoveAllBtn_Click;
            AddToLsitBtn.PreviewMouseLeftButtonUp += AddToLsitBtn_Click;

            VMSControlTab.PreviewMouseLeftButtonUp += VMSControlTab_PreviewMouseLeftButtonUp;
            ExpandMapButton.PreviewMouseLeftButtonUp += Button_PreviewMouseLeftButtonUp;
            ListBoxVMS.SelectionChanged += ListBoxVMS_SelectionChanged;
            ListBoxVMS.PreviewMouseLeftButtonUp += ListBoxVMS_PreviewMouseLeftButtonUp;
            addVMSButton.Click += addVMSButton_Click;
            statusLayoutRoot.SizeChanged += statusLayoutRoot_SizeChanged;
            ListBoxVMSMessages.PreviewMouseWheel += ListBoxMessage_PreviewMouseWheel;
            ListBoxVMSMessages.PreviewMouseLeftButtonUp += ListBoxVMSMessages_PreviewMouseLeftButtonUp;

            VMSOnBtn.PreviewMouseLeftButtonUp += VMSOnBtn_PreviewMouseLeftButtonUp;
            VMSOffBtn.PreviewMouseLeftButtonUp += VMSOffBtn_PreviewMouseLeftButtonUp;
            comboxBoxSelectMessage.DropDownOpened += comboxBoxSelectMessage_DropDownOpened;
            setBtn.PreviewMouseLeftButtonUp += setBtn_PreviewMouseLeftButtonUp;
            scheduleTypeCmbox.DropDownOpened += scheduleTypeCmbox_DropDownOpened;
            scheduleTypeCmbox.SelectionChanged += scheduleTypeCmbox_SelectionChanged;
            displayMsgNumberScheduleCmbox.DropDownOpened += displayMsgNumberScheduleCmbox_DropDownOpened;
            slotNumberScheduleCmbox.DropDownOpened += slotNumberScheduleCmbox_DropDownOpened;
            addScheduleBtn.PreviewMouseUp += addScheduleBtn_PreviewMouseUp;

            controlListBoxMessage.PreviewMouseWheel += controlListBoxMessage_PreviewMouseWheel;
            controlListBoxMessage.PreviewMouseUp += controlListBoxMessage_PreviewMouseUp;
            controlListBoxMessage.MouseEnter += controlListBoxMessage_MouseEnter;

            sendCMDBtn.Click += sendCMDBtn_Click;
        }
    }
}
