/*
 * Partial class with the main window's editor side. It runs startup setup: matrix size, tabs shown
 * per Software_Type, workspace and symbol folders, and bound list resources. It loads saved setup
 * and workspace files through BinaryFormatter on a background task and hands results to the UI
 * thread. It also manages the symbol library, the LED matrix drawing tools and text rendering, and
 * shows timed popups. The handlers share MyFrames, MyMessages, curLayer and _curItemId: each
 * finished stroke opens a fresh empty item on curLayer, and item updates rebuild the selected
 * frame's cached images. mainWindow_Loaded sizes the grid and creates the symbol folder before any
 * file is loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using InTheHand.Net;
using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using Microsoft.Win32;
using ScottPlot.Colormaps;
using VMSNetworkClassLib;
using VMSNetworkClassLib.VMSBluetooth;
using DrawingPoint = System.Drawing.Point;


namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes each client log line to both the main log box and the commands tab log, scrolling
        /// each to the end so the newest line stays visible.
        /// </summary>
        private void VMSClient_OnClientNewLogMessage(string message)
        {
            messageLogBox.AppendText(message + "\n");
            messageLogBox.ScrollToEnd();
            commandsMessageLogTextBox.AppendText(message + "\n");
            commandsMessageLogTextBox.ScrollToEnd();
        }

        private void VMSServer_OnClientIdentified(TcpClient VMSClient, string VMS_ID)
        {
        }

        private void VMSServer_OnNewLogMessage(string message)
        {
        }

        public double CmToPx(double cm)
        {
            // Fixed scale factor; for example 2 cm gives 2 × 37.795… ≈ 75.59 px, and PxToCm below
            // divides by the same factor, so the two round-trip.
            return cm * 37.7952755905512;
        }
        public double PxToCm(double px)
        {
            return px / 37.7952755905512;
        }

        private async void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            soundBeep = new SoundPlayer(VMSStudio.Properties.Resources.beep07);
            soundBeep.Load();
            // The grid must have its row and column counts before frames, items or the last file
            // are loaded into it further down.
            initialiseReso(pixelRow, pixelCol);
            MainTabs.SelectedIndex = 0;
            // SD_only opens on the second tab and hides and disables the control tab, the commands
            // tab and the local controls. BT_localControl below hides only the first two and keeps
            // local controls.
            if (Software_Type == softType.SD_only)
            {
                MainTabs.SelectedIndex = 1;
                VMSControlTab.IsEnabled = false;
                CommandsTab.IsEnabled = false;
                VMS_LocalControls.IsEnabled = false;
                VMSControlTab.Visibility = Visibility.Collapsed;
                CommandsTab.Visibility = Visibility.Collapsed;
                VMS_LocalControls.Visibility = Visibility.Collapsed;
            }
            if (Software_Type == softType.BT_localControl)
            {
                MainTabs.SelectedIndex = 0;
                VMSControlTab.IsEnabled = false;
                CommandsTab.IsEnabled = false;
                VMSControlTab.Visibility = Visibility.Collapsed;
                CommandsTab.Visibility = Visibility.Collapsed;
            }
            if (Software_Type == softType.None)
            {
            }
            // The workspace folder under My Documents is created on first run; workSpacePath
            // points to it either way.
            deafaultWorkspace = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\VMSStudio VMS Files";
            workSpacePath = deafaultWorkspace;
            if (!Directory.Exists(deafaultWorkspace))
            {
                Directory.CreateDirectory(deafaultWorkspace);
                workSpacePath = deafaultWorkspace;
            }
            // Only these two grid sizes pick a default file name and radarscreensize: 28×48 gives
            // Default.VMSF1 and 0, 32×56 gives Default.VMSF2 and 1. Any other size leaves both as
            // they were.
            if (pixelRow == 28 && pixelCol == 48)
            {
                VMSFilePath = workSpacePath + "\\Default.VMSF1";
                radarscreensize = 0;
            }
            else if (pixelRow == 32 && pixelCol == 56)
            {
                VMSFilePath = workSpacePath + "\\Default.VMSF2";
                radarscreensize = 1;
            }
            workSpaceLocation.Text = "File: " + ws2.fileName;
            _textBoxFormat = System.Windows.Forms.TextFormatFlags.Default;
            vmsMessagePreviewTimer.Tick += new EventHandler(vmsMessagePreviewTimer_Tick);
            messagePreviewTimer.Tick += new EventHandler(messagePreviewTimer_Tick);
            popupTimer.Tick += new EventHandler(popupTimer_tick);
            _ledMControl = myLedMatrixControl;
            // These subscriptions go through the LedMatrixControl type name, not through the
            // _ledMControl instance assigned just above.
            LedMatrixControl.LedMatrixOnMouseDownEvent += OnLedMatrixMouseDown;
            LedMatrixControl.LedMatrixMouseMoveEvent += OnLedMatrixMouseMove;
            LedMatrixControl.LedMatrixMouseOnCellEvent += OnLedMatrixMouseOnCell;
            LedMatrixControl.LedMatrixItemUpdatedEvent += OnLedItemUpdate;
            LedMatrixControl.onMouseUpEvent += LedMatrixControl_onMouseUpEvent;
            // Lookup lists for the bound combo boxes. Index 0 is "None" and index i holds i-1
            // padded to two digits, so minutes run "00".."59" in 61 slots and hours "00".."23" in
            // 25 slots. Font sizes are 1..30.
            string[] BindingMinutes = new string[61];
            string[] BindingHours = new string[25];
            int[] BindingFrontSizes = new int[30];
            for (int i = 0; i < BindingMinutes.Length; i++)
            {
                if (i == 0)
                {
                    BindingHours[i] = "None";
                    BindingMinutes[i] = "None";
                }
                else
                {
                    BindingMinutes[i] = (i - 1).ToString().PadLeft(2, '0');
                    // Hours has only 25 slots, so it is filled only while i is below 25, although
                    // the loop runs to 60 for minutes.
                    if (i < 25)
                    {
                        BindingHours[i] = (i - 1).ToString().PadLeft(2, '0');
                    }
                }
                if (i < BindingFrontSizes.Length) BindingFrontSizes[i] = (i + 1);
            }
            mainWindow.Resources.Add("HoursResKey", BindingHours);
            mainWindow.Resources.Add("MinutesResKey", BindingMinutes);
            mainWindow.Resources.Add("SizesResKey", BindingFrontSizes);

            symbolsDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\symbols";
            // The symbol library is seeded only when the folder is missing. Embedded images 0..199
            // are copied out as 000.jpg..199.jpg, and a failure on one shows a popup while the
            // loop goes on to the next.
            if (!Directory.Exists(symbolsDirPath))
            {
                Directory.CreateDirectory(symbolsDirPath);
                for (int i = 0; i < 200; i++)
                {
                    try
                    {
                        BitmapImage img = new BitmapImage(new Uri("pack://application:,,,/VMSStudio;component/Symbols/" + i.ToString() + ".jpg", UriKind.Absolute));
                        Bitmap bmp = BitmapImage2Bitmap(img);
                        bmp.Save(symbolsDirPath + "\\" + i.ToString("D3") + ".jpg");
                    }
                    catch
                    {
                        popupMessageTimer("symbols dir failed", POPUPMESSAGE.timeShort, false);
                    }
                }

                popupMessageTimer("Symbols loaded;" + symbolsDirPath, POPUPMESSAGE.timeShort, false);
            }
            // Runs every startup, so files added to the folder are renumbered and loaded even when
            // seeding is skipped.
            sortAndLoadSymbolFiles(symbolsDirPath);
            if (Software_Type == softType.BT_localControl)
            {
                loadPassFile();
                // Each grid gets its own new VMSBTDevice instance, so the two status views are not
                // bound to a shared object.
                controlStatusGrid.DataContext = new VMSNetworkClassLib.VMSBluetooth.VMSBTDevice();
                gridVMSStatesControls.DataContext = new VMSNetworkClassLib.VMSBluetooth.VMSBTDevice();
            }
            loadLastfile();
        }
    
    private void initialiseReso(int row, int col)
    {
        myLedMatrixControl.NbLedRows = row;
        myLedMatrixControl.NbLedColumns = col;
    }
    public async void loadSetupFile(string path)
    {
        // Reads the init file named by initalisationFileName from the given folder; a missing file
        // returns before any popup is shown.
        string VMSInitFile_DirPath = path + "\\" + initalisationFileName;
        if (!File.Exists(VMSInitFile_DirPath)) return;
        SoftwareSavedData LoadedData = new SoftwareSavedData();
        try
        {
            // This popup stays open with no timer until popupMessageTimer below replaces its text
            // and starts the close timer.
            popupMessageOnOff("Initialising... Please wait.", true);
            // Deserialisation runs off the UI thread, and any error inside it is swallowed.
            // LoadedData then keeps the empty SoftwareSavedData created above.
            await Task.Run(() =>
            {
                try
                {
                    using (System.IO.Stream openFileStream = System.IO.File.OpenRead(VMSInitFile_DirPath))
                    {
                        BinaryFormatter deserializer = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                        LoadedData = (SoftwareSavedData)deserializer.Deserialize(openFileStream);
                    }
                }
                catch { }
            });
            if (LoadedData != null)
            {
                // VMS clients are rebuilt from the saved list only when Software_Type is None;
                // messages are loaded for every type.
                if (Software_Type == softType.None)
                {
                    foreach (VMSSavedData vms in LoadedData.VMS_DataList)
                    {
                        VMSClient vmsC = new VMSClient(vms.VMS_IMEI, vms.IP_ADDRESS, vms.VMS_PASSWORD, vms.VMS_LOCATION);
                        myVmsClientsContainer.myVMSList.Add(vmsC);
                    }
                }
                // MyMessages is replaced by a deep clone of the saved list. Each message with at
                // least one frame takes its first frame's image as its thumbnail; frameless
                // messages keep whatever image they had.
                MyMessages = (ObservableCollection<myMessage>)DeepClone(LoadedData.VMS_Messages);
                foreach (myMessage m in MyMessages)
                {
                    if (m.frames.Count < 1) 
                    {
                        continue;
                    }
                    m.MessageImage = m.frames[0].FrameImage;
                }
            }
            ListBoxMessage.ItemsSource = MyMessages;
            // Selects the last message, which is -1 (no selection) when the list is empty.
            ListBoxMessage.SelectedIndex = MyMessages.Count - 1;
            if (Software_Type == softType.None)
            {
                ListBoxVMS.ItemsSource = myVmsClientsContainer.myVMSList;
                ListBoxVMS.SelectedIndex = myVmsClientsContainer.myVMSList.Count - 1;
                controlListBoxMessage.ItemsSource = MyMessages;
                controlListBoxMessage.SelectedIndex = 0;
            }
            popupMessageTimer("Initialising Complete", POPUPMESSAGE.timeShort, false);
            if (MyMessages.Count < 1)
                messageListEmptyTB.Text = "No Messages, use Message Editor tab to create messages.";
            else
                messageListEmptyTB.Text = "";
        }
        catch (Exception eMessage)
        {
            messageLogBox.AppendText(eMessage.Message + "\n");
        }
    }
    public static System.Net.IPEndPoint CreateIPEndPoint(string endPoint)
    {
        var ep = endPoint.Split(':');
        if (ep.Length < 2) throw new FormatException("Invalid endpoint format");
        System.Net.IPAddress ip;
        if (ep.Length > 2)
        {
            if (!System.Net.IPAddress.TryParse(string.Join(":", ep, 0, ep.Length - 1), out ip))
            {
                throw new FormatException("Invalid ip-adress");
            }
        }
        else
        {
            if (!System.Net.IPAddress.TryParse(ep[0], out ip))
            {
                throw new FormatException("Invalid ip-adress");
            }
        }
        int port;
        // NumberStyles.None accepts digits only, so " 80" or "+80" raises "Invalid port". Text
        // with no ':' at all fails the length check above.
        if (!int.TryParse(ep[ep.Length - 1], System.Globalization.NumberStyles.None, System.Globalization.NumberFormatInfo.CurrentInfo, out port))
        {
            throw new FormatException("Invalid port");
        }
        return new System.Net.IPEndPoint(ip, port);
    }
    /// <summary>
    /// Encodes the WPF image as BMP into memory and reads it back with GDI+. A Bitmap built from a
    /// stream needs that stream for its lifetime, so the returned copy is made before the using
    /// block disposes the stream.
    /// </summary>
    private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
    {
        using (MemoryStream outStream = new MemoryStream())
        {
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);
            return new System.Drawing.Bitmap(bitmap);
        }
    }
    private void buttonRemoveSymbol_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // listboxSymbols is bound to mySymbols, so the selected index addresses the same symbol,
        // whose name holds its full file path.
        if (listboxSymbols.SelectedIndex < 0) return;
        MessageBoxResult deleteSymbol = WPFCustomMessageBox.CustomMessageBox.ShowYesNo("This symbol will be deleted", "delete Symbol", "Okay", "Cancel");
        if (deleteSymbol == MessageBoxResult.Yes)
        {
            int index = listboxSymbols.SelectedIndex;
            File.Delete(mySymbols[index].name);
            mySymbols.RemoveAt(index);
        }
    }

    private void buttonAddSymbol_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A symbol is placed only when at least one frame exists and a symbol is selected.
        if(MyFrames.Count < 1)
        {
            popupMessageTimer("Create new frame before adding a symbol.", POPUPMESSAGE.timeShort, true);
            return;
        }
        if (listboxSymbols.SelectedIndex < 0) return;
        Bitmap image = new Bitmap(mySymbols[listboxSymbols.SelectedIndex].Bitmap);
        int gridrow = _ledMControl.NbLedRows;
        int gridcol = _ledMControl.NbLedColumns;
        double height = (image.Height) ;
        double width = (image.Width);
        Bitmap buffer = new Bitmap(new Bitmap(image));
        using (Graphics g = Graphics.FromImage(buffer))
        {
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawImage(buffer, new Rectangle(0, 0, (int)width, (int)height));
        }
        // The copy keeps the symbol's own width and height; nothing here scales it to the grid's
        // rows or columns before addlayoutTolayer receives it.
        Bitmap imgt = new Bitmap(new Bitmap(image), new System.Drawing.Size((int)width, (int)height));
        addlayoutTolayer(imgt);
    }
    /// <summary>
    /// Renumbers the folder in two passes. Pass one moves each file, in name order, to the first
    /// free NNNa.jpg, so no temporary name can clash with a final NNN.jpg. Pass two renames each
    /// file to 000.jpg, 001.jpg and so on. Files "b.jpg" and "a.jpg" become 000a.jpg and 001a.jpg,
    /// then 000.jpg and 001.jpg.
    /// </summary>
    public void sortAndLoadSymbolFiles(string path)
    {
        int sortIndex = 0;
        foreach (string fileName in Directory.GetFiles(path).OrderBy(f => f))
        {
            string index;
            // Skips numbers already taken by an NNNa.jpg, so a leftover temporary name is never
            // overwritten by File.Move.
            do
            {
                index = path + "\\" + sortIndex.ToString("D3") + "a.jpg";
                sortIndex++;
            }
            while (File.Exists(index));
            File.Move(fileName, index);
        }
        sortIndex = 0;
        // mySymbols is cleared and refilled in pass two, so the list matches the renamed files on
        // disk.
        mySymbols.Clear();
        foreach (string fileName in Directory.GetFiles(path))
        {
            if (!File.Exists(fileName))
            {
                break;
            }
            string index = path + "\\" + sortIndex.ToString("D3") + ".jpg";
            if (File.Exists(index)) File.Delete(index);
            File.Move(fileName, index);
            // Every file keeps its own number, even one of the other sign width or one that cannot
            // be read, so the next file does not replace it.
            sortIndex++;
            try
            {
                // The bitmap is copied and the file-backed one disposed, because GDI+ keeps the
                // file locked while that bitmap lives. Without the copy, the remove button's
                // File.Delete could fail.
                Bitmap image = new Bitmap(index);
                mySymbol msym = new mySymbol() 
                {
                    Bitmap = new Bitmap(image),
                    name = index,
                };
                // Only symbols whose width equals the grid's column count are listed; other files
                // stay in the folder under their new number.
                if (msym.Bitmap.Width == pixelCol)
                {
                    mySymbols.Add(msym);
                }
                image.Dispose();
            }
            catch { }
        }
        listboxSymbols.ItemsSource = mySymbols;
    }

    /// <summary>
    /// Loads the workspace from workspace.xml with BinaryFormatter on a background task. Frames and
    /// messages are appended to the existing MyFrames and MyMessages on the UI thread, and the
    /// editor then selects the first frame and its top layer.
    /// </summary>
    public async void LoadLastSaved()
    {
        dirPath = workSpacePath + "\\workspace.xml";
        try
        {
            popupMessageOnOff("Loading... Please wait.", true);
            // Captured before the await, because inside Task.Run the current context is not the UI
            // one. Collection adds and control calls are sent back through it.
            System.Threading.SynchronizationContext uiContext = System.Threading.SynchronizationContext.Current;
            await Task.Run(() =>
            {
                using (Stream openFileStream = System.IO.File.OpenRead(dirPath))
                {
                    BinaryFormatter deserializer = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                    ws2 = (myWorkSpace2)deserializer.Deserialize(openFileStream);
                }

                if (ws2 != null)
                {
                    ObservableCollection<myFrame> frames = new ObservableCollection<myFrame>();
                    ObservableCollection<myMessage> messages = new ObservableCollection<myMessage>();
                    frames = (ObservableCollection<myFrame>)DeepClone(ws2.frames);
                    messages = (ObservableCollection<myMessage>)DeepClone(ws2.messages);
                    
                        foreach (myFrame frame in frames)
                        {
                            // Images built on the background thread are frozen so the UI thread
                            // can use them once they are added to the bound collections.
                            frame.FrameImage.Freeze();
                            foreach(myLayer l in frame.layers)
                            {
                                if (l.LayerImage != null)
                                    l.LayerImage.Freeze();
                            }
                            // Send is synchronous, so each frame is in MyFrames before the loop
                            // continues; the messages loop below relies on the same ordering.
                            uiContext.Send(x => MyFrames.Add(frame), null);
                        }
                        foreach (myMessage msg in messages)
                        {
                        if (msg.frames.Count > 0)
                        {
                            msg.MessageImage = msg.frames[0].FrameImage;
                            msg.MessageImage.Freeze();
                        }
                        uiContext.Send(x => MyMessages.Add(msg), null);
                    }
                    if (MyFrames.Count >0) 
                    {
                        // The control shows the first frame's items; the list selections made
                        // after the await assume this same frame is index 0.
                        uiContext.Send(x => _ledMControl.LoadListItems(MyFrames[0].items), null);
                    }
                }
            });
            popupMessageTimer("Loading Complete.", POPUPMESSAGE.timeShort, false);
            listBoxFrames.ItemsSource = MyFrames;
            // These lines index MyFrames[0] directly; when nothing was loaded, the exception lands
            // in the catch below and its message is shown as a popup.
            listBoxLayers.ItemsSource = MyFrames[0].layers;
            ListBoxMessage.ItemsSource = MyMessages;
            listBoxFrames.SelectedIndex = 0;
            listBoxLayers.SelectedIndex = MyFrames[0].layers.Count - 1;
            ListBoxMessage.SelectedIndex = 0;

            // The top (last) layer becomes current, and a new empty item is created on it so
            // drawing can start at once.
            curLayer = MyFrames[0].layers.Count - 1;
            prevSelectedFrame = -1;
            _curItemId = await _ledMControl.AddEmptyLayerItem(curLayer, _ledMControl.LedOnColor, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns],
                                                            new DrawingPoint(0, 0), ItemDirection.NoIntended,
                                                            ItemSpeed.Normal, MatrixSegment.Body);
            _ledMControl.ActiveItem = _curItemId;
            updateImages();
        }
        catch (Exception eMessage)
        {
            popupMessageTimer(eMessage.Message, POPUPMESSAGE.timeLong, false);
        }
    }
    private void myTextClass_OnTextChangedEvent(object sender)
    {
        setText();
    }
    
    private async void LedMatrixControl_onMouseUpEvent(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        try
        {
            // Every mode except Text, Rubber and Pan ends a stroke by starting a new empty item on
            // curLayer, sized to the grid at (0,0). The next stroke is then a separate item rather
            // than part of the last one.
            if (_ledMControl.SelectionDrawMode != LedmatrixControl.SelectionMode.Text && _ledMControl.SelectionDrawMode != LedmatrixControl.SelectionMode.Rubber && _ledMControl.SelectionDrawMode != LedmatrixControl.SelectionMode.Pan)
            {
                _curItemId = await _ledMControl.AddEmptyLayerItem(curLayer, _ledMControl.LedOnColor, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new DrawingPoint(0, 0), ItemDirection.NoIntended, ItemSpeed.Normal, MatrixSegment.Body);
                _ledMControl.ActiveItem = _curItemId;
                tempLedMatrixItem.Clear();
            }
        }
        catch { }
    }
    private async void OnLedMatrixMouseDown(object sender, LedMatrixMouseEventArgs e)
    {
        try
        {
            if (e.MouseButton == System.Windows.Forms.MouseButtons.Left)
            {
                Leftdown = true;
                _ledMControl.ActiveItem = e.SelectedItemID;

                SolidColorBrush brushColor = new SolidColorBrush();
                // Copies the current colour button's brush into LedOnColor before the left-button
                // stroke begins; a non-solid brush fails the cast and the catch below ignores it.
                brushColor = (SolidColorBrush)buttonCurrentColor.Background;
                _ledMControl.LedOnColor = System.Drawing.Color.FromArgb(brushColor.Color.A,
                                                                        brushColor.Color.R,
                                                                        brushColor.Color.G,
                                                                        brushColor.Color.B);
            }
            if (e.MouseButton == System.Windows.Forms.MouseButtons.Right)
            {
                // Right-click places black dots at last_x and last_y, the fields kept by other
                // handlers, not at the event's own location.
                insertBlackdots(last_x, last_y);
                RightDown = true;
            }
        }
        catch { }
    }
    private async void OnLedItemUpdate(object sender, LedItemUpdateEventArgs e)
    {
        try
        {
            // Whatever item raised the update, the active item is reset to _curItemId, so drawing
            // stays on the item created after the last stroke.
            if (e.ItemIndex != _curItemId)
            {
                _ledMControl.ActiveItem = _curItemId;
            }
            _ledMControl.Invalidate();
            _ledMControl.Refresh();
            // Rebuilds the selected frame's image, its LED-on array, the current item's image and
            // the current layer's image, in that order. An invalid frame selection or layer index
            // throws and is ignored.
            if(MyFrames.Count > 0)
            {
                MyFrames[listBoxFrames.SelectedIndex].ledControlImage = await _ledMControl.BuildFrameImage();
                MyFrames[listBoxFrames.SelectedIndex].FrameLedOn = await _ledMControl.BuildFrameLedOnArray();
                _ledMControl.Items()[_curItemId].Image = await _ledMControl.BuildLayerImage(_curItemId);
                MyFrames[listBoxFrames.SelectedIndex].layers[curLayer].ledControlImage = await _ledMControl.BuildGroupImage(0, 0, curLayer);
            }
        }
        catch { }
    }
    private async void updateImages()
    {
        try
        {
            if (MyFrames.Count >= 1)
            {
                _ledMControl.Invalidate();
                _ledMControl.Refresh();
                MyFrames[listBoxFrames.SelectedIndex].ledControlImage = await _ledMControl.BuildFrameImage();
                MyFrames[listBoxFrames.SelectedIndex].FrameLedOn = await _ledMControl.BuildFrameLedOnArray();
                // ToArray takes a snapshot so the layer collection may change during the awaits
                // without breaking the enumeration.
                foreach (myLayer layer in MyFrames[listBoxFrames.SelectedIndex].layers.ToArray())
                {
                    layer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, layer.LayerID);
                }
            }
        }
        catch { }
    }
    /// <summary>
    /// Encodes the GDI+ bitmap as PNG in memory and loads it into a BitmapImage. CacheOption OnLoad
    /// reads all of the stream during EndInit, which is why disposing it in finally is allowed. Any
    /// failure returns null.
    /// </summary>
    public System.Windows.Media.ImageSource imageSourceForImageControl(Bitmap yourBitmap)
    {
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                yourBitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                BitmapImage loadedImage = new BitmapImage();
                loadedImage.BeginInit();
                loadedImage.StreamSource = ms;
                loadedImage.CacheOption = BitmapCacheOption.OnLoad;
                loadedImage.EndInit();

                return loadedImage;
            }
            catch { return null; }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }
        }
    }
    /// <summary>
    /// Shows the popup and starts popupTimer for onTimeSpanSeconds seconds; popupTimer_tick closes
    /// it once and stops the timer. isMousePoint places it at the cursor, otherwise at the centre.
    /// </summary>
    public void popupMessageTimer(string textMessage, int onTimeSpanSeconds, bool isMousePoint)
    {
        popupTimer.Interval = new TimeSpan(0, 0, onTimeSpanSeconds); ;
        popupTimer.Start();
        popupTextMessage.Text = textMessage;
        popupMessageWindow.IsOpen = true;
        if (isMousePoint) popupMessageWindow.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        else popupMessageWindow.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
    }
    /// <summary>
    /// Opens or closes the popup with no timer; a text set to stay open lasts until this is called
    /// with false or a popupMessageTimer call's timer runs out.
    /// </summary>
    public void popupMessageOnOff(string textMessage, bool timerState)
    {
        popupTextMessage.Text = textMessage;
        popupMessageWindow.IsOpen = timerState;
    }
    private void popupTimer_tick(object sender, EventArgs e)
    {
        popupTimer.Stop();
        popupMessageWindow.IsOpen = false;
    }
        private async Task<Bitmap> GetFormattedTextBitmap(string text, System.Drawing.Font fnt, System.Drawing.FontStyle style, TextAlignment format)
        {
            // Draws the text in white on black, so lit pixels are white and unlit ones black.
            System.Drawing.Image img = getImgfromText(text, fnt, System.Drawing.Color.FromName("White"), System.Drawing.Color.FromName("Black"));
            return new Bitmap(img);
        }
        /// <summary>
        /// Measures the text on a 1×1 throwaway bitmap, then makes one 20 px wider and taller than
        /// the measured size. Text is drawn at (0,0), so the extra lies on the right and bottom;
        /// 57.3×22.8 measured gives a 77×42 image.
        /// </summary>
        private System.Drawing.Image getImgfromText(string text, System.Drawing.Font font, System.Drawing.Color textColor, System.Drawing.Color backColor)
        {
            //first, create a dummy bitmap just to get a graphics object
            System.Drawing.Image img = new Bitmap(1, 1);
            Graphics drawing = Graphics.FromImage(img);
            System.Drawing.Font fnt = new System.Drawing.Font(selectedFont.getfont().FontFamily, 30, selectedFont.getfont().Style, System.Drawing.GraphicsUnit.Pixel);
            //measure the string to see how big the image needs to be
            SizeF textSize = drawing.MeasureString(text, font);
            //free up the dummy image and old graphics object
            img.Dispose();
            drawing.Dispose();

            //create a new image of the right size
            img = new Bitmap((int)textSize.Width + 20, (int)textSize.Height + 20);

            drawing = Graphics.FromImage(img);

            //paint the background
            drawing.Clear(backColor);
            drawing.SmoothingMode = SmoothingMode.None;
            //create a brush for the text
            System.Drawing.Brush textBrush = new SolidBrush(textColor);

            // Single-bit grid-fitted rendering turns antialiasing off, so each pixel is exactly
            // text colour or background colour.
            drawing.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            drawing.DrawString(text, font, textBrush, 0, 0);

            drawing.Save();

            textBrush.Dispose();
            drawing.Dispose();
            return img;
        }
        private async void setText()
        {
            // Text is applied only while the Text tool is selected and the current item is a Text
            // item.
            if (toolSelected == "Text")
            {
                if (_ledMControl.GetItemType(_curItemId) == ItemType.Text)
                {
                    if (_curItemId > -1)
                    {
                        try
                        {
                            // The font is rebuilt with pixel units, so its Size is a height in
                            // matrix pixels rather than points.
                            System.Drawing.Font fnt = new System.Drawing.Font(selectedFont.getfont().FontFamily, selectedFont.getfont().Size, selectedFont.getfont().Style, System.Drawing.GraphicsUnit.Pixel);
                            System.Drawing.Bitmap bmp = await GetFormattedTextBitmap(selectedFont.text, fnt, fnt.Style, _textAlignment);
                            // Sets the popup close timer to 20 seconds, so any popup still open
                            // closes when it runs out.
                            popupTimer.Interval = new TimeSpan(0, 0, 20); ;
                            popupTimer.Start();
                            _ledMControl.SetItemText(_curItemId, selectedFont.text, selectedFont.getfont(), _stringFormat, bmp);
                        }
                        catch { }
                    }
                }
            }
        }
        private void OnLedMatrixMouseMove(object sender, LedMatrixMouseEventArgs e)
        {
        }
        private void OnLedMatrixMouseOnCell(object sender, LedMatrixMouseEventArgs e)
        {
            // Shows the hovered cell, then moves the image to that cell's X and Y.
            gridCoordinateLabel.Content = ("Grid(" + e.CellLocation.ToString() + ")");
            moveImage(e.CellLocation.X, e.CellLocation.Y);
        }
        private async void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores the typed text in selectedFont and previews the chosen family in the box
            // itself; the matrix only changes when setText runs.
            selectedFont.text = textBox.Text;
            if (selectedFont.fontfamily != null)
                textBox.FontFamily = new System.Windows.Media.FontFamily(selectedFont.fontfamily);
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            buttonClicked = true;
        }

        private void comboBoxFontFam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxFontFam.SelectedItem == null) return;
            selectedFont.fontfamily = comboBoxFontFam.SelectedItem.ToString();
            textBox.FontFamily = new System.Windows.Media.FontFamily(selectedFont.fontfamily);
        }
        
        private void comboBoxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An item of 0 is ignored; the bound list holds 1..30.
            if ((int)comboBoxFontSize.SelectedItem == 0) return;
            selectedFont.fontSize = (int)comboBoxFontSize.SelectedItem;
        }
        
        private void checkBoxBoldText_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxBoldText.IsChecked.Value)
            {
                // Styles are bit flags, so ticking Bold and Italic gives Bold|Italic. Unticking
                // clears only that flag with AND-NOT and leaves the others set.
                selectedFont.fontStyle |= System.Drawing.FontStyle.Bold;
            }
            else
            {
                selectedFont.fontStyle &= ~System.Drawing.FontStyle.Bold;
            }
        }

        private void checkBoxItalicText_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxItalicText.IsChecked.Value)
            {
                selectedFont.fontStyle |= System.Drawing.FontStyle.Italic;
            }
            else
            {
                selectedFont.fontStyle &= ~System.Drawing.FontStyle.Italic;
            }
        }

        private void checkBoxULText_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxULText.IsChecked.Value)
            {
                selectedFont.fontStyle |= System.Drawing.FontStyle.Underline;
            }
            else
            {
                selectedFont.fontStyle &= ~System.Drawing.FontStyle.Underline;
            }
        }

        private async void radioToolBtnText_Click(object sender, RoutedEventArgs e)
        {
            // Without a frame the Text tool is not selected and the text section is disabled. The
            // shape tools below only warn and still switch mode.
            if(MyFrames.Count < 1)
            {
                popupMessageTimer("Create a new frame before this tool can be used.",3, true);
                EditTextSection.IsEnabled = false;
                return;
            }
            popupMessageTimer("Click the 'add text' button to add text.", POPUPMESSAGE.timeShort, true);
            toolSelected = "Text";
            EditTextSection.IsEnabled = true;
        }

        private void radioToolBtnPen_Click(object sender, RoutedEventArgs e)
        {
            if(MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);

            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Pen;
        }
        private void radioToolBtnEllipse_Click(object sender, RoutedEventArgs e)
        {
            if(MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.EllipseRect;
        }
        private void radioToolBtnCircle_Click(object sender, RoutedEventArgs e)
        {
            if(MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Circle;
        }
        private void radioToolBtnFillCircle_Click(object sender, RoutedEventArgs e)
        {
            if (MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.FilledCircle;
        }

        private void radioToolBtnRect_Click(object sender, RoutedEventArgs e)
        {
            if (MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Rectangle;
        }

        private void radioToolBtnFillRect_Click(object sender, RoutedEventArgs e)
        {
            if (MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.FilledRectangle;
        }

        private void radioToolBtnLine_Click(object sender, RoutedEventArgs e)
        {
            if (MyFrames.Count < 1) popupMessageTimer("Create a new frame before this tool can be used.", 3, true);
            // Line and Text are the only tools here that write toolSelected; the other tools
            // change only the control's SelectionDrawMode.
            toolSelected = "Line";
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Line;
        }

        private void radioToolBtnRubber_Click(object sender, RoutedEventArgs e)
        {
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Rubber;
        }

        private void radioToolBtnPan_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radioToolBtnMove_Click(object sender, RoutedEventArgs e)
        {
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Move;
        }

        private void radioToolBtnZoom_Click(object sender, RoutedEventArgs e)
        {
            myLedMatrixControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Zoom;
        }
        /// <summary>
        /// Renumbers MessageID from 1 in list order without reordering the list; three messages get
        /// 1, 2 and 3.
        /// </summary>
        private void sortMessageList()
        {
            try
            {
                int msgcId = 0;
                foreach (myMessage msg in MyMessages)
                {
                    msgcId++;
                    msg.MessageID = msgcId;
                }
            }
            catch { }
        }
    }
}
