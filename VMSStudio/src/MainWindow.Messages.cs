/*
 * Handles the editor's message, frame, palette, layer and export actions for the main window, plus
 * its close-time save prompt. Selecting a message starts a 100 ms DispatcherTimer animation that
 * steps through the message's frames by counting ticks against each FrameTime. One timer serves
 * the message list and another serves a single message. Frame commands reorder, duplicate and
 * remove entries in MyFrames while keeping each FrameID equal to the frame's 1-based position,
 * working through listBoxFrames.SelectedIndex and the shared _ledMControl matrix control. Imported
 * images are scaled to fit the matrix and split by colour into six item grids that form a new
 * layer, and undo and redo move items between the control and the tempLedMatrixItem stack. Closing
 * can save to the current or a new file and waits on savedStatus, while export writes every
 * message in MyMessages to numbered binary files on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using Microsoft.Win32;
using VMSNetworkClassLib.VMSBluetooth;
using MessageBox = WPFCustomMessageBox.CustomMessageBox;
namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Asks for confirmation and, on Yes, empties MyFrames and removes every item from the LED
        /// matrix control. The selection draw mode goes back to Default before the control is
        /// cleared and refreshed. Any exception is swallowed.
        /// </summary>
        private void buttonClearAllFrames_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult MessageBoxResult = MessageBox.ShowYesNo("The Frames will be deleted", "Clear All Frames", "Okay", "Cancel");
                if (MessageBoxResult == MessageBoxResult.Yes)
                {
                    MyFrames.Clear();
                    _ledMControl.SelectionDrawMode = LedmatrixControl.SelectionMode.Default;
                    _ledMControl.ClearAllItems();
                    _ledMControl.Refresh();
                }
            }
            catch (Exception ex)
            {

            }
        }

        //message preview code
        private void ListBoxMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is cast to a WPF ListBox, so this handler only works when wired to a
            // ListBox; previewMessage takes both its items and its selection from that control.
            previewMessage((System.Windows.Controls.ListBox)sender);
        }

        /// <summary>
        /// Starts the looping animation of the selected message in a list. It rebuilds
        /// previewMessageList from the list's items and keeps the selected index in
        /// peviewMessageIndex, which messagePreviewTimer_Tick reads on every tick.
        /// </summary>
        private void previewMessage(System.Windows.Controls.ListBox messageListBox)
        {
            try
            {
                previewMessageList = new ObservableCollection<myMessage>();
                foreach (var msg in messageListBox.Items)
                {
                    previewMessageList.Add((myMessage)msg);
                }
                peviewMessageIndex = messageListBox.SelectedIndex;
                // The selected index must be a valid position; a selection of -1 or an empty list
                // stops the timer instead of starting it.
                if (previewMessageList.Count > 0 && messageListBox.SelectedIndex > -1 && messageListBox.SelectedIndex < previewMessageList.Count)
                {
                    // A message with no frames has nothing to animate, so the timer is disabled
                    // and the current image stays as it is.
                    if (previewMessageList[messageListBox.SelectedIndex].frames.Count <= 0)
                    {
                        messagePreviewTimer.IsEnabled = false;
                        return;
                    }
                    // The counters reset so each new selection starts a fresh run: frameCounter is
                    // the frame shown, secCounter the ticks spent on it, and previewCount the
                    // completed passes.
                    frameCounter = 0;
                    secCounter = 0;
                    previewCount = 0;
                    // Playback starts at the first frame with a non-zero FrameTime. FrameID is
                    // treated as a 1-based position, so FrameID 3 gives index 2. If every
                    // FrameTime is 0, frameCounter stays 0.
                    foreach (myFrame frm in previewMessageList[messageListBox.SelectedIndex].frames)
                    {
                        if (frm.FrameTime != 0)
                        {
                            frameCounter = frm.FrameID - 1;
                            break;
                        }
                    }
                    // The starting frame is shown at once instead of after the first 100 ms tick.
                    previewMessageList[messageListBox.SelectedIndex].MessageImage = previewMessageList[messageListBox.SelectedIndex].frames[frameCounter].FrameImage;
                    // Each tick is 100 ms and FrameTime is compared against a count of ticks, so a
                    // FrameTime of 5 keeps a frame up for about half a second.
                    messagePreviewTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    messagePreviewTimer.Start();
                }
                else
                {
                    messagePreviewTimer.IsEnabled = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same animation as previewMessage, but for one message object and on its own counters and
        /// timer (vmsFrameCounter, vmsSecCounter, vmsPreviewCount, vmsMessagePreviewTimer). This
        /// lets it run alongside the list preview without touching that preview's state.
        /// </summary>
        private void previewAMessage(myMessage message)
        {
            try
            {
                selectedVMSMessage = message;
                // The condition reduces to fewer than two frames, so a single-frame message is not
                // animated and the timer stops.
                if (selectedVMSMessage.frames.Count <= 0 || selectedVMSMessage.frames.Count < 2)
                {
                    vmsMessagePreviewTimer.IsEnabled = false;
                    return;
                }
                vmsFrameCounter = 0;
                vmsSecCounter = 0;
                vmsPreviewCount = 0;
                // The starting frame is chosen as in previewMessage: the first frame with a
                // non-zero FrameTime, located through its 1-based FrameID.
                foreach (myFrame frm in selectedVMSMessage.frames)
                {
                    if (frm.FrameTime != 0)
                    {
                        vmsFrameCounter = frm.FrameID - 1;
                        break;
                    }
                }
                selectedVMSMessage.MessageImage = selectedVMSMessage.frames[vmsFrameCounter].FrameImage;
                vmsMessagePreviewTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                vmsMessagePreviewTimer.Start();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs every 100 ms while the single-message preview is active. It shows the current
        /// frame, counts the tick, and moves on when the count reaches that frame's FrameTime.
        /// After the last frame it wraps to frame 0 and counts the pass in vmsPreviewCount.
        /// </summary>
        private void vmsMessagePreviewTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                selectedVMSMessage.MessageImage = selectedVMSMessage.frames[vmsFrameCounter].FrameImage;
                vmsSecCounter++;
                // Example with FrameTimes 3 and 2: frame 0 shows for three ticks. On the third
                // tick the counter equals 3, resets, and frame 1 takes over. Two ticks later the
                // index becomes 2, equals the frame count, and wraps to 0.
                if (vmsSecCounter == selectedVMSMessage.frames[vmsFrameCounter].FrameTime)
                {
                    vmsSecCounter = 0;
                    vmsFrameCounter++;
                    if (vmsFrameCounter == selectedVMSMessage.frames.Count)
                    {
                        vmsPreviewCount++;
                        vmsFrameCounter = 0;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// List-preview counterpart of vmsMessagePreviewTimer_Tick. It works on previewMessageList
        /// at peviewMessageIndex with frameCounter, secCounter and previewCount, all of which
        /// previewMessage sets before starting the timer.
        /// </summary>
        private void messagePreviewTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The image is reassigned on every tick, even when the frame index has not changed
                // since the previous tick.
                previewMessageList[peviewMessageIndex].MessageImage = previewMessageList[peviewMessageIndex].frames[frameCounter].FrameImage;
                secCounter++;
                if (secCounter == previewMessageList[peviewMessageIndex].frames[frameCounter].FrameTime)
                {
                    secCounter = 0;
                    frameCounter++;
                    if (frameCounter == previewMessageList[peviewMessageIndex].frames.Count)
                    {
                        previewCount++;
                        frameCounter = 0;
                    }
                }
                // The list preview stops after the fourth full pass, once previewCount exceeds 3,
                // and leaves the first frame showing. The single-message preview on
                // vmsMessagePreviewTimer has no such limit.
                if (previewCount > 3)
                {
                    previewMessageList[peviewMessageIndex].MessageImage = previewMessageList[peviewMessageIndex].frames[0].FrameImage;
                    messagePreviewTimer.IsEnabled = false;
                }
            }
            catch
            {
            }
        }

        //palet code
        private void buttonRedColor_Click(object sender, MouseButtonEventArgs e)
        {
            // Red is applied to the item whose id is in _curItemId for any mouse button;
            // setLedOnColorToBackgroudColor then changes the drawing colour only on a left click.
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.Red);
            setLedOnColorToBackgroudColor(sender, e);
        }

        /// <summary>
        /// Reads the colour of the current-colour swatch and copies its WPF ARGB channels into a
        /// System.Drawing.Color for the matrix control. The cast requires the swatch's Background
        /// to be a SolidColorBrush; any other brush type throws InvalidCastException.
        /// </summary>
        public System.Drawing.Color getCurrentColor()
        {
            System.Windows.Media.SolidColorBrush brush = new SolidColorBrush();
            brush = (System.Windows.Media.SolidColorBrush)(buttonCurrentColor.Background);
            return System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
        }


        /// <summary>
        /// Copies the clicked palette button's background to the current-colour swatch and makes it
        /// the LED on colour used for later drawing. Only the left mouse button does this; right or
        /// middle clicks leave both unchanged.
        /// </summary>
        private void setLedOnColorToBackgroudColor(object sender, MouseButtonEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                buttonCurrentColor.Background = btn.Background;
                System.Windows.Media.SolidColorBrush brush = new SolidColorBrush();
                brush = (System.Windows.Media.SolidColorBrush)(btn.Background);
                // WPF and System.Drawing colours are separate types, so the four channels are
                // copied one by one and alpha is kept.
                _ledMControl.LedOnColor = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
            }

        }

        private void buttonAmberColor_Click(object sender, MouseButtonEventArgs e)
        {
            // System.Drawing.Color.Orange is the colour this amber button gives the item.
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.Orange);
            setLedOnColorToBackgroudColor(sender, e);
        }

        private void buttonBlueColor_Click(object sender, MouseButtonEventArgs e)
        {
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.Blue);
            setLedOnColorToBackgroudColor(sender, e);
        }

        /// <summary>
        /// Unlike the other palette handlers, green takes its item colour from the button's own
        /// brush rather than a named colour. It also sets the swatch for any mouse button, before
        /// setLedOnColorToBackgroudColor repeats that on a left click.
        /// </summary>
        private void buttonGreenColor_Click(object sender, MouseButtonEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            buttonCurrentColor.Background = btn.Background;
            System.Windows.Media.SolidColorBrush brush = new SolidColorBrush();
            brush = (System.Windows.Media.SolidColorBrush)(btn.Background);
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B));
            setLedOnColorToBackgroudColor(sender, e);
        }

        private void buttonWhiteColor_Click(object sender, MouseButtonEventArgs e)
        {
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.White);
            setLedOnColorToBackgroudColor(sender, e);
        }

        private void buttonBlackColor_Click(object sender, MouseButtonEventArgs e)
        {
            _ledMControl.SetItemColor(_curItemId, System.Drawing.Color.Black);
            setLedOnColorToBackgroudColor(sender, e);
        }

        //frames manupulation code

        private void buttonFramesUp_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected frame one place up. The guard SelectedIndex > 0 excludes both the
            // top frame and the -1 of no selection.
            try
            {
                if (MyFrames.Count > 0 && listBoxFrames.SelectedIndex > 0)
                {
                    // changeSelectedFrame(false) runs before the move, while SelectedIndex still
                    // points at the frame being moved.
                    changeSelectedFrame(false);
                    // The two frames swap FrameIDs so FrameID keeps matching position + 1.
                    // Example: moving index 2 (FrameID 3) up gives it FrameID 2, and the frame at
                    // index 1 becomes FrameID 3, before Move swaps their places.
                    MyFrames[listBoxFrames.SelectedIndex].FrameID--;
                    MyFrames[listBoxFrames.SelectedIndex - 1].FrameID++;
                    MyFrames.Move(listBoxFrames.SelectedIndex, listBoxFrames.SelectedIndex - 1);
                    // prevSelectedFrame takes whatever SelectedIndex the list reports after the
                    // move.
                    prevSelectedFrame = listBoxFrames.SelectedIndex;
                }
            }
            catch
            {

            }
        }

        private void buttonFramesDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirror of the up handler. The bound Count - 1 excludes the last frame, which has
                // nowhere to move.
                if (MyFrames.Count > 0 && listBoxFrames.SelectedIndex < MyFrames.Count - 1)
                {
                    changeSelectedFrame(false);
                    // The FrameIDs swap as in the up case: the moving frame gains one and the
                    // frame below it loses one.
                    MyFrames[listBoxFrames.SelectedIndex].FrameID++;
                    MyFrames[listBoxFrames.SelectedIndex + 1].FrameID--;
                    MyFrames.Move(listBoxFrames.SelectedIndex, listBoxFrames.SelectedIndex + 1);
                    prevSelectedFrame = listBoxFrames.SelectedIndex;
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Appends a copy of the selected frame as the new last frame and switches the editor,
        /// frame list and layer list to it.
        /// </summary>
        private async void buttonFramesDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyFrames.Count > 0)
                {
                    changeSelectedFrame(false);
                    myFrame nFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns);
                    // DeepClone makes the duplicate share no objects with the source frame, so
                    // editing one frame does not change the other.
                    nFrame = (myFrame)DeepClone(MyFrames[listBoxFrames.SelectedIndex]);
                    // The copy goes to the end wherever the source sits, and gets FrameID equal to
                    // the new count, which keeps FrameID = position + 1.
                    MyFrames.Add(nFrame);
                    MyFrames[MyFrames.Count - 1].FrameID = MyFrames.Count;
                    // The thumbnail is built asynchronously from what the matrix control is
                    // currently drawing, not from the cloned frame's data.
                    MyFrames[MyFrames.Count - 1].ledControlImage = await _ledMControl.BuildFrameImage();
                    // Setting ItemsSource to null and back makes the list rebind and re-read every
                    // frame, including the new one.
                    listBoxFrames.ItemsSource = null;
                    listBoxFrames.ItemsSource = MyFrames;
                    // The control gets a second clone of the items, so the control and the stored
                    // frame do not share item objects.
                    _ledMControl.LoadListItems((List<LedMatrixItem>)DeepClone(nFrame.items));
                    listBoxLayers.ItemsSource = null;
                    listBoxLayers.ItemsSource = MyFrames[MyFrames.Count - 1].layers;
                    listBoxFrames.SelectedIndex = MyFrames.Count - 1;
                    _ledMControl.Refresh();
                    _ledMControl.Invalidate();
                    prevSelectedFrame = MyFrames.Count - 1;
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Copies an object graph by serializing it with BinaryFormatter into memory and reading it
        /// back, so the result shares no objects with the input. Every type in the graph must be
        /// serializable or Serialize throws, and the caller casts the returned object to the type
        /// it expects.
        /// </summary>
        public static object DeepClone(object obj)
        {
            object objResult = null;
            using (MemoryStream ms = new MemoryStream())
            {
                System.Runtime.Serialization.IFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);

                // Serialize leaves the stream positioned at its end, so it must go back to 0 for
                // Deserialize to read what was just written.
                ms.Position = 0;
                objResult = bf.Deserialize(ms);
            }
            return objResult;
        }

        /// <summary>
        /// On confirmation every message is removed. No renumbering is needed because nothing is
        /// left, and this handler has no try/catch.
        /// </summary>
        private void buttonClearMsg_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult MessageBoxResult = MessageBox.ShowYesNo("All messages will be deleted", "Warning! Delete all messages", "Okay", "Cancel");
            if (MessageBoxResult == MessageBoxResult.Yes)
            {
                MyMessages.Clear();
            }
        }

        /// <summary>
        /// Removes the selected message after confirmation, moves the selection to the message
        /// above it (or to the first), and renumbers the rest.
        /// </summary>
        private void buttonRemoveMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult MessageBoxResult = MessageBox.ShowYesNo("This message will be deleted", "delete message", "Okay", "Cancel");
                if (MessageBoxResult == MessageBoxResult.Yes)
                {
                    int index = ListBoxMessage.SelectedIndex;
                    // With nothing selected the index is -1, RemoveAt throws, and the catch ends
                    // the handler with nothing removed.
                    this.MyMessages.RemoveAt(ListBoxMessage.SelectedIndex);
                    if (index > 0)
                        ListBoxMessage.SelectedIndex = index - 1;
                    else
                        ListBoxMessage.SelectedIndex = 0;
                    // MessageIDs are rewritten as 1-based positions so the gap closes. For
                    // example, IDs 1, 2, 3, 4 with the second message removed become 1, 2, 3.
                    int i = 0;
                    foreach (myMessage msg in MyMessages)
                    {
                        MyMessages[i].MessageID = i + 1;
                        i++;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the selected frame after confirmation; an empty frame list returns before the
        /// prompt is shown.
        /// </summary>
        private void buttonXFrame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyFrames.Count < 1) return;
                MessageBoxResult MessageBoxResult = MessageBox.ShowYesNo("Removing selected Frame", "Remove Frames", "Okay", "Cancel");
                if (MessageBoxResult == MessageBoxResult.Yes)
                {
                    int index = listBoxFrames.SelectedIndex;
                    // Each frame from the selected one onward gets FrameID equal to its current
                    // index. Every later frame then moves up one place, so its new FrameID is its
                    // new 1-based position. Example: IDs 1, 2, 3, 4, removing index 1: indices 1
                    // to 3 get 1, 2, 3, then index 1 goes, leaving 1, 2, 3.
                    for (int x = listBoxFrames.SelectedIndex; x < MyFrames.Count; x++)
                    {
                        MyFrames[x].FrameID = x;
                    }
                    MyFrames.Remove((myFrame)listBoxFrames.SelectedItem);
                    // Selection moves to the frame above. Removing the first frame gives -1, which
                    // is raised to 0 when frames remain.
                    listBoxFrames.SelectedIndex = index - 1;
                    if (MyFrames.Count > 0 && listBoxFrames.SelectedIndex < 0)
                        listBoxFrames.SelectedIndex = 0;
                    // changeSelectedFrame(true) runs only after the list and the selection are
                    // settled.
                    changeSelectedFrame(true);
                }
            }
            catch
            {

            }
        }

        // closing app routins below
        private async void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Windows titled "None", and windows with neither frames nor messages, close without
            // a save prompt.
            if (windowVMSSize.windowsTitle == "None") return;
            if (MyFrames == null || (MyFrames.Count == 0 && MyMessages.Count == 0))
                return;
            // The three buttons map to Yes (save to the current VMSFilePath), No (Save As) and
            // Cancel (Do Not Save). Do Not Save returns at once and lets the window close without
            // saving or disposing Bluetooth devices.
            MessageBoxResult DecisionIndicator = MessageBox.ShowYesNoCancel("Save Messages Before Closing", "Closing Window", "Save", "Save As", "Do Not Save");
            if (DecisionIndicator == MessageBoxResult.Cancel)
            {
                return;
            }
            else if (DecisionIndicator == MessageBoxResult.Yes)
            {
                savedStatus = saveFileStatus.saving;
                saveVMSFile(VMSFilePath);
            }
            else if (DecisionIndicator == MessageBoxResult.No)
            {
                // A cancelled file dialog leaves this status, so the window stays open.
                savedStatus = saveFileStatus.failed;
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // The file filter depends on the matrix size: 28 by 48 pixels saves as .VMSF1 and
                // 32 by 56 as .VMSF2, while other sizes get no filter.
                if (pixelRow == 28 && pixelCol == 48)
                {
                    saveFileDialog.Filter = "VMS-A file (*.VMSF1)|*.VMSF1";
                }
                else if (pixelRow == 32 && pixelCol == 56)
                {
                    saveFileDialog.Filter = "VMS-A+ file (*.VMSF2)|*.VMSF2";
                }
                saveFileDialog.InitialDirectory = workSpacePath;
                if (saveFileDialog.ShowDialog() == true)
                {
                    // ws2.fileName takes the bare file name and VMSFilePath takes the full path.
                    // workSpacePath becomes the chosen folder, so the next dialog opens there.
                    ws2.fileName = saveFileDialog.SafeFileName;
                    VMSFilePath = saveFileDialog.FileName;
                    savedStatus = saveFileStatus.saving;
                    saveVMSFile(VMSFilePath);
                    workSpacePath = Path.GetDirectoryName(saveFileDialog.FileName);
                }
            }
            else
            {
                // Any other result, such as closing the box without pressing a button, cancels the
                // close.
                e.Cancel = true;
                return;
            }
            // Closing waits here until saveVMSFile moves savedStatus off saving, which it does on
            // its worker thread once the file is closed. The window only closes when the status
            // ends as saved.
            while (savedStatus == saveFileStatus.saving)
            {
            }
            // A status of failed covers both a failed write and a cancelled Save As dialog, and
            // either one keeps the window open.
            if (savedStatus != saveFileStatus.saved)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                // Bluetooth devices are disposed only on this path, after a save that ended as
                // saved; errors from Dispose are ignored.
                if (myVMSBTDevices != null)
                {
                    foreach (var vbt in myVMSBTDevices)
                    {
                        vbt.Dispose();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Undo removes the item at position 1 in the control's item list and pushes it onto
        /// tempLedMatrixItem for redo. It acts only when that item belongs to the current layer,
        /// and position 0 is never removed here.
        /// </summary>
        private void undoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_ledMControl.Items().Count > 1 && _ledMControl.Items()[1].GroupId == curLayer)
                {
                    var selectedItem = _ledMControl.Items()[1];
                    tempLedMatrixItem.Add(selectedItem);
                    _ledMControl.RemovetItem(selectedItem.GetId());
                    _ledMControl.ActiveItem = 0;
                    updateImages();
                }
            }
            catch { }
        }

        private void redoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Redo takes the last undone item and puts it back at position 1, the slot undo
                // takes from, then has the control re-sort its id list. If the top of the stack
                // belongs to another layer, the whole stack is cleared instead, so no item is
                // restored into a layer other than curLayer.
                if (tempLedMatrixItem.Count > 0 && tempLedMatrixItem[tempLedMatrixItem.Count - 1].GroupId == curLayer)
                {
                    var selectedItem = tempLedMatrixItem[tempLedMatrixItem.Count - 1];
                    _ledMControl.Items().Insert(1, selectedItem);
                    tempLedMatrixItem.Remove(selectedItem);
                    _ledMControl.ReSortIDList();
                    _ledMControl.ActiveItem = 0;
                    updateImages();
                }
                else
                    tempLedMatrixItem.Clear();
            }
            catch { }

        }

        //layers code
        private void openImage_Click(object sender, RoutedEventArgs e)
        {
            // At least one frame is needed because the image becomes a new layer of the selected
            // frame. The display is hidden and a loading icon shown until the end of the handler.
            if (MyFrames.Count < 1) return;
            Imagedisplay.Visibility = Visibility.Hidden;
            LoadingIcon.Visibility = Visibility.Visible;

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "All Files (*.*)|*.*|Jpeg files (*.jpg)|*.jpg|(*.jpeg)|*.jpeg|(*.bmp)|*.bmp";
            openFileDialog.Title = "Open Image";
            // The dialog result is not checked. A cancelled dialog leaves FileName empty,
            // File.Exists rejects it, and the handler just restores the display and shows the
            // completion popup.
            openFileDialog.ShowDialog();
            if (openFileDialog.FileName != "" || openFileDialog != null)
            {
                if (File.Exists(openFileDialog.FileName))
                {
                    try
                    {
                        // These defaults are the matrix size, used when the image already has the
                        // matrix's aspect ratio and neither branch below runs.
                        double rows = _ledMControl.NbLedRows;
                        double cols = _ledMControl.NbLedColumns;
                        using Bitmap curBitmap = new Bitmap(openFileDialog.FileName);
                        // An image relatively taller than the matrix is scaled so its height
                        // equals the row count. Example for 28 by 48 LEDs and a 100 by 100 image:
                        // 100 * 48/28 ≈ 171 > 100, so rows = 28 and cols = 100 * 28/100 = 28.
                        if (curBitmap.Height * ((double)_ledMControl.NbLedColumns / (double)_ledMControl.NbLedRows) > curBitmap.Width)
                        {
                            rows = curBitmap.Height * ((double)_ledMControl.NbLedRows / (double)curBitmap.Height);
                            cols = curBitmap.Width * ((double)_ledMControl.NbLedRows / (double)curBitmap.Height);
                        }
                        // An image relatively wider than the matrix is scaled so its width equals
                        // the column count. Example: 400 wide by 100 high on 28 by 48: 100 * 48/28
                        // ≈ 171 < 400, so cols = 48 and rows = 100 * 48/400 = 12.
                        if (curBitmap.Height * ((double)_ledMControl.NbLedColumns / (double)_ledMControl.NbLedRows) < curBitmap.Width)
                        {
                            rows = curBitmap.Height * ((double)_ledMControl.NbLedColumns / (double)curBitmap.Width);
                            cols = curBitmap.Width * ((double)_ledMControl.NbLedColumns / (double)curBitmap.Width);
                        }
                        using Bitmap newBitmap = new Bitmap(curBitmap, new System.Drawing.Size((int)cols, (int)rows));
                        // After truncation to whole pixels the scaled bitmap fits inside the
                        // matrix, which addBitmapToLayer needs because it indexes LedOnArray with
                        // the bitmap's coordinates.
                        addBitmapToLayer(newBitmap);
                        // A copy of the scaled bitmap is also written as image.jpeg in the
                        // process's current directory.
                        newBitmap.Save(System.IO.Directory.GetCurrentDirectory() + "\\image.jpeg");
                    }
                    catch (Exception ex)
                    {
                        // On any error the display is restored and the exception message is shown,
                        // and the handler returns before the completion popup.
                        this.LoadingIcon.Visibility = System.Windows.Visibility.Collapsed;
                        Imagedisplay.Visibility = Visibility.Visible;
                        popupMessageTimer(ex.Message, POPUPMESSAGE.timeLong, false);
                        return;
                    }
                }
                else
                {

                }
            }
            this.LoadingIcon.Visibility = System.Windows.Visibility.Collapsed;
            Imagedisplay.Visibility = Visibility.Visible;
            popupMessageTimer("Loading completed ", POPUPMESSAGE.timeShort, false);
        }

        /// <summary>
        /// Converts a bitmap into a new layer of the selected frame. Each pixel is classed as
        /// white, black, red, orange, green or blue and switches on the matching cell in one of six
        /// boolean grids. The layer's id is its position in the frame's layer list. The items get
        /// ids 0 to 5, plus an empty seventh item with id 6, and all are added to the matrix
        /// control before the layer becomes current.
        /// </summary>
        public void addBitmapToLayer(Bitmap img)
        {
            try
            {
                if (MyFrames.Count < 1) return;
                myLayer newLayer = new myLayer() { LayerID = MyFrames[listBoxFrames.SelectedIndex].layers.Count, isVisible = true };
                LedMatrixItem red = new LedMatrixItem(0, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Red, isVisible = true };
                LedMatrixItem blue = new LedMatrixItem(1, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Blue, isVisible = true };
                LedMatrixItem orange = new LedMatrixItem(2, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Orange, isVisible = true };
                LedMatrixItem green = new LedMatrixItem(3, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Green, isVisible = true };
                LedMatrixItem white = new LedMatrixItem(4, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.White, isVisible = true };
                LedMatrixItem black = new LedMatrixItem(5, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Black, isVisible = true };
                // i runs over x and j over y, so the grids are written as [row, column]; the
                // bitmap must be no larger than the matrix.
                for (int i = 0; i < img.Width; i++)
                {
                    for (int j = 0; j < img.Height; j++)
                    {
                        System.Drawing.Color color = img.GetPixel(i, j);
                        var hue = color.GetHue();
                        var saturation = color.GetSaturation();
                        var brightness = color.GetBrightness();
                        // White and black are decided from brightness and saturation before hue is
                        // examined. Pure red (255,0,0) has brightness 0.5 and saturation 1, misses
                        // both tests and lands in the red band at hue 0. Pure black has brightness
                        // 0 and saturation 0 and matches the black test through saturation == 0,
                        // while pure white has brightness 1 and goes white.
                        if (brightness > .65 || (saturation < .3 && brightness > .7) || (saturation == 0 && brightness > 65))
                        {
                            white.LedOnArray[j, i] = true;
                        }
                        else if ((brightness < .25 && brightness > 0) || (saturation == 0 && brightness < 66) || (saturation < .3 && brightness < .7 && brightness > .01))
                        {
                            black.LedOnArray[j, i] = true;
                        }
                        else
                        {
                            // GetHue returns 0 to 360 degrees. The bands are red below 10 or above
                            // 300, orange 10 up to 75, green 75 up to 155, and blue 155 to 300, so
                            // every hue, fractional ones too, falls into exactly one band.
                            if ((hue < 10 && hue > -1) || hue > 300)
                            {
                                red.LedOnArray[j, i] = true;
                            }
                            if (hue < 75 && hue >= 10)
                            {
                                orange.LedOnArray[j, i] = true;
                            }
                            if (hue < 155 && hue >= 75)
                            {
                                green.LedOnArray[j, i] = true;
                            }
                            if (hue <= 300 && hue >= 155)
                            {
                                blue.LedOnArray[j, i] = true;
                            }
                        }
                    }
                }
                // The seventh item starts with every LED off.
                LedMatrixItem newLayout = new LedMatrixItem(6, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Red, isVisible = true };
                _ledMControl.LedMatrixItem.Add(newLayout);
                _ledMControl.LedMatrixItem.Add(orange);
                _ledMControl.LedMatrixItem.Add(red);
                _ledMControl.LedMatrixItem.Add(green);
                _ledMControl.LedMatrixItem.Add(blue);
                _ledMControl.LedMatrixItem.Add(black);
                _ledMControl.LedMatrixItem.Add(white);
                _ledMControl.ReSortIDList();
                // curLayer becomes the new layer, so undo and redo now act on its items. The layer
                // list selects it by index, which equals its LayerID.
                curLayer = newLayer.LayerID;
                MyFrames[listBoxFrames.SelectedIndex].layers.Add(newLayer);
                listBoxLayers.SelectedIndex = newLayer.LayerID;
                updateImages();
            }
            catch { }

        }

        /// <summary>
        /// Performs the same conversion as addBitmapToLayer; the two bodies match line for line,
        /// including thresholds, item ids and the order in which items are added.
        /// </summary>
        public void addlayoutTolayer(Bitmap img)
        {
            try
            {
                if (MyFrames.Count < 1) return;
                myLayer newLayer = new myLayer() { LayerID = MyFrames[listBoxFrames.SelectedIndex].layers.Count, isVisible = true };
                LedMatrixItem red = new LedMatrixItem(0, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Red, isVisible = true };
                LedMatrixItem blue = new LedMatrixItem(1, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Blue, isVisible = true };
                LedMatrixItem orange = new LedMatrixItem(2, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Orange, isVisible = true };
                LedMatrixItem green = new LedMatrixItem(3, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Green, isVisible = true };
                LedMatrixItem white = new LedMatrixItem(4, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.White, isVisible = true };
                LedMatrixItem black = new LedMatrixItem(5, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Black, isVisible = true };
                for (int i = 0; i < img.Width; i++)
                {
                    for (int j = 0; j < img.Height; j++)
                    {
                        System.Drawing.Color color = img.GetPixel(i, j);
                        var hue = color.GetHue();
                        var saturation = color.GetSaturation();
                        var brightness = color.GetBrightness();
                        if (brightness > .65 || (saturation < .3 && brightness > .7) || (saturation == 0 && brightness > 65))
                        {
                            white.LedOnArray[j, i] = true;
                        }
                        else if ((brightness < .25 && brightness > 0) || (saturation == 0 && brightness < 66) || (saturation < .3 && brightness < .7 && brightness > .01))
                        {
                            black.LedOnArray[j, i] = true;
                        }
                        else
                        {
                            if ((hue < 10 && hue > -1) || hue > 300)
                            {
                                red.LedOnArray[j, i] = true;
                            }
                            if (hue < 75 && hue >= 10)
                            {
                                orange.LedOnArray[j, i] = true;
                            }
                            if (hue < 155 && hue >= 75)
                            {
                                green.LedOnArray[j, i] = true;
                            }
                            if (hue <= 300 && hue >= 155)
                            {
                                blue.LedOnArray[j, i] = true;
                            }
                        }
                    }
                }
                LedMatrixItem newLayout = new LedMatrixItem(6, newLayer.LayerID, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns]) { itemColor = System.Drawing.Color.Red, isVisible = true };
                _ledMControl.LedMatrixItem.Add(newLayout);
                _ledMControl.LedMatrixItem.Add(orange);
                _ledMControl.LedMatrixItem.Add(red);
                _ledMControl.LedMatrixItem.Add(green);
                _ledMControl.LedMatrixItem.Add(blue);
                _ledMControl.LedMatrixItem.Add(black);
                _ledMControl.LedMatrixItem.Add(white);
                _ledMControl.ReSortIDList();
                curLayer = newLayer.LayerID;
                MyFrames[listBoxFrames.SelectedIndex].layers.Add(newLayer);
                listBoxLayers.SelectedIndex = newLayer.LayerID;
                updateImages();
            }
            catch { }

        }

        private void listboxSymbols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void saveMessage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Exports every message to a folder the user picks. A working_derectory shorter than
            // 10 characters counts as not yet set and is derived from VMSFilePath.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (working_derectory.Length < 10)
                {
                    // Everything before the first "VMS Files" in VMSFilePath is kept and "VMS
                    // Files\Export_files" is appended, so a file under a folder named VMS Files
                    // points at an Export_files folder inside it. If VMSFilePath has no "VMS
                    // Files", the whole path is kept and the suffix is appended to it.
                    working_derectory = VMSFilePath.Split(new string[] { "VMS Files" }, StringSplitOptions.None)[0];

                    working_derectory += "VMS Files\\" + "Export_files";
                    try
                    {
                        // if not exist, create the wanted folder
                        if (!Directory.Exists(working_derectory))
                        {
                            DirectoryInfo di = Directory.CreateDirectory(working_derectory);
                        }
                    }
                    catch (IOException ioex)
                    {
                        // Folder creation errors are only written to the console, and the dialog
                        // still opens with that path.
                        Console.WriteLine(ioex.Message);
                    }
                }
                fbd.Description = "Open workspace folder";
                // The new-folder button is hidden, so the chosen export folder must already exist.
                fbd.ShowNewFolderButton = false;
                fbd.SelectedPath = working_derectory;
                try
                {
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            saveAllMessagesToVMSFile(fbd.SelectedPath);
                        }
                        catch (Exception ex)
                        {
                            Console.Write(ex.Message);
                        }
                    }
                }
                catch
                {
                    // If the first ShowDialog throws, the dialog is shown again with My Computer
                    // as its root folder.
                    fbd.RootFolder = Environment.SpecialFolder.MyComputer;
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            saveAllMessagesToVMSFile(fbd.SelectedPath);
                        }
                        catch (Exception ex)
                        {
                            Console.Write(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each message as its own binary file in folderPath, numbered 001, 002 and so on,
        /// after deleting every existing top-level file with the same extension there. The work
        /// runs on a thread-pool task, so popups from inside it go through Dispatcher.Invoke.
        /// </summary>
        public async void saveAllMessagesToVMSFile(string folderPath)
        {
            popupMessageOnOff("Saving Messages... Please Wait", true);
            string fileExtension = ".vms";
            // A 32 by 56 matrix uses .vms2 and every other size uses .vms.
            if (_ledMControl.NbLedRows == 32 && _ledMControl.NbLedColumns == 56)
                fileExtension = ".vms2";
            var failed = false;
            var saving = Task.Run(() =>
            {
                // Deleting first means a folder that held more messages than are now saved also
                // loses the extra numbered files.
                string[] filesPath = Directory.GetFiles(folderPath, ("*" + fileExtension), SearchOption.TopDirectoryOnly);
                foreach (string file in filesPath)
                {
                    File.Delete(file);
                }
                if (MyMessages.Count > 0)
                {
                    for (int i = 0; i < MyMessages.Count; i++)
                    {
                        byte[] bin;
                        bin = new byte[MyMessages[i].frames.Count * 1024];
                        bin = messageToByteArray(MyMessages[i]);
                        try
                        {
                            // ToString("D3") pads to three digits: index 0 becomes 001 and index
                            // 11 becomes 012. From the 1000th message on, the names grow to four
                            // digits.
                            System.IO.File.WriteAllBytes(folderPath + "\\" + (i + 1).ToString("D3") + fileExtension, bin);
                        }
                        catch
                        {
                            // One failed write marks the whole save as failed, but the loop goes
                            // on with the remaining messages.
                            failed = true;
                            Dispatcher.Invoke(() =>
                            {
                                popupMessageTimer("file error: " + folderPath + "\\" + (i + 1).ToString("D3") + fileExtension, POPUPMESSAGE.timeLong, false);
                            });
                        }
                    }
                }
            });
            try
            {
                // Awaiting resumes on the UI thread, so the catch below can show its popup without
                // going through Dispatcher.
                await saving;
            }
            catch (Exception ex)
            {
                // Caught here, a failure to list or delete the old files (or to build a message)
                // cannot escape this async void method.
                popupMessageTimer("file error: " + ex.Message, POPUPMESSAGE.timeLong, false);
                return;
            }
            // A file error already shown is not replaced by the success message.
            if (!failed) Dispatcher.Invoke(() =>
            {
                popupMessageTimer("Saved to " + folderPath, POPUPMESSAGE.timeMedium, false);
            });
        }

    }
}
