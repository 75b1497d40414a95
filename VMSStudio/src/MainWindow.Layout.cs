/*
 * Builds the whole main window in code: each field creates one control, buildLayout nests the
 * controls into five top-level tabs, sub-tabs and grids and sets their captions, bindings and item
 * templates, and InitializeComponent then connects them to handlers in other parts of this partial
 * class. Most status and settings controls hold no values of their own. They bind by property path
 * to whatever DataContext they inherit. The static helpers at the end turn XAML-style size strings
 * into row and column definitions, so a child's grid cell follows from its position in the
 * argument list.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Bluetooth.AttributeIds;
using InTheHand.Net.Bluetooth.Factory;
using InTheHand.Net.Sockets;
using ScottPlot;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Media;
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
        /// Set to this at the start of InitializeComponent, and the window's Loaded, Closing,
        /// Activated and Closed handlers are attached through it, so it is null until
        /// InitializeComponent has run.
        /// </summary>
        internal MainWindow mainWindow;
        /// <summary>
        /// Becomes the window's Content; its only child is mainWindowLayout, which holds MainTabs
        /// and popupMessageWindow in the same single cell.
        /// </summary>
        internal Grid mainParentGrid = new Grid();
        internal Grid mainWindowLayout = new Grid();
        /// <summary>
        /// Sits in the same cell as MainTabs but takes no layout space there: a Popup draws its
        /// Child in a separate layer above the window only while it is open.
        /// </summary>
        internal Popup popupMessageWindow = new Popup();
        internal TextBlock popupTextMessage = new TextBlock();
        internal TabControl MainTabs = new TabControl();
        internal TabItem VMS_LocalControls = new TabItem();
        internal Grid localControlsMainGrid = new Grid();
        /// <summary>
        /// Column 0 of the local-control tab, holding the whole device sidebar; the pointer
        /// entering, leaving or releasing over it runs btnDeviceMenu_Enter, btnDeviceMenu_leaved
        /// and btnDevicebar_Clicked.
        /// </summary>
        internal Border roundBorder = new Border();
        internal Grid VMS_Device_list_Grid = new Grid();
        /// <summary>
        /// Shares row 0 of VMS_Device_list_Grid with viewDeviceList, so only one of the two should
        /// be visible at a time; it starts Hidden, which leaves the device list showing.
        /// </summary>
        internal Border SidebarOpenner = new Border();
        internal Border viewDeviceList = new Border();
        /// <summary>
        /// Header strip above the device list; its MouseDown runs btnDeviceMenu_Clicked, the same
        /// handler as SidebarOpenner, abStatusMenuBorder, abControlMenuBorder and importMenuBorder.
        /// </summary>
        private Border deviceListMenuBorder = new Border();
        internal TextBlock Device_list = new TextBlock();
        internal Grid gridDeviceList = new Grid();
        /// <summary>
        /// Gets the star row of gridDeviceList, so it takes whatever height is left after the
        /// progress bar and the three Auto-sized buttons below it.
        /// </summary>
        internal ListBox listBoxBTVMS = new ListBox();
        /// <summary>
        /// Indeterminate, 8 high and Hidden from the start; Hidden still reserves its Auto row, so
        /// showing it later does not move the buttons below.
        /// </summary>
        internal ProgressBar bt_pb = new ProgressBar();
        internal Button btn_scanForVMS = new Button();
        /// <summary>
        /// Connect and disconnect act on the sign selected in listBoxBTVMS.
        /// </summary>
        internal Button buttonConnectToVMS = new Button();
        internal Button buttonDisconnect = new Button();
        /// <summary>
        /// Placed in row 1 of a grid that has only one row at build time; Grid clamps an
        /// out-of-range row index to the last row, so it overlaps row 0 until a second row is
        /// defined.
        /// </summary>
        internal Border Logsmenu = new Border();
        internal TextBox txtBoxMessageLogLocalControls = new TextBox();
        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selections in ListBoxControlMessage and
        /// the four line-colour combo boxes inside these tabs also reach
        /// TabControl_SelectionChanged, not only a change of tab.
        /// </summary>
        internal TabControl tabDeviceControls = new TabControl();
        internal TabItem overViewTab = new TabItem();
        internal StackPanel panelWelcomeMsg = new StackPanel();
        internal Grid gridMainDeviceOverview = new Grid();
        /// <summary>
        /// A StackPanel despite the name: it stacks abView, vmsView and btnChangeAccountD
        /// vertically, and its SizeChanged runs gridDeviceOverview_SizeChanged.
        /// </summary>
        internal StackPanel gridDeviceOverview = new StackPanel();
        internal Border abView = new Border();
        internal StackPanel stackPanelABView = new StackPanel();
        internal Grid gridABStatus = new Grid();
        /// <summary>
        /// Header of the arrow-board status area; like the other menu borders its MouseDown runs
        /// btnDeviceMenu_Clicked.
        /// </summary>
        private Border abStatusMenuBorder = new Border();
        internal abStatusControl abStatusControl1 = new abStatusControl();
        internal Grid gridABControl = new Grid();
        private Border abControlMenuBorder = new Border();
        internal abUserControl abUserControls = new abUserControl();
        internal Border vmsView = new Border();
        internal Grid gridVMSStatesControls = new Grid();
        /// <summary>
        /// Spans all five columns of row 0 above the five overview buttons and starts as the parent
        /// of vmsStatusRootGird; its SizeChanged runs gridVMSStatesOverview_SizeChanged.
        /// </summary>
        internal Grid gridVMSStatesOverview = new Grid();
        /// <summary>
        /// Shares btnVMSpwr_Click with btnVMSpwr on the VMS tab, so the power button behaves the
        /// same from either place.
        /// </summary>
        internal Button btnOVVMSpwr = new Button();
        internal Button btnOVVMSUp = new Button();
        internal Button btnOVVMSDown = new Button();
        internal Button btnOVVMSsettings = new Button();
        internal Button btnGF = new Button();
        internal Button btnChangeAccountD = new Button();
        internal TabItem vmsTabLocalControls = new TabItem();
        internal Grid vmsControlsListsGrid = new Grid();
        internal Grid controlStatusGrid = new Grid();
        /// <summary>
        /// Moved between gridVMSStatesOverview and controlStatusGrid, so it always has exactly one
        /// parent; its SizeChanged runs vmsStatusRootGird_SizeChanged.
        /// </summary>
        internal Border vmsStatusRootGird = new Border();
        internal Grid gridLayoutVMSImage = new Grid();
        internal Border borderVMSImage = new Border();
        internal Grid statusTableGird = new Grid();
        /// <summary>
        /// Its Content is a TextBlock carrying a five-part MultiBinding built in buildLayout, not a
        /// plain string.
        /// </summary>
        internal Label signStateLabel = new Label();
        internal Button btnVMSpwr = new Button();
        internal Button btnRtnToOV = new Button();
        internal Grid gridQTControl = new Grid();
        /// <summary>
        /// GotFocus and LostFocus bubble, so moving focus from one line's text box to the next
        /// raises LostFocus and then GotFocus on this panel, and both handlers run on every focus
        /// move inside it.
        /// </summary>
        private StackPanel quickTextPanel = new StackPanel();
        internal TextBox txtBox_line1 = new TextBox();
        internal ComboBox comboxL1Color = new ComboBox();
        internal TextBox txtBox_line2 = new TextBox();
        internal ComboBox comboxL2Color = new ComboBox();
        internal TextBox txtBox_line3 = new TextBox();
        internal ComboBox comboxL3Color = new ComboBox();
        internal TextBox txtBox_line4 = new TextBox();
        internal ComboBox comboxL4Color = new ComboBox();
        /// <summary>
        /// Only Checked has a handler, so a click that unchecks one of the three alignment buttons
        /// raises nothing attached here.
        /// </summary>
        internal ToggleButton btnAlignL = new ToggleButton();
        internal ToggleButton btnAlignC = new ToggleButton();
        internal ToggleButton btnAlignR = new ToggleButton();
        /// <summary>
        /// Previewed mouse events fire on the mouse action itself, before Click. Space or Enter on
        /// the focused button raises neither, so these two buttons do nothing from the keyboard.
        /// </summary>
        internal Button btn_previewTxt = new Button();
        internal Button btn_sendQT = new Button();
        internal Grid localMessageListGrid = new Grid();
        internal TextBox textBoxSearchMsg = new TextBox();
        /// <summary>
        /// Uses the shared message template and shares ListBoxMessage_PreviewMouseLeftButtonUp with
        /// the editor's ListBoxMessage.
        /// </summary>
        internal ListBox ListBoxControlMessage = new ListBox();
        internal Button btnViewList = new Button();
        internal Button btnEditList = new Button();
        /// <summary>
        /// Sends the message selected in ListBoxControlMessage to the selected sign.
        /// </summary>
        internal Button buttonSendToVMS = new Button();
        internal TabItem RadarTab = new TabItem();
        internal Grid RadarGrid = new Grid();
        internal ToggleButton Radar_Status = new ToggleButton();
        internal ToggleButton Radar_ShowSpeed = new ToggleButton();
        internal ToggleButton Radar_log = new ToggleButton();
        /// <summary>
        /// The six radar text boxes all run Radar_widget_changes on TextChanged, once per edit, so
        /// the handler sees partial and empty values while the user types. Saving is a separate
        /// action on btnRadarSave.
        /// </summary>
        internal TextBox Radar_SLimit = new TextBox();
        internal TextBox Radar_OverMessage = new TextBox();
        internal TextBox Radar_ShowSpeedTime = new TextBox();
        internal TextBox Radar_ShowMessageTime = new TextBox();
        internal TextBox Radar_ShowMessageGap = new TextBox();
        internal TextBox Radar_ChangetodefaulumessageTime = new TextBox();
        /// <summary>
        /// Gets a one-way IsChecked binding to Radar_ShowOSMessage, unlike the other three radar
        /// toggles, which are bound to nothing here.
        /// </summary>
        internal ToggleButton Radar_ShowOSM = new ToggleButton();
        /// <summary>
        /// Both read-only displays bind in TextBlock.Text's default one-way mode, to Radar_Speed
        /// and Vehicle_Derection of the inherited DataContext.
        /// </summary>
        internal TextBlock radarspeed = new TextBlock();
        internal TextBlock Direction = new TextBlock();
        internal Button btnRadarRtnToOV = new Button();
        internal Button btnRadarSave = new Button();
        internal Grid gridLayoutRadarVMSImage = new Grid();
        internal Border borderRadarVMSImage = new Border();
        internal TabItem LogsTab = new TabItem();
        internal Grid LogsTabGrid = new Grid();
        /// <summary>
        /// Sits in the 80-wide column next to the Records caption on the Logs tab.
        /// </summary>
        internal TextBox reportcountreq = new TextBox();
        internal Button btnGENreport = new Button();
        internal Button btnClearreport = new Button();
        internal Button btnGENgraph = new Button();
        /// <summary>
        /// Read-only, wrapping log box whose text comes one-way from Radar_LOG_decoded_data, so
        /// typing into it is not possible and clearing happens only through the source.
        /// </summary>
        internal TextBox Logreportblock = new TextBox();
        internal TabItem MessageEditorTab = new TabItem();
        internal Grid mainLayout = new Grid();
        internal Border framesSection = new Border();
        /// <summary>
        /// Holds the Frames and Layers tabs in that order; the Layers tab starts disabled.
        /// </summary>
        internal TabControl framesTabControl = new TabControl();
        internal TabItem TabItemFrames = new TabItem();
        internal Button buttonAddFrame = new Button();
        internal Button buttonRemoveFrame = new Button();
        internal Button buttonFramesUp = new Button();
        internal Button buttonFramesDown = new Button();
        internal Button buttonFramesDuplicate = new Button();
        /// <summary>
        /// Each row comes from the frame template: image, FrameID and an editable FrameTime box;
        /// SelectionChanged and PreviewMouseLeftButtonUp both have handlers.
        /// </summary>
        internal ListBox listBoxFrames = new ListBox();
        internal Button buttonClearAllFrames = new Button();
        /// <summary>
        /// ButtonLayersAddFrameToMsg on the layers tab runs the same ButtonAddFrameToMsg_Click.
        /// </summary>
        internal Button ButtonAddFrameToMsg = new Button();
        internal TabItem layersTabItem = new TabItem();
        internal Button buttonAddLayers = new Button();
        internal Button buttonUpLayers = new Button();
        internal Button buttonDownLayers = new Button();
        internal Button buttonRemoveLayer = new Button();
        internal ListBox listBoxLayers = new ListBox();
        internal Button ButtonLayersAddFrameToMsg = new Button();
        /// <summary>
        /// The editor's middle star column; its only child is DrawingPanel.
        /// </summary>
        internal Grid ledMatrixGridContainer = new Grid();
        internal Grid DrawingPanel = new Grid();
        /// <summary>
        /// Shares row 3 of DrawingPanel with the matrix host. As a Popup it is its own top-level
        /// window, so it can appear above the hosted Windows Forms control, which ordinary WPF
        /// elements in the same cell cannot.
        /// </summary>
        internal Popup popupSymbolsWindow = new Popup();
        /// <summary>
        /// Leaving this grid with the mouse runs buttonCloseSymbols_Click, the same handler as the
        /// Close button.
        /// </summary>
        private Grid symbolsPopupGrid = new Grid();
        internal ListBox listboxSymbols = new ListBox();
        /// <summary>
        /// Insert and delete act on the symbol selected in listboxSymbols.
        /// </summary>
        internal Button buttonAddSymbol = new Button();
        internal Button buttonRemoveSymbol = new Button();
        internal Button buttonCloseSymbols = new Button();
        /// <summary>
        /// A RadioButton in the colour WrapPanel, not in gridDrawTools, so checking a drawing tool
        /// never unchecks it; its Background starts as the same Red brush as buttonRedColor.
        /// </summary>
        internal RadioButton buttonCurrentColor = new RadioButton();
        internal Button buttonRedColor = new Button();
        internal Button buttonAmberColor = new Button();
        internal Button buttonGreenColor = new Button();
        internal Button buttonBlackColor = new Button();
        internal Button buttonBlueColor = new Button();
        internal Button buttonWhiteColor = new Button();
        /// <summary>
        /// Holds the ints 1 to 10, so the displayed item always equals SelectedIndex + 1; for
        /// example the third entry is index 2 and item 3.
        /// </summary>
        internal ComboBox comboboxShiftSteps = new ComboBox();
        internal Grid navigationButtonsGrid = new Grid();
        internal Button buttonUp = new Button();
        internal Button buttonCenter = new Button();
        internal Button buttonDown = new Button();
        internal Button buttonLeft = new Button();
        internal Button buttonRight = new Button();
        internal Border EditTextSection = new Border();
        /// <summary>
        /// Click, Checked and Unchecked all run the same handler. A mouse click toggles IsChecked
        /// first (raising Checked or Unchecked) and then raises Click, so one click runs it twice,
        /// while setting IsChecked from code runs it once.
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
        /// The text tool alone has separate Checked and Unchecked handlers; the seven drawing tools
        /// after it share toolsChangedEvent on Checked, which runs before their own Click handler.
        /// </summary>
        internal RadioButton radioToolBtnText = new RadioButton();
        /// <summary>
        /// None of the eleven tool RadioButtons has a GroupName, so WPF makes them mutually
        /// exclusive because they share the parent gridDrawTools.
        /// </summary>
        internal RadioButton radioToolBtnLine = new RadioButton();
        internal RadioButton radioToolBtnCircle = new RadioButton();
        internal RadioButton radioToolBtnRect = new RadioButton();
        internal RadioButton radioToolBtnPen = new RadioButton();
        internal RadioButton radioToolBtnEllipse = new RadioButton();
        internal RadioButton radioToolBtnFillCircle = new RadioButton();
        internal RadioButton radioToolBtnFillRect = new RadioButton();
        internal RadioButton radioToolBtnMove = new RadioButton();
        internal RadioButton radioToolBtnZoom = new RadioButton();
        /// <summary>
        /// Like move and zoom, the rubber attaches only Click.
        /// </summary>
        internal RadioButton radioToolBtnRubber = new RadioButton();
        /// <summary>
        /// Shares row 3 of DrawingPanel with Imagedisplay and starts Collapsed, so Imagedisplay
        /// fills that cell until the loading text is shown.
        /// </summary>
        internal Border LoadingIcon = new Border();
        internal Border Imagedisplay = new Border();
        /// <summary>
        /// Its Child, myLedMatrixControl, is assigned in InitializeComponent after buildLayout has
        /// already placed the host inside Imagedisplay.
        /// </summary>
        internal WindowsFormsHost ledMatrixcontrolHost = new WindowsFormsHost();
        /// <summary>
        /// A Windows Forms control, so its events are plain .NET events and not routed.
        /// DOTBOARD_MouseUp is attached to MouseUp, MouseLeave and MouseEnter, and since the last
        /// two carry EventArgs, the shared handler takes its event data as EventArgs.
        /// </summary>
        internal LedmatrixControl.LedMatrixControl myLedMatrixControl = new LedmatrixControl.LedMatrixControl();
        internal Label gridCoordinateLabel = new Label();
        internal Button btnRtnToVMSControl = new Button();
        /// <summary>
        /// Both replace-colour combo boxes get the same six names and no initial selection, so
        /// SelectedIndex is -1 until the user picks a colour.
        /// </summary>
        internal ComboBox comboInvOldColr = new ComboBox();
        internal Button btn_invertColor = new Button();
        internal ComboBox comboInvNewColr = new ComboBox();
        internal Button saveToSymbol = new Button();
        internal Button openImage = new Button();
        internal Button undoBtn = new Button();
        internal Button redoBtn = new Button();
        internal TextBlock drawingTipsLabel = new TextBlock();
        /// <summary>
        /// A DockPanel whose only child, mainMessagesGrid, fills it because the last child of a
        /// DockPanel fills the remaining space by default.
        /// </summary>
        internal DockPanel stack_msgListEditor = new DockPanel();
        internal Grid mainMessagesGrid = new Grid();
        internal Button buttonMSGUp = new Button();
        internal Button buttonMSGUpUp = new Button();
        internal Button buttonMSGDownDown = new Button();
        internal Button buttonMSGDown = new Button();
        /// <summary>
        /// Its PreviewMouseWheel handler is shared with ListBoxVMSMessages on the VMS Control tab.
        /// </summary>
        internal ListBox ListBoxMessage = new ListBox();
        /// <summary>
        /// Read-only, so its text changes only from code.
        /// </summary>
        internal TextBox workSpaceLocation = new TextBox();
        internal Button buttonClearMsg = new Button();
        /// <summary>
        /// Remove and edit act on the message selected in ListBoxMessage.
        /// </summary>
        internal Button buttonRemoveMessage = new Button();
        /// <summary>
        /// Runs on the press itself, before any Click, as saveMessage and buttonAddSymbol do.
        /// </summary>
        internal Button buttonModifyMessage = new Button();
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
        /// <summary>
        /// These import buttons react to PreviewMouseLeftButtonUp. That fires when the left button
        /// is released over them even if the press began elsewhere, which Click would not accept.
        /// </summary>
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
        /// <summary>
        /// ExpandMapButton is added to the same cell after the map, so it is drawn on top of the
        /// map in the top-right corner.
        /// </summary>
        internal GMapControl myMap = new GMapControl();
        internal Button ExpandMapButton = new Button();
        /// <summary>
        /// Shows each sign's VMS_ID through DisplayMemberPath; ConnectBtn's caption follows its
        /// SelectedItem.
        /// </summary>
        internal ListBox ListBoxVMS = new ListBox();
        internal TextBox IMEIStringTextBox = new TextBox();
        internal TextBox IPEndPointTextBox = new TextBox();
        internal TextBox passwordTextBox = new TextBox();
        internal Button addVMSButton = new Button();
        internal Button RemoveVMSBtn = new Button();
        /// <summary>
        /// Its caption is bound to the selected sign rather than fixed; see the binding in
        /// buildLayout.
        /// </summary>
        internal Button ConnectBtn = new Button();
        internal TextBox messageLogBox = new TextBox();
        internal Grid VMSControlsSubGridLayout = new Grid();
        internal TextBlock titleCurrentVMS = new TextBlock();
        /// <summary>
        /// Kept 30 below the top of its cell so titleCurrentVMS, in the same cell, stays visible
        /// above it; its SizeChanged runs statusLayoutRoot_SizeChanged.
        /// </summary>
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
        /// <summary>
        /// Fills the Auto row between the status labels and listBoxSchedule, which has the last
        /// star row.
        /// </summary>
        internal ToggleButton showSchedulesBtn = new ToggleButton();
        internal ListBox listBoxSchedule = new ListBox();
        internal Grid VMSControllerGrid = new Grid();
        internal TextBlock controlsTitle = new TextBlock();
        internal Button VMSOnBtn = new Button();
        internal Button VMSOffBtn = new Button();
        internal CheckBox schedulingChkBox = new CheckBox();
        /// <summary>
        /// DropDownOpened runs each time the list opens, before its items are shown.
        /// </summary>
        internal ComboBox comboxBoxSelectMessage = new ComboBox();
        internal Button setBtn = new Button();
        internal TextBlock rmvMessageLabel = new TextBlock();
        internal ComboBox comboxBoxRemoveMessage = new ComboBox();
        /// <summary>
        /// Index 0 is "Every day" and index 1 is "Selected days"; no item is selected at start, so
        /// the first pick always raises SelectionChanged.
        /// </summary>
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
        /// <summary>
        /// Day, month and year boxes for the start; the day and month boxes are 30 wide and the
        /// year box 50.
        /// </summary>
        internal TextBox sDateTxtbox = new TextBox();
        internal TextBox sMonthTxtbox = new TextBox();
        internal TextBox sYeaTxtox = new TextBox();
        /// <summary>
        /// The hour and minute combo boxes take their items from window resources, shared by the on
        /// and off pairs.
        /// </summary>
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
        internal ListBox controlListBoxMessage = new ListBox();
        /// <summary>
        /// Sits in its own Auto row between the message list and buttonAddToVM, so it takes no
        /// height while empty.
        /// </summary>
        internal TextBlock messageListEmptyTB = new TextBlock();
        internal Button buttonAddToVM = new Button();
        internal TabItem CommandsTab = new TabItem();
        internal Grid listGridCommandsVMS = new Grid();
        /// <summary>
        /// Read-only wrapping log; it and commandsMessageLogTextBox split the two star rows of the
        /// Commands tab equally.
        /// </summary>
        internal TextBox rawDataTextBox = new TextBox();
        internal TextBox commandsMessageLogTextBox = new TextBox();
        internal Button sendCMDBtn = new Button();
        internal TextBox sendCommandTextBox = new TextBox();

        /// <summary>
        /// Every control already exists from its field initializer, so this places them in the
        /// window (buildLayout) and attaches handlers. A field given a new control after this call
        /// keeps no handlers, and the new control must be wired again.
        /// </summary>
        private void InitializeComponent()
        {
            mainWindow = this;
            buildLayout();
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
            buttonConnectToVMS.Click += buttonConnectToVMS_Click;
            buttonDisconnect.Click += buttonDisconnect_Click;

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
            btnChangeAccountD.Click += btnChangeAccountD_Click;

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
            buttonSendToVMS.PreviewMouseLeftButtonUp += buttonSendToVMS_PreviewMouseLeftButtonUp;

            Radar_SLimit.TextChanged += Radar_widget_changes;
            Radar_OverMessage.TextChanged += Radar_widget_changes;
            Radar_ShowSpeedTime.TextChanged += Radar_widget_changes;
            Radar_ShowMessageTime.TextChanged += Radar_widget_changes;
            Radar_ShowMessageGap.TextChanged += Radar_widget_changes;
            Radar_ChangetodefaulumessageTime.TextChanged += Radar_widget_changes;
            btnRadarRtnToOV.Click += btnRtnToOV_Click;
            btnRadarSave.Click += Radar_Save_changes;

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
            // Tunnels to the FrameTime box in each frame's row, the only text input in the list.
            listBoxFrames.PreviewTextInput += TextBox_PreviewTextInput;
            buttonClearAllFrames.Click += buttonClearAllFrames_Click;
            ButtonAddFrameToMsg.Click += ButtonAddFrameToMsg_Click;

            buttonAddLayers.Click += buttonAddLayers_Click;
            buttonUpLayers.Click += buttonUpLayers_Click;
            buttonDownLayers.Click += buttonDownLayers_Click;
            buttonRemoveLayer.Click += buttonRemoveLayer_Click;
            listBoxLayers.PreviewMouseLeftButtonUp += listBoxLayers_PreviewMouseLeftButtonUp;
            listBoxLayers.SelectionChanged += listBoxLayers_SelectionChanged;
            ButtonLayersAddFrameToMsg.Click += ButtonAddFrameToMsg_Click;

            popupSymbolsWindow.LostFocus += popupSymbolsWindow_LostFocus;
            symbolsPopupGrid.MouseLeave += buttonCloseSymbols_Click;
            listboxSymbols.SelectionChanged += listboxSymbols_SelectionChanged;
            listboxSymbols.PreviewMouseWheel += listboxSymbols_PreviewMouseWheel;
            buttonAddSymbol.PreviewMouseLeftButtonDown += buttonAddSymbol_PreviewMouseLeftButtonDown;
            buttonRemoveSymbol.PreviewMouseLeftButtonDown += buttonRemoveSymbol_PreviewMouseLeftButtonDown;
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
            radioToolBtnMove.Click += radioToolBtnMove_Click;
            radioToolBtnZoom.Click += radioToolBtnZoom_Click;
            radioToolBtnRubber.Click += radioToolBtnRubber_Click;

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
            buttonMSGDownDown.Click += buttonMSGDownDown_Click;
            buttonMSGDown.Click += buttonMSGDown_Click;
            ListBoxMessage.SelectionChanged += ListBoxMessage_SelectionChanged;
            ListBoxMessage.PreviewMouseLeftButtonUp += ListBoxMessage_PreviewMouseLeftButtonUp;
            ListBoxMessage.PreviewMouseWheel += ListBoxMessage_PreviewMouseWheel;
            buttonClearMsg.Click += buttonClearMsg_Click;
            buttonRemoveMessage.Click += buttonRemoveMessage_Click;
            buttonModifyMessage.PreviewMouseLeftButtonDown += buttonModifyMessage_PreviewMouseLeftButtonDown;
            printButton.PreviewMouseLeftButtonUp += printButton_Click;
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
            ExpandMapButton.PreviewMouseLeftButtonUp += ExpandMapButton_PreviewMouseLeftButtonUp;
            ListBoxVMS.SelectionChanged += ListBoxVMS_SelectionChanged;
            ListBoxVMS.PreviewMouseLeftButtonUp += ListBoxVMS_PreviewMouseLeftButtonUp;
            addVMSButton.Click += addVMSButton_Click;
            RemoveVMSBtn.PreviewMouseLeftButtonUp += RemoveVMSBtn_PreviewMouseLeftButtonUp;
            ConnectBtn.PreviewMouseLeftButtonUp += ConnectBtn_PreviewMouseLeftButtonUp;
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
            buttonAddToVM.PreviewMouseLeftButtonUp += buttonAddToVM_PreviewMouseLeftButtonUp;

            sendCMDBtn.Click += sendCMDBtn_Click;
        }

        /// <summary>
        /// Builds the window's visual tree from the controls above, in the nesting their
        /// declaration order gives, and fills the combo boxes and item templates the handlers
        /// read. It runs before any handler is attached, so setting a selection here raises none.
        /// </summary>
        private void buildLayout()
        {
            // Starting size in device-independent units. The later star splits are fractions of
            // what is left of it, for example the editor's middle column gets 1280 - 220 - 260 =
            // 800 before window chrome.
            Width = 1280;
            Height = 800;
            // Assigning Content replaces whatever the window held before, so mainParentGrid
            // becomes the root of everything built below.
            Content = mainParentGrid;
            mainParentGrid.Children.Add(mainWindowLayout);
            mainWindowLayout.Children.Add(MainTabs);
            mainWindowLayout.Children.Add(popupMessageWindow);
            popupMessageWindow.Child = popupTextMessage;
            // InfoBrush is the system tooltip background, and the padding of 8 keeps the text off
            // the popup edge.
            popupTextMessage.Background = SystemColors.InfoBrush;
            popupTextMessage.Padding = new Thickness(8);

            // Loaded selects tab 0 (local controls) or, without Bluetooth, tab 1 (the editor).
            MainTabs.Items.Add(VMS_LocalControls);
            MainTabs.Items.Add(MessageEditorTab);
            // Tab indexes follow this order: 0 Local Control, 1 Message Editor, 2 Import, 3 VMS
            // Control, 4 Commands. Code that selects a tab by index depends on it.
            MainTabs.Items.Add(ImportTab);
            MainTabs.Items.Add(VMSControlTab);
            MainTabs.Items.Add(CommandsTab);
            VMS_LocalControls.Header = "Local Control";
            MessageEditorTab.Header = "Message Editor";
            ImportTab.Header = "Import";
            VMSControlTab.Header = "VMS Control";
            CommandsTab.Header = "Commands";

            // Local control: the device sidebar in column 0, whose width show_sidepanel and
            // hide_sidepanel set, and the device tabs in column 1.
            VMS_LocalControls.Content = localControlsMainGrid;
            // The star widths split the available width 15 to 85; at 1280 the sidebar starts near
            // 192 and the device tabs near 1088.
            layoutColumns(localControlsMainGrid, "15*,85*", roundBorder, tabDeviceControls);
            roundBorder.Child = VMS_Device_list_Grid;
            // One row: btnDevicebar_Clicked adds row 1 (120*) when it shows Logsmenu and removes
            // it when it hides it again.
            layoutGrid(VMS_Device_list_Grid, "300*", "");
            // Neither child gets a row or column, so both sit in row 0 on top of each other, and
            // visibility decides which one is seen.
            VMS_Device_list_Grid.Children.Add(SidebarOpenner);
            VMS_Device_list_Grid.Children.Add(viewDeviceList);
            layoutCell(VMS_Device_list_Grid, Logsmenu, 1, 0);
            // Hidden rather than Collapsed, so it keeps its place in the layout while invisible.
            Logsmenu.Visibility = Visibility.Hidden;
            Logsmenu.Child = txtBoxMessageLogLocalControls;
            layoutLog(txtBoxMessageLogLocalControls);
            // The sidebar starts open, as show_sidepanel leaves it.
            SidebarOpenner.Visibility = Visibility.Hidden;
            SidebarOpenner.Child = layoutText("Devices");
            // layoutRows returns the grid it filled, so the device list panel can be built inline:
            // header strip on an Auto row, list area on the star row.
            viewDeviceList.Child = layoutRows(new Grid(), "Auto,*", deviceListMenuBorder, gridDeviceList);
            deviceListMenuBorder.Child = Device_list;
            Device_list.Text = "Devices";
            // Five rows: the list on the star row, then the progress bar and three buttons on Auto
            // rows in that order.
            layoutRows(gridDeviceList, "*,Auto,Auto,Auto,Auto", listBoxBTVMS, bt_pb, btn_scanForVMS, buttonConnectToVMS, buttonDisconnect);
            bt_pb.IsIndeterminate = true;
            bt_pb.Height = 8;
            bt_pb.Visibility = Visibility.Hidden;
            layoutCaption(btn_scanForVMS, "Scan for signs");
            layoutCaption(buttonConnectToVMS, "Connect");
            layoutCaption(buttonDisconnect, "Disconnect");

            // Device tab indexes follow this order: 0 Overview, 1 VMS, 2 Radar, 3 Logs.
            tabDeviceControls.Items.Add(overViewTab);
            tabDeviceControls.Items.Add(vmsTabLocalControls);
            tabDeviceControls.Items.Add(RadarTab);
            tabDeviceControls.Items.Add(LogsTab);
            overViewTab.Header = "Overview";
            vmsTabLocalControls.Header = "VMS";
            RadarTab.Header = "Radar";
            LogsTab.Header = "Logs";
            // Enabled once a connected sign is selected.
            tabDeviceControls.IsEnabled = false;

            // The welcome text gets an Auto row and the overview the star row below it.
            overViewTab.Content = layoutRows(new Grid(), "Auto,*", panelWelcomeMsg, gridMainDeviceOverview);
            panelWelcomeMsg.Children.Add(layoutText("No sign connected."));
            gridMainDeviceOverview.Children.Add(gridDeviceOverview);
            gridDeviceOverview.Children.Add(abView);
            gridDeviceOverview.Children.Add(vmsView);
            gridDeviceOverview.Children.Add(btnChangeAccountD);
            layoutCaption(btnChangeAccountD, "Account name and password");
            abView.Child = stackPanelABView;
            stackPanelABView.Children.Add(gridABStatus);
            stackPanelABView.Children.Add(gridABControl);
            // Each arrow-board section is a header border on row 0 and its control on row 1; both
            // headers run btnDeviceMenu_Clicked.
            layoutRows(gridABStatus, "Auto,Auto", abStatusMenuBorder, abStatusControl1);
            abStatusMenuBorder.Child = layoutText("Arrow board status");
            layoutRows(gridABControl, "Auto,Auto", abControlMenuBorder, abUserControls);
            abControlMenuBorder.Child = layoutText("Arrow board control");
            vmsView.Child = gridVMSStatesControls;
            // Two Auto rows over five equal star columns, so each of the five overview buttons
            // gets a fifth of the width.
            layoutGrid(gridVMSStatesControls, "Auto,Auto", "*,*,*,*,*");
            // A column span of 5 lets the status area cover the full width above the buttons.
            layoutCell(gridVMSStatesControls, gridVMSStatesOverview, 0, 0, 5);
            layoutCell(gridVMSStatesControls, btnOVVMSpwr, 1, 0);
            layoutCell(gridVMSStatesControls, btnOVVMSUp, 1, 1);
            layoutCell(gridVMSStatesControls, btnOVVMSDown, 1, 2);
            layoutCell(gridVMSStatesControls, btnOVVMSsettings, 1, 3);
            layoutCell(gridVMSStatesControls, btnGF, 1, 4);
            layoutCaption(btnOVVMSpwr, "Power");
            layoutCaption(btnOVVMSUp, "Up");
            layoutCaption(btnOVVMSDown, "Down");
            layoutCaption(btnOVVMSsettings, "Controls");
            layoutCaption(btnGF, "Get frame");
            // The sign status starts on the overview; TabControl_SelectionChanged moves it to
            // controlStatusGrid (row 0) on the VMS tab and back.
            gridVMSStatesOverview.Children.Add(vmsStatusRootGird);
            // The span does nothing in gridVMSStatesOverview, which has no columns. In
            // controlStatusGrid it makes the status cover both "*,*" columns, and with no row set
            // it lands on row 0 above the buttons.
            Grid.SetColumnSpan(vmsStatusRootGird, 2);
            vmsStatusRootGird.Child = gridLayoutVMSImage;
            // The message image takes the star row and the status table the Auto row under it.
            layoutRows(gridLayoutVMSImage, "*,Auto", borderVMSImage, statusTableGird);
            statusTableGird.Children.Add(signStateLabel);
            // What the sign reports back (the DataContext is the selected VMSBTDevice): the image
            // of its current message and its state.
            borderVMSImage.Child = layoutImage("currentVMSMessage.MessageImage");
            // The five paths fill {0} to {4} in order. With, for example, VMS_STATUS 1,
            // BATTERY_LEVEL 12, LIGHT_SENSOR_LEVEL 40, VMS_MESSAGE_ID 3 and VMS_UP_DOWN 0, the
            // text reads "Power 1   Battery 12   Light 40   Message 3   Up/down 0".
            MultiBinding signState = new MultiBinding { StringFormat = "Power {0}   Battery {1}   Light {2}   Message {3}   Up/down {4}" };
            foreach (string statePath in new[] { "VMS_STATUS", "BATTERY_LEVEL", "LIGHT_SENSOR_LEVEL", "VMS_MESSAGE_ID", "VMS_UP_DOWN" })
                signState.Bindings.Add(new Binding(statePath));
            // StringFormat on a MultiBinding applies only to a string-typed target, so the binding
            // goes on TextBlock.Text and the TextBlock becomes the Label's content instead of
            // binding Label.Content directly.
            TextBlock signStateText = new TextBlock();
            signStateText.SetBinding(TextBlock.TextProperty, signState);
            signStateLabel.Content = signStateText;

            vmsTabLocalControls.Content = vmsControlsListsGrid;
            // Three equal columns: status and power on the left, quick text in the middle, the
            // message list on the right.
            layoutColumns(vmsControlsListsGrid, "*,*,*", controlStatusGrid, gridQTControl, localMessageListGrid);
            // The status goes on the star row 0 across both columns, and the power and overview
            // buttons share Auto row 1.
            layoutGrid(controlStatusGrid, "*,Auto", "*,*");
            layoutCell(controlStatusGrid, btnVMSpwr, 1, 0);
            layoutCell(controlStatusGrid, btnRtnToOV, 1, 1);
            layoutCaption(btnVMSpwr, "Power");
            layoutCaption(btnRtnToOV, "Overview");
            gridQTControl.Children.Add(quickTextPanel);
            // Each line is a star-width text box with an Auto-width colour combo box beside it.
            quickTextPanel.Children.Add(layoutColumns(new Grid(), "*,Auto", txtBox_line1, comboxL1Color));
            quickTextPanel.Children.Add(layoutColumns(new Grid(), "*,Auto", txtBox_line2, comboxL2Color));
            quickTextPanel.Children.Add(layoutColumns(new Grid(), "*,Auto", txtBox_line3, comboxL3Color));
            quickTextPanel.Children.Add(layoutColumns(new Grid(), "*,Auto", txtBox_line4, comboxL4Color));
            quickTextPanel.Children.Add(layoutPanel(new StackPanel { Orientation = Orientation.Horizontal }, btnAlignL, btnAlignC, btnAlignR));
            quickTextPanel.Children.Add(btn_previewTxt);
            quickTextPanel.Children.Add(btn_sendQT);
            layoutCaption(btnAlignL, "Left");
            layoutCaption(btnAlignC, "Centre");
            layoutCaption(btnAlignR, "Right");
            layoutCaption(btn_previewTxt, "Preview");
            layoutCaption(btn_sendQT, "Send");
            // buildQTFrame reads each line's colour from the selected item's Tag with
            // Color.FromName, and reads it without a null check.
            foreach (ComboBox lineColor in new[] { comboxL1Color, comboxL2Color, comboxL3Color, comboxL4Color })
            {
                // Content is what the user sees and Tag is the name that is read. Choosing "Amber"
                // yields Tag "Orange", so that line uses the named colour Orange.
                lineColor.Items.Add(new ComboBoxItem { Content = "Red", Tag = "Red" });
                lineColor.Items.Add(new ComboBoxItem { Content = "Amber", Tag = "Orange" });
                lineColor.Items.Add(new ComboBoxItem { Content = "Green", Tag = "Green" });
                lineColor.Items.Add(new ComboBoxItem { Content = "Blue", Tag = "Blue" });
                lineColor.Items.Add(new ComboBoxItem { Content = "White", Tag = "White" });
                // Index 1 selects Amber on each line at start, so the selected item the colour is
                // read from exists before the user touches the combo box.
                lineColor.SelectedIndex = 1;
            }
            // Search box on an Auto row, the message list on the star row, and a row of three
            // equal buttons underneath.
            layoutRows(localMessageListGrid, "Auto,*,Auto", textBoxSearchMsg, ListBoxControlMessage,
                layoutColumns(new Grid(), "*,*,*", btnViewList, btnEditList, buttonSendToVMS));
            layoutCaption(btnViewList, "View all");
            layoutCaption(btnEditList, "Edit");
            layoutCaption(buttonSendToVMS, "Send to sign");

            RadarTab.Content = RadarGrid;
            // Thirteen Auto rows, one per control row, and three columns: labels sized to content,
            // inputs 100 wide, and the simulated sign image in the star column.
            layoutGrid(RadarGrid, "Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto", "Auto,100,*");
            // The three toggles span the label and input columns, since they have no separate
            // label.
            layoutCell(RadarGrid, Radar_Status, 0, 0, 2);
            layoutCell(RadarGrid, Radar_ShowSpeed, 1, 0, 2);
            layoutCell(RadarGrid, Radar_log, 2, 0, 2);
            layoutCell(RadarGrid, layoutText("Speed limit"), 3, 0);
            layoutCell(RadarGrid, Radar_SLimit, 3, 1);
            layoutCell(RadarGrid, layoutText("Over-speed message"), 4, 0);
            layoutCell(RadarGrid, Radar_OverMessage, 4, 1);
            layoutCell(RadarGrid, layoutText("Show speed time"), 5, 0);
            layoutCell(RadarGrid, Radar_ShowSpeedTime, 5, 1);
            layoutCell(RadarGrid, layoutText("Show message time"), 6, 0);
            layoutCell(RadarGrid, Radar_ShowMessageTime, 6, 1);
            layoutCell(RadarGrid, layoutText("Speed gap"), 7, 0);
            layoutCell(RadarGrid, Radar_ShowMessageGap, 7, 1);
            layoutCell(RadarGrid, layoutText("Default message time"), 8, 0);
            layoutCell(RadarGrid, Radar_ChangetodefaulumessageTime, 8, 1);
            layoutCell(RadarGrid, Radar_ShowOSM, 9, 0, 2);
            layoutCell(RadarGrid, layoutText("Speed"), 10, 0);
            layoutCell(RadarGrid, radarspeed, 10, 1);
            layoutCell(RadarGrid, layoutText("Direction"), 11, 0);
            layoutCell(RadarGrid, Direction, 11, 1);
            layoutCell(RadarGrid, btnRadarRtnToOV, 12, 0);
            layoutCell(RadarGrid, btnRadarSave, 12, 1);
            // The arguments after the column are columnSpan then rowSpan, so this is one column
            // wide and all 13 rows tall, from row 0 in column 2.
            layoutCell(RadarGrid, gridLayoutRadarVMSImage, 0, 2, 1, 13);
            gridLayoutRadarVMSImage.Children.Add(borderRadarVMSImage);
            layoutCaption(Radar_Status, "Radar on");
            layoutCaption(Radar_ShowSpeed, "Show speed");
            layoutCaption(Radar_log, "Log");
            layoutCaption(Radar_ShowOSM, "Show over-speed message");
            layoutCaption(btnRadarRtnToOV, "Overview");
            layoutCaption(btnRadarSave, "Save");
            // The radar settings the sign reported; Save sends what the boxes hold then. The speed,
            // the direction and the simulated display follow the status replies.
            Radar_SLimit.SetBinding(TextBox.TextProperty, new Binding("Radar_SLimit") { Mode = BindingMode.OneWay });
            Radar_OverMessage.SetBinding(TextBox.TextProperty, new Binding("Radar_OverMessage") { Mode = BindingMode.OneWay });
            Radar_ShowSpeedTime.SetBinding(TextBox.TextProperty, new Binding("Radar_ShowSpeedTime") { Mode = BindingMode.OneWay });
            // Binding paths are the source property names and differ from the text box names
            // (Radar_ShowmessageTime, Radar_speed_gap). A wrong path fails silently and leaves the
            // box empty.
            Radar_ShowMessageTime.SetBinding(TextBox.TextProperty, new Binding("Radar_ShowmessageTime") { Mode = BindingMode.OneWay });
            Radar_ShowMessageGap.SetBinding(TextBox.TextProperty, new Binding("Radar_speed_gap") { Mode = BindingMode.OneWay });
            Radar_ChangetodefaulumessageTime.SetBinding(TextBox.TextProperty, new Binding("Radar_Changeto_defaulu_messageTime") { Mode = BindingMode.OneWay });
            Radar_ShowOSM.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Radar_ShowOSMessage") { Mode = BindingMode.OneWay });
            radarspeed.SetBinding(TextBlock.TextProperty, new Binding("Radar_Speed"));
            Direction.SetBinding(TextBlock.TextProperty, new Binding("Vehicle_Derection"));
            // Bound to the same path as borderVMSImage, so both show the same message image when
            // they share a DataContext.
            borderRadarVMSImage.Child = layoutImage("currentVMSMessage.MessageImage");

            LogsTab.Content = LogsTabGrid;
            // Controls on the Auto row 0 across columns sized Auto, 80, Auto, Auto, Auto; the log
            // on the star row 1 spans all six columns.
            layoutGrid(LogsTabGrid, "Auto,*", "Auto,80,Auto,Auto,Auto,*");
            layoutCell(LogsTabGrid, layoutText("Records"), 0, 0);
            layoutCell(LogsTabGrid, reportcountreq, 0, 1);
            layoutCell(LogsTabGrid, btnGENreport, 0, 2);
            layoutCell(LogsTabGrid, btnClearreport, 0, 3);
            layoutCell(LogsTabGrid, btnGENgraph, 0, 4);
            layoutCell(LogsTabGrid, Logreportblock, 1, 0, 6);
            layoutCaption(btnGENreport, "Read records");
            layoutCaption(btnClearreport, "Clear");
            layoutCaption(btnGENgraph, "Plot");
            layoutLog(Logreportblock);
            Logreportblock.SetBinding(TextBox.TextProperty, new Binding("Radar_LOG_decoded_data") { Mode = BindingMode.OneWay });

            // Message editor: frames and layers, the drawing panel, the message list.
            MessageEditorTab.Content = mainLayout;
            // Fixed 220 for frames and layers, fixed 260 for the message list, and the drawing
            // area takes the rest.
            layoutColumns(mainLayout, "220,*,260", framesSection, ledMatrixGridContainer, stack_msgListEditor);
            framesSection.Child = framesTabControl;
            framesTabControl.Items.Add(TabItemFrames);
            framesTabControl.Items.Add(layersTabItem);
            TabItemFrames.Header = "Frames";
            layersTabItem.Header = "Layers";
            layersTabItem.IsEnabled = false; // listBoxFrames_SelectionChanged enables it while frames exist
            // Frame buttons wrap in an Auto row, the list takes the star row, and Clear all and
            // Save as message stack in the last Auto row.
            TabItemFrames.Content = layoutRows(new Grid(), "Auto,*,Auto",
                layoutPanel(new WrapPanel(), buttonAddFrame, buttonRemoveFrame, buttonFramesUp, buttonFramesDown, buttonFramesDuplicate),
                listBoxFrames,
                layoutPanel(new StackPanel(), buttonClearAllFrames, ButtonAddFrameToMsg));
            layoutCaption(buttonAddFrame, "Add");
            layoutCaption(buttonRemoveFrame, "Remove");
            layoutCaption(buttonFramesUp, "Up");
            layoutCaption(buttonFramesDown, "Down");
            layoutCaption(buttonFramesDuplicate, "Duplicate");
            layoutCaption(buttonClearAllFrames, "Clear all");
            layoutCaption(ButtonAddFrameToMsg, "Save as message");
            // Same three-row shape as the Frames tab, with a single save button on the last row.
            layersTabItem.Content = layoutRows(new Grid(), "Auto,*,Auto",
                layoutPanel(new WrapPanel(), buttonAddLayers, buttonUpLayers, buttonDownLayers, buttonRemoveLayer),
                listBoxLayers,
                ButtonLayersAddFrameToMsg);
            layoutCaption(buttonAddLayers, "Add");
            layoutCaption(buttonUpLayers, "Up");
            layoutCaption(buttonDownLayers, "Down");
            layoutCaption(buttonRemoveLayer, "Remove");
            layoutCaption(ButtonLayersAddFrameToMsg, "Save as message");

            ledMatrixGridContainer.Children.Add(DrawingPanel);
            // Six rows: colours and steps, text options, tools, the star drawing row, the action
            // buttons and the tips line.
            layoutGrid(DrawingPanel, "Auto,Auto,Auto,*,Auto,Auto", "");
            // The navigation grid is the last item of the colour WrapPanel, so at narrow widths it
            // wraps below the colours.
            layoutCell(DrawingPanel, layoutPanel(new WrapPanel(), buttonCurrentColor, buttonRedColor, buttonAmberColor, buttonGreenColor,
                buttonBlackColor, buttonBlueColor, buttonWhiteColor, layoutText("Step"), comboboxShiftSteps, navigationButtonsGrid), 0, 0);
            layoutCell(DrawingPanel, EditTextSection, 1, 0);
            layoutCell(DrawingPanel, gridDrawTools, 2, 0);
            // LoadingIcon, Imagedisplay and the symbols popup all share row 3; only the first two
            // take part in layout there.
            layoutCell(DrawingPanel, LoadingIcon, 3, 0);
            layoutCell(DrawingPanel, Imagedisplay, 3, 0);
            layoutCell(DrawingPanel, popupSymbolsWindow, 3, 0);
            layoutCell(DrawingPanel, layoutPanel(new WrapPanel(), gridCoordinateLabel, btnRtnToVMSControl, comboInvOldColr, btn_invertColor,
                comboInvNewColr, saveToSymbol, openImage, undoBtn, redoBtn), 4, 0);
            layoutCell(DrawingPanel, drawingTipsLabel, 5, 0);
            popupSymbolsWindow.Child = symbolsPopupGrid;
            // The popup shows its content over the window, so the grid gets the window background
            // to keep the symbol list readable over the matrix.
            symbolsPopupGrid.Background = SystemColors.WindowBrush;
            layoutRows(symbolsPopupGrid, "*,Auto", listboxSymbols,
                layoutPanel(new WrapPanel(), buttonAddSymbol, buttonRemoveSymbol, buttonCloseSymbols));
            layoutCaption(buttonAddSymbol, "Insert");
            layoutCaption(buttonRemoveSymbol, "Delete");
            layoutCaption(buttonCloseSymbols, "Close");
            // The colour handlers cast Background to SolidColorBrush and draw with its colour, so
            // these are the colours the sign encoders know (the palette green is ff25d325).
            buttonCurrentColor.Background = Brushes.Red;
            layoutCaption(buttonCurrentColor, "Colour");
            layoutColor(buttonRedColor, Brushes.Red);
            layoutColor(buttonAmberColor, Brushes.Orange);
            layoutColor(buttonGreenColor, new SolidColorBrush(Color.FromRgb(0x25, 0xD3, 0x25)));
            layoutColor(buttonBlackColor, Brushes.Black);
            layoutColor(buttonBlueColor, Brushes.Blue);
            layoutColor(buttonWhiteColor, Brushes.White);
            // The arrows move a layer by SelectedIndex + 1 pixels.
            for (int step = 1; step <= 10; step++)
                comboboxShiftSteps.Items.Add(step);
            // Index 0 selects step 1 at start, so the arrows move one pixel until another step is
            // chosen.
            comboboxShiftSteps.SelectedIndex = 0;
            // A 3 by 3 grid laid out as a cross: up at (0,1), left (1,0), centre (1,1), right
            // (1,2), down (2,1); the corners stay empty.
            layoutGrid(navigationButtonsGrid, "Auto,Auto,Auto", "Auto,Auto,Auto");
            layoutCell(navigationButtonsGrid, buttonUp, 0, 1);
            layoutCell(navigationButtonsGrid, buttonCenter, 1, 1);
            layoutCell(navigationButtonsGrid, buttonDown, 2, 1);
            layoutCell(navigationButtonsGrid, buttonLeft, 1, 0);
            layoutCell(navigationButtonsGrid, buttonRight, 1, 2);
            layoutCaption(buttonUp, "Up");
            layoutCaption(buttonCenter, "Centre");
            layoutCaption(buttonDown, "Down");
            layoutCaption(buttonLeft, "Left");
            layoutCaption(buttonRight, "Right");
            // Shown by the text tool only.
            EditTextSection.Visibility = Visibility.Collapsed;
            EditTextSection.Child = layoutPanel(new WrapPanel(), checkBoxBoldText, checkBoxItalicText, checkBoxULText, buttonAddText,
                textBox, comboBoxFontFam, comboBoxFontSize, buttonSymbols);
            layoutCaption(checkBoxBoldText, "Bold");
            layoutCaption(checkBoxItalicText, "Italic");
            layoutCaption(checkBoxULText, "Underline");
            layoutCaption(buttonAddText, "Add text");
            layoutCaption(buttonSymbols, "Symbols");
            textBox.Width = 200;
            comboBoxFontFam.Width = 160;
            comboBoxFontSize.Width = 50;
            // Loaded adds the size, hour and minute lists to the window's resources after
            // InitializeComponent, so these combo boxes take them by resource reference.
            comboBoxFontSize.SetResourceReference(ItemsControl.ItemsSourceProperty, "SizesResKey");
            // Eleven Auto columns, so each tool's column index is its position in the list: Text 0
            // through Rubber 10.
            layoutColumns(gridDrawTools, "Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto", radioToolBtnText, radioToolBtnLine,
                radioToolBtnCircle, radioToolBtnRect, radioToolBtnPen, radioToolBtnEllipse, radioToolBtnFillCircle, radioToolBtnFillRect,
                radioToolBtnMove, radioToolBtnZoom, radioToolBtnRubber);
            layoutCaption(radioToolBtnText, "Text");
            layoutCaption(radioToolBtnLine, "Line");
            layoutCaption(radioToolBtnCircle, "Circle");
            layoutCaption(radioToolBtnRect, "Rectangle");
            layoutCaption(radioToolBtnPen, "Pen");
            layoutCaption(radioToolBtnEllipse, "Ellipse");
            layoutCaption(radioToolBtnFillCircle, "Filled circle");
            layoutCaption(radioToolBtnFillRect, "Filled rectangle");
            layoutCaption(radioToolBtnMove, "Move");
            layoutCaption(radioToolBtnZoom, "Zoom");
            layoutCaption(radioToolBtnRubber, "Rubber");
            // Shown while openImage loads a picture, in place of the matrix.
            LoadingIcon.Visibility = Visibility.Collapsed;
            LoadingIcon.Child = layoutText("Loading image...");
            // Imagedisplay holds the host only; the Windows Forms matrix goes into the host later,
            // in InitializeComponent.
            Imagedisplay.Child = ledMatrixcontrolHost;
            layoutCaption(btnRtnToVMSControl, "Back to sign control");
            layoutCaption(btn_invertColor, "Replace with");
            layoutCaption(saveToSymbol, "Save as symbol");
            layoutCaption(openImage, "Open image");
            layoutCaption(undoBtn, "Undo");
            layoutCaption(redoBtn, "Redo");
            // invertColorBtnClickAsync reads the indexes in this order.
            foreach (ComboBox invertColor in new[] { comboInvOldColr, comboInvNewColr })
            {
                // Both lists index 0 Red, 1 Amber, 2 Green, 3 White, 4 Blue, 5 Black. That differs
                // from the palette buttons, where the fourth is black: index 3 here means White.
                foreach (string colorName in new[] { "Red", "Amber", "Green", "White", "Blue", "Black" })
                    invertColor.Items.Add(colorName);
            }

            stack_msgListEditor.Children.Add(mainMessagesGrid);
            // Four ordering buttons on top, the message list on the star row, then the workspace
            // path and the file buttons on Auto rows.
            layoutRows(mainMessagesGrid, "Auto,*,Auto,Auto",
                layoutColumns(new Grid(), "*,*,*,*", buttonMSGUp, buttonMSGUpUp, buttonMSGDownDown, buttonMSGDown),
                ListBoxMessage,
                workSpaceLocation,
                layoutPanel(new WrapPanel(), buttonClearMsg, buttonRemoveMessage, buttonModifyMessage, printButton, locateWorkSpace, saveFile,
                    saveMessage, loadFile));
            layoutCaption(buttonMSGUp, "Up");
            layoutCaption(buttonMSGUpUp, "Top");
            layoutCaption(buttonMSGDownDown, "Bottom");
            layoutCaption(buttonMSGDown, "Down");
            workSpaceLocation.IsReadOnly = true;
            layoutCaption(buttonClearMsg, "Clear all");
            layoutCaption(buttonRemoveMessage, "Remove");
            layoutCaption(buttonModifyMessage, "Edit");
            layoutCaption(printButton, "Print");
            layoutCaption(locateWorkSpace, "Sign size");
            layoutCaption(saveFile, "Save");
            layoutCaption(saveMessage, "Export");
            layoutCaption(loadFile, "Open");

            // A header strip on the Auto row, which runs btnDeviceMenu_Clicked like the other menu
            // borders, over the import grid on the star row.
            ImportTab.Content = layoutRows(new Grid(), "Auto,*", importMenuBorder, importGrid);
            importMenuBorder.Child = layoutText("Import messages from exported sign files");
            // Path and Open folder on row 0, the file list and its popup across both columns on
            // the star row, the four action buttons on row 2.
            layoutGrid(importGrid, "Auto,*,Auto", "*,Auto");
            layoutCell(importGrid, ListBoxImportFiles, 1, 0, 2);
            layoutCell(importGrid, popupMessageImportWindow, 1, 0, 2);
            popupMessageImportWindow.Child = popupTextImportMessage;
            popupTextImportMessage.Background = SystemColors.InfoBrush;
            popupTextImportMessage.Padding = new Thickness(8);
            layoutCell(importGrid, importPath, 0, 0);
            layoutCell(importGrid, LoacateBtn, 0, 1);
            layoutCell(importGrid, layoutPanel(new WrapPanel(), SelectBtn, DeselectBtn, RemoveAllBtn, AddToLsitBtn), 2, 0, 2);
            layoutCaption(LoacateBtn, "Open folder");
            layoutCaption(SelectBtn, "Select all");
            layoutCaption(DeselectBtn, "Deselect all");
            layoutCaption(RemoveAllBtn, "Remove all");
            layoutCaption(AddToLsitBtn, "Add to message list");

            // VMS control (network signs).
            VMSControlTab.Content = mainVMSControlGrid;
            // Four equal columns: sign list and map, selected sign status, controls, and the
            // message list; at 1280 each starts near 320.
            layoutColumns(mainVMSControlGrid, "*,*,*,*", VMSListGridControl, VMSControlsSubGridLayout, VMSControllerGrid, messageListGrid);
            // Three star rows share the leftover height equally, so the map, the sign list and the
            // log box each get a third after the four Auto rows.
            layoutRows(VMSListGridControl, "*,*,Auto,Auto,Auto,Auto,*", mapParentGrid, ListBoxVMS,
                layoutColumns(new Grid(), "60,*", layoutText("IMEI"), IMEIStringTextBox),
                layoutColumns(new Grid(), "60,*", layoutText("IP:port"), IPEndPointTextBox),
                layoutColumns(new Grid(), "60,*", layoutText("Password"), passwordTextBox),
                layoutColumns(new Grid(), "*,*,*", addVMSButton, RemoveVMSBtn, ConnectBtn), messageLogBox);
            mapParentGrid.Children.Add(mapGird);
            // The margin keeps 5 above and below the map inside its star row.
            mapGird.Margin = new Thickness(0, 5, 0, 5);
            mapGird.Children.Add(myMap);
            mapGird.Children.Add(ExpandMapButton);
            // ExpandMapButton_PreviewMouseLeftButtonUp toggles on this caption.
            layoutCaption(ExpandMapButton, "Expand Map");
            ExpandMapButton.HorizontalAlignment = HorizontalAlignment.Right;
            ExpandMapButton.VerticalAlignment = VerticalAlignment.Top;
            // No item template, so each entry is the text of its VMS_ID only.
            ListBoxVMS.DisplayMemberPath = "VMS_ID";
            layoutCaption(addVMSButton, "Add VMS");
            layoutCaption(RemoveVMSBtn, "Remove VMS");
            layoutCaption(ConnectBtn, "Connect");
            // Connect or Disconnect, as the selected sign's connection gives.
            ConnectBtn.SetBinding(ContentControl.ContentProperty, new Binding("SelectedItem.CONNECT_BUTTON_CONTENT") { Source = ListBoxVMS, FallbackValue = "Connect" });
            layoutLog(messageLogBox);
            // One cell: the title on top and the status 30 below it, where the expanded map
            // (Margin 0,30,0,20) goes over it.
            VMSControlsSubGridLayout.Children.Add(titleCurrentVMS);
            VMSControlsSubGridLayout.Children.Add(statusLayoutRoot);
            titleCurrentVMS.Text = "Selected VMS";
            titleCurrentVMS.VerticalAlignment = VerticalAlignment.Top;
            statusLayoutRoot.Margin = new Thickness(0, 30, 0, 0);
            // Rows: message image (Auto), the sign's messages (star), the status labels (Auto),
            // the Schedules toggle (Auto) and the schedule list (star).
            layoutRows(statusLayoutRoot, "Auto,*,Auto,Auto,*", selectedVMSImageLayout, ListBoxVMSMessages,
                layoutPanel(new WrapPanel(), vmsIDLabel, labelCurrentVMSID, labelCurrentConnectionStatus, labelCurrentIP, labelCurrentLocation,
                    labelCurrentVMSStatus, labelCurrentMessageID, labelCurrentVMSBatLvl, labelCurrentVMSLightLvl, labelRemoteTime,
                    labelNumberOfSchedules),
                showSchedulesBtn, listBoxSchedule);
            layoutCaption(showSchedulesBtn, "Schedules");
            // The status of the selected sign (statusLayoutRoot's DataContext), as its replies
            // update it; the image shows the message it displays (selectedVMSImageLayout's).
            vmsIDLabel.Content = "VMS ID:";
            // This SetBinding overload builds a Binding from the path string, which resolves
            // against the DataContext the label inherits.
            labelCurrentVMSID.SetBinding(ContentControl.ContentProperty, "VMS_ID");
            labelCurrentConnectionStatus.SetBinding(ContentControl.ContentProperty, "CONNECTION_STATUS");
            labelCurrentIP.SetBinding(ContentControl.ContentProperty, "IP_ADDRESS");
            // labelCurrentLocation is a TextBlock, so it binds Text; the other status fields are
            // Labels and bind Content.
            labelCurrentLocation.SetBinding(TextBlock.TextProperty, "CURRENT_LOCATION");
            labelCurrentVMSStatus.SetBinding(ContentControl.ContentProperty, "VMS_STATUS");
            labelCurrentMessageID.SetBinding(ContentControl.ContentProperty, "VMS_MESSAGE_ID");
            labelCurrentVMSBatLvl.SetBinding(ContentControl.ContentProperty, "BATTERY_LEVEL");
            labelCurrentVMSLightLvl.SetBinding(ContentControl.ContentProperty, "LIGHT_SENSOR_LEVEL");
            labelRemoteTime.SetBinding(ContentControl.ContentProperty, "REMOTE_TIME");
            labelNumberOfSchedules.SetBinding(ContentControl.ContentProperty, "NUMBEROFSCHEDULES");
            selectedVMSImageLayout.Children.Add(layoutImage("MessageImage"));
            // Seven Auto rows in the order given: title, on and off, scheduling, set message,
            // remove message, schedule type, schedule block.
            layoutRows(VMSControllerGrid, "Auto,Auto,Auto,Auto,Auto,Auto,Auto", controlsTitle,
                layoutColumns(new Grid(), "*,*", VMSOnBtn, VMSOffBtn),
                schedulingChkBox,
                layoutColumns(new Grid(), "*,Auto", comboxBoxSelectMessage, setBtn),
                layoutColumns(new Grid(), "Auto,*", rmvMessageLabel, comboxBoxRemoveMessage),
                scheduleTypeCmbox,
                scheduleLayout);
            controlsTitle.Text = "Controls";
            layoutCaption(VMSOnBtn, "VMS on");
            layoutCaption(VMSOffBtn, "VMS off");
            layoutCaption(schedulingChkBox, "Scheduling");
            layoutCaption(setBtn, "Set message");
            rmvMessageLabel.Text = "Remove message";
            // Type 0 sends no weekday and disables the weekday boxes; the other type sends the
            // ticked days.
            scheduleTypeCmbox.Items.Add("Every day");
            scheduleTypeCmbox.Items.Add("Selected days");
            // scheduleTypeCmbox_SelectionChanged enables the schedule once a type is chosen.
            scheduleLayout.IsEnabled = false;
            scheduleLayout.Children.Add(weekDayTickBoxLayout);
            weekDayTickBoxLayout.Orientation = Orientation.Horizontal;
            // The return value is not needed here, since the panel was already added to
            // scheduleLayout.
            layoutPanel(weekDayTickBoxLayout, checkBoxMon, checkBoxTue, checkBoxWed, checkBoxThu, checkBoxFri, checkBoxSat, checkBoxSun);
            layoutCaption(checkBoxMon, "Mon");
            layoutCaption(checkBoxTue, "Tue");
            layoutCaption(checkBoxWed, "Wed");
            layoutCaption(checkBoxThu, "Thu");
            layoutCaption(checkBoxFri, "Fri");
            layoutCaption(checkBoxSat, "Sat");
            layoutCaption(checkBoxSun, "Sun");
            // Start date, then on time, in one wrapping row; the end row below uses the same order
            // with the off time.
            scheduleLayout.Children.Add(layoutPanel(new WrapPanel(), sdLabel, sDateTxtbox, sMonthTxtbox, sYeaTxtox, onHourCB, onMinCB));
            scheduleLayout.Children.Add(layoutPanel(new WrapPanel(), layoutText("End (d m y, h m)"), eDateTxtbox, eMonthTxtbox, eYeaTxtox,
                offHourCB, offMinCB));
            scheduleLayout.Children.Add(layoutColumns(new Grid(), "Auto,*", layoutText("Message"), displayMsgNumberScheduleCmbox));
            scheduleLayout.Children.Add(layoutColumns(new Grid(), "Auto,*", layoutText("Slot"), slotNumberScheduleCmbox));
            scheduleLayout.Children.Add(addScheduleBtn);
            sdLabel.Text = "Start (d m y, h m)";
            sdLabel.VerticalAlignment = VerticalAlignment.Center;
            foreach (TextBox dateBox in new[] { sDateTxtbox, sMonthTxtbox, eDateTxtbox, eMonthTxtbox })
                dateBox.Width = 30;
            sYeaTxtox.Width = 50;
            eYeaTxtox.Width = 50;
            // On and off combo boxes share the same hour and minute resources, so both offer
            // identical lists once the resources exist.
            onHourCB.SetResourceReference(ItemsControl.ItemsSourceProperty, "HoursResKey");
            offHourCB.SetResourceReference(ItemsControl.ItemsSourceProperty, "HoursResKey");
            onMinCB.SetResourceReference(ItemsControl.ItemsSourceProperty, "MinutesResKey");
            offMinCB.SetResourceReference(ItemsControl.ItemsSourceProperty, "MinutesResKey");
            layoutCaption(addScheduleBtn, "Add schedule");
            // Title and empty-list text on Auto rows around the star message list, with Add to VMS
            // last.
            layoutRows(messageListGrid, "Auto,*,Auto,Auto", messageListTitle, controlListBoxMessage, messageListEmptyTB, buttonAddToVM);
            messageListTitle.Text = "Messages";
            layoutCaption(buttonAddToVM, "Add to VMS");

            CommandsTab.Content = listGridCommandsVMS;
            // Two equal star rows for the raw data and the log, each spanning both columns, and an
            // Auto last row with the command box in the star column and Send beside it.
            layoutGrid(listGridCommandsVMS, "*,*,Auto", "*,Auto");
            layoutCell(listGridCommandsVMS, rawDataTextBox, 0, 0, 2);
            layoutCell(listGridCommandsVMS, commandsMessageLogTextBox, 1, 0, 2);
            layoutCell(listGridCommandsVMS, sendCMDBtn, 2, 1);
            layoutCell(listGridCommandsVMS, sendCommandTextBox, 2, 0);
            layoutCaption(sendCMDBtn, "Send");
            layoutLog(rawDataTextBox);
            layoutLog(commandsMessageLogTextBox);

            // Item templates: each item's image and its ids and text.
            // A frame's display time in 100 ms ticks, which the preview and the export read;
            // listBoxFrames filters its text input to digits.
            FrameworkElementFactory frameRow = layoutItemRow("FrameImage", "FrameID");
            FrameworkElementFactory frameTime = new FrameworkElementFactory(typeof(TextBox));
            // PropertyChanged writes FrameTime on every keystroke instead of TextBox's default of
            // losing focus, so a frame's time is current even if focus never leaves the box.
            frameTime.SetBinding(TextBox.TextProperty, new Binding("FrameTime") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // Width takes a double, so the literal is 40.0; an int value would not be accepted for
            // a double property.
            frameTime.SetValue(FrameworkElement.WidthProperty, 40.0);
            frameTime.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            frameRow.AppendChild(frameTime);
            // A DataTemplate is a factory, so each frame row gets its own image, text and time box
            // built from it.
            listBoxFrames.ItemTemplate = new DataTemplate { VisualTree = frameRow };
            // CheckBox_Click shows or hides the items of the layer in the check box's row.
            FrameworkElementFactory layerRow = layoutItemRow("LayerImage", "LayerID");
            FrameworkElementFactory layerVisible = new FrameworkElementFactory(typeof(CheckBox));
            layerVisible.SetBinding(ToggleButton.IsCheckedProperty, new Binding("isVisible"));
            layerVisible.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // CheckBox derives from ButtonBase, so Click is routed to this handler on each
            // generated check box. IsChecked binds two-way by default and the toggle happens
            // before Click is raised.
            layerVisible.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CheckBox_Click));
            layerRow.AppendChild(layerVisible);
            listBoxLayers.ItemTemplate = new DataTemplate { VisualTree = layerRow };
            // One template instance is shared by four list boxes; each still builds its own
            // elements from it.
            DataTemplate messageTemplate = new DataTemplate { VisualTree = layoutItemRow("MessageImage", "MessageID", "Description") };
            ListBoxMessage.ItemTemplate = messageTemplate;
            ListBoxControlMessage.ItemTemplate = messageTemplate;
            controlListBoxMessage.ItemTemplate = messageTemplate;
            ListBoxVMSMessages.ItemTemplate = messageTemplate;
            // AddToLsitBtn_Click imports the messages whose ISCHECKED is set.
            FrameworkElementFactory importRow = layoutItemRow("MessageImage", "MessageID", "Description");
            FrameworkElementFactory importCheck = new FrameworkElementFactory(typeof(CheckBox));
            // IsChecked binds two-way by default, so ticking a row writes ISCHECKED on that item
            // without extra code.
            importCheck.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ISCHECKED"));
            importCheck.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            importRow.AppendChild(importCheck);
            ListBoxImportFiles.ItemTemplate = new DataTemplate { VisualTree = importRow };
            // No text paths, so each symbol row is just its scaled image.
            listboxSymbols.ItemTemplate = new DataTemplate { VisualTree = layoutItemRow("BitmapImage") };
        }

        /// <summary>
        /// The row of an item template: the item's image, then a text for each path. Inputs can
        /// be appended to the returned factory with AppendChild.
        /// </summary>
        private static FrameworkElementFactory layoutItemRow(string imagePath, params string[] textPaths)
        {
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel));
            // Horizontal, so the image comes first and each text follows to its right.
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(imagePath));
            // Only the width is fixed. With the default Uniform stretch the height follows the
            // bitmap's aspect, so a bitmap twice as wide as tall shows at 120 by 60.
            image.SetValue(FrameworkElement.WidthProperty, 120.0);
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            // The LED images are one pixel per LED, so they are scaled up without smoothing.
            image.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
            row.AppendChild(image);
            // With no text paths the loop adds nothing and the row holds only the image.
            foreach (string textPath in textPaths)
            {
                FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(textPath));
                text.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0));
                text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                row.AppendChild(text);
            }
            return row;
        }

        /// <summary>
        /// An image of the path in the DataContext, scaled up without smoothing like the item
        /// images.
        /// </summary>
        private static System.Windows.Controls.Image layoutImage(string imagePath)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            // No size is set, so the image fills what its container gives it while keeping its
            // aspect under the default Uniform stretch.
            image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(imagePath));
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
            return image;
        }

        /// <summary>
        /// Gives a grid its rows and columns, written as in XAML ("Auto,*,2*"; empty for none).
        /// </summary>
        private static void layoutGrid(Grid grid, string heights, string widths)
        {
            // The converter parses each entry as XAML does: "Auto,*,2*" gives Auto, one star and
            // two stars; "100" gives 100 pixels. A malformed entry throws.
            GridLengthConverter converter = new GridLengthConverter();
            // RemoveEmptyEntries makes "" add no definitions. Definitions are appended, so calling
            // this twice on one grid doubles its rows or columns.
            foreach (string height in heights.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)converter.ConvertFromInvariantString(height) });
            foreach (string width in widths.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)converter.ConvertFromInvariantString(width) });
        }

        /// <summary>
        /// Adds a child to a grid cell.
        /// </summary>
        private static void layoutCell(Grid grid, UIElement child, int row, int column, int columnSpan = 1, int rowSpan = 1)
        {
            // Row, column and both spans are set on every call, so a child moved here from another
            // grid never keeps spans from its previous place.
            Grid.SetRow(child, row);
            Grid.SetColumn(child, column);
            Grid.SetColumnSpan(child, columnSpan);
            Grid.SetRowSpan(child, rowSpan);
            // A UIElement can have only one parent, so adding a child that already sits in another
            // panel throws; it has to be removed from the old parent first.
            grid.Children.Add(child);
        }

        /// <summary>
        /// Gives the grid the rows and puts the children in them, one each from row 0.
        /// </summary>
        private static Grid layoutRows(Grid grid, string heights, params UIElement[] children)
        {
            layoutGrid(grid, heights, "");
            // Child i goes to row i. With more children than heights, the extras clamp to the last
            // row and overlap it; "Auto,*" with three children puts the third on row 1.
            for (int i = 0; i < children.Length; i++)
                layoutCell(grid, children[i], i, 0);
            return grid;
        }

        /// <summary>
        /// Gives the grid the columns and puts the children in them, one each from column 0.
        /// </summary>
        private static Grid layoutColumns(Grid grid, string widths, params UIElement[] children)
        {
            layoutGrid(grid, "", widths);
            // Same rule by column: child i to column i, extras clamp to the last column.
            for (int i = 0; i < children.Length; i++)
                layoutCell(grid, children[i], 0, i);
            return grid;
        }

        /// <summary>
        /// Adds the children to the panel in order.
        /// </summary>
        private static Panel layoutPanel(Panel panel, params UIElement[] children)
        {
            // The order added is the order shown in the panel.
            foreach (UIElement child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// An unnamed caption.
        /// </summary>
        private static TextBlock layoutText(string text)
        {
            // Returns a new TextBlock on every call, because one element cannot be placed in two
            // parents.
            return new TextBlock { Text = text, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// Sets a control's caption, with a small margin so neighbouring controls stay apart.
        /// </summary>
        private static void layoutCaption(ContentControl control, object caption)
        {
            // Takes any object, so a caption can be an element as well as text; a binding set
            // later on Content replaces it.
            control.Content = caption;
            // Overwrites any Margin set before, so a margin of its own must be set after this
            // call.
            control.Margin = new Thickness(2);
        }

        /// <summary>
        /// A palette button: its Background is the colour it draws with.
        /// </summary>
        private static void layoutColor(Button button, Brush color)
        {
            button.Background = color;
            // A fixed 24 by 24 square, so the Background colour is the whole visible face.
            button.Width = 24;
            button.Height = 24;
            button.Margin = new Thickness(2);
        }

        /// <summary>
        /// A read-only log box that scrolls to the lines appended to it.
        /// </summary>
        private static void layoutLog(TextBox box)
        {
            // Read-only still lets the user select and copy the text; wrapping with an Auto scroll
            // bar shows the bar only when the text outgrows the box.
            box.IsReadOnly = true;
            box.TextWrapping = TextWrapping.Wrap;
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
