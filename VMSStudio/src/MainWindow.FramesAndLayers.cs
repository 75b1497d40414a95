/*
 * Edits the frames and layers of an LED-matrix message and builds messages from the frame list.
 * MyFrames holds the frames, each with its own layers and items lists, while the LED control holds
 * only the items of the frame on screen; an item's GroupId is its layer index, so layer IDs are
 * kept equal to list positions. Before the canvas changes frame, its items are written back into
 * the frame being left, and then the next frame's items are loaded. Layer reorders, removals,
 * drags and shifts change GroupId or location on the control's items, and then call updateImages
 * to redraw. Many handlers end in an empty catch, so a failure stops the action without a message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using SelectionMode = LedmatrixControl.SelectionMode;
using Microsoft.Win32;
using WPFCustomMessageBox;


namespace VMSStudio
{
    /// <inheritdoc />
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Packs every frame in MyFrames into one myMessage and stores it in MyMessages as a new,
        /// replacing or inserted entry. The choice comes from the dialog when messages already
        /// exist; otherwise the first message is created directly.
        /// </summary>
        private void ButtonAddFrameToMsg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read before the dialog opens, this is the index a replace writes to; with
                // nothing selected it is -1, the indexer throws, and the outer catch ends the
                // action.
                int sid = ListBoxMessage.SelectedIndex;
                if (MyFrames.Count > 0)
                {
                    // The canvas holds the selected frame's latest drawing; store it as saveVMSFile does.
                    try {
                        // With no frame selected the index is -1 and this throws; the inner catch
                        // lets the message still be built from the stored frames.
                        MyFrames[listBoxFrames.SelectedIndex].items = new List<LedMatrixItem>(_ledMControl.Items());
                    }
                    catch { }
                    if (MyMessages.Count > 0)
                    {

                        // Buttons map as Yes = "Create New", No = "OverWrite" and Cancel = "Insert
                        // Above", which is why the branches below test those results.
                        var s = CustomMessageBox.ShowYesNoCancel("Overwrite selected message or Create new message?",
                           "Save message", "Create New", "OverWrite", "Insert Above");

                        if (s == MessageBoxResult.Yes)
                        {
                            // IDs are 1-based positions: with 3 messages listed the new one gets
                            // MessageID 4.
                            var msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                                       { MessageID = ListBoxMessage.Items.Count + 1 };
                            foreach (var m in MyFrames)
                            {
                                // Each frame is rebuilt from its stored image by imgToFrame, so
                                // its ID and time are set again from the source frame on the next
                                // two lines.
                                var fTemp = (myFrame)DeepClone(imgToFrame(m.ledControlImage));
                                fTemp.FrameID = m.FrameID;
                                fTemp.FrameTime = m.FrameTime;
                                msg.frames.Add(fTemp);
                            }
                            MyMessages.Add(msg);
                            popupMessageTimer("Message created, added to the message list on the right panel.", 3, false);
                            // Rebinding and selecting the last entry shows the message just
                            // appended.
                            ListBoxMessage.ItemsSource = MyMessages;
                            ListBoxMessage.SelectedIndex = ListBoxMessage.Items.Count - 1;
                        }
                        if (s == MessageBoxResult.No)
                        {
                            // The replacement takes the selected message's 1-based position as its
                            // ID; the frames pass through DeepClone as they are, not rebuilt from
                            // their images.
                            var msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                            { MessageID = ListBoxMessage.SelectedIndex + 1 };
                            foreach (var m in MyFrames)
                            {
                                var fTemp = (myFrame)DeepClone(m);
                                msg.frames.Add(fTemp);
                            }
                            MyMessages[sid] = msg;
                            popupMessageTimer("Message: " + (sid + 1) + " is replaced.", 3, false);
                            ListBoxMessage.SelectedIndex = sid;
                            // Only the replace branch writes the file to VMSFilePath straight
                            // away.
                            saveVMSFile(VMSFilePath);
                        }
                        if (s == MessageBoxResult.Cancel)
                        {
                            var msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                            { MessageID = 0 };
                            // With a message selected, the new one is inserted at that index,
                            // which puts it above the selected one; with no selection it is
                            // appended.
                            if (MyMessages.Count > 0 && ListBoxMessage.SelectedIndex != -1)
                            {
                                 msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                                { MessageID = ListBoxMessage.SelectedIndex + 1 };
                                foreach (var m in MyFrames)
                                {
                                    var fTemp = (myFrame)DeepClone(imgToFrame(m.ledControlImage));
                                    fTemp.FrameID = m.FrameID;
                                    fTemp.FrameTime = m.FrameTime;
                                    msg.frames.Add(fTemp);
                                }
                                // Inserting at the selected index shifts the selected message and
                                // everything after it down by one before sortMessageList runs.
                                MyMessages.Insert(ListBoxMessage.SelectedIndex, msg);
                                sortMessageList();
                            }
                            else
                            {
                                 msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                                { MessageID = ListBoxMessage.Items.Count + 1 };
                                foreach (var m in MyFrames)
                                {
                                    var fTemp = (myFrame)DeepClone(imgToFrame(m.ledControlImage));
                                    fTemp.FrameID = m.FrameID;
                                    fTemp.FrameTime = m.FrameTime;
                                    msg.frames.Add(fTemp);
                                }
                                MyMessages.Add(msg);
                            }

                            popupMessageTimer("Message created, added to the message list on the right panel.", 3, false);
                            ListBoxMessage.ItemsSource = MyMessages;
                            // The last entry is selected in both the insert and the append case.
                            ListBoxMessage.SelectedIndex = ListBoxMessage.Items.Count - 1;
                        }

                    }
                    else
                    {
                        // No messages exist yet, so the first one is created without asking.
                        var msg = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                                    { MessageID = ListBoxMessage.Items.Count + 1 };

                        foreach (var m in MyFrames)
                        {
                            var fTemp = (myFrame)DeepClone(m);
                            msg.frames.Add(fTemp);
                        }
                        MyMessages.Add(msg);
                        popupMessageTimer("Message created, added to the message list on the right panel.", 3, false);
                        ListBoxMessage.ItemsSource = MyMessages;
                        ListBoxMessage.SelectedIndex = ListBoxMessage.Items.Count - 1;
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adds an empty frame with one background layer, first saving the canvas into the
        /// currently selected frame, then shows the new frame and its layers.
        /// </summary>
        private async void buttonAddFrame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refuses once the list holds 100 frames; at 99 frames a hundredth one is still
                // added.
                if (MyFrames.Count > 99)
                {
                    popupMessageTimer("Reached 99 frame limits, cannot add more frames.", 3, false);
                    return;
                }



                var itemsL = new List<LedMatrixItem>();


                MessageBoxResult result = MessageBoxResult.Yes;
                if (result == MessageBoxResult.None) return;

                if (result == MessageBoxResult.No)
                {
                    itemsL = BinarySerialization.LoadFileListItem(_ledMControl.Items(), "Frame");
                    if (itemsL == null) return;
                }

                // A new frame starts with the pen tool and single-item selection.
                radioToolBtnPen.IsChecked = true;
                myLedMatrixControl.SelectionDrawMode = SelectionMode.SingleItemSelect;

                // Writes the canvas items back into the selected frame before the canvas is
                // cleared; without this step the frame being left would lose its latest drawing.
                if (MyFrames.Count > 0)
                {
                    MyFrames[listBoxFrames.SelectedIndex].items.Clear();

                    foreach (var item in _ledMControl.Items())
                    {
                        MyFrames[listBoxFrames.SelectedIndex].items.Add(item);
                    }
                }
                // The canvas must be empty before the new frame's layer item is added, so the new
                // frame holds only its own items.
                _ledMControl.ClearAllItems();
                if (result == MessageBoxResult.No) _ledMControl.LoadListItems(itemsL);

                // Layer 0 is the background: an empty, full-size item at the origin tagged with
                // GroupId 0 becomes the active item.
                var nLayer = new myLayer { LayerID = 0, isVisible = true };
                _curItemId = await _ledMControl.AddEmptyLayerItem(nLayer.LayerID, _ledMControl.LedOnColor,
                    new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new System.Drawing.Point(0, 0));
                _ledMControl.ActiveItem = _curItemId;
                nLayer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, curLayer);
                // The frame list edits FrameTime; a time of 0 would hold the preview on this
                // frame, so it starts at 1 tick, as the import does for an unreadable time.
                var newFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                               { FrameID = listBoxFrames.Items.Count + 1, FrameTime = 1 };
                newFrame.ledControlImage = await _ledMControl.BuildFrameImage();
                newFrame.layers.Add(nLayer);
                newFrame.items = _ledMControl.Items();

                if (result == MessageBoxResult.No)
                {
                    var numberOfLayers = 0;
                    foreach (var item in itemsL)
                    {
                        if (item.GroupId > numberOfLayers) numberOfLayers = item.GroupId;
                    }

                    for (var i = 0; i < numberOfLayers; i++)
                    {
                        var _nLayer = new myLayer { LayerID = (i + 1), isVisible = true };
                        nLayer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, _nLayer.LayerID);
                        newFrame.layers.Add(_nLayer);
                    }

                }

                // A separate list holding the control's items, so adding to or removing from the
                // control's list later does not change this frame's list.
                newFrame.items = new List<LedMatrixItem>(_ledMControl.Items());

                MyFrames.Add(newFrame);
                listBoxFrames.ItemsSource = MyFrames;
                // Clearing ItemsSource first makes the list box rebind to the new frame's layers
                // even when it was bound before.
                listBoxLayers.ItemsSource = null;
                listBoxLayers.ItemsSource = (MyFrames[MyFrames.Count - 1].layers); //update the listbox with the selected frame layers collection
                // The new frame's ID is its 1-based position, so ID - 1 selects it: with 4 frames
                // it gets ID 5 and index 4 is selected.
                listBoxFrames.SelectedIndex = newFrame.FrameID - 1;
                // Marks the new frame as the one the canvas belongs to, so the next frame switch
                // saves the canvas into it.
                prevSelectedFrame = listBoxFrames.SelectedIndex;

                listBoxLayers.SelectedIndex = nLayer.LayerID;
                curLayer = nLayer.LayerID;
                _ledMControl.Invalidate();
                _ledMControl.Refresh();
                // Rebuilt after the refresh so the frame's image shows the new empty layer.
                MyFrames[MyFrames.Count - 1].ledControlImage = await _ledMControl.BuildFrameImage();
                updateImages();
                drawingTipsLabel.Text = "";
            }
            catch
            {
            }
        }
        /// <summary>
        /// After confirmation, removes the selected frame, renumbers the frames after it, and moves
        /// the selection to the previous frame.
        /// </summary>
        private void buttonRemoveFrame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyFrames.Count < 1) return;
                var removeFrame =
                    CustomMessageBox.ShowYesNo("Removing selected Frame", "Remove Frames", "Okay", "Cancel");
                if (removeFrame == MessageBoxResult.Yes)
                {
                    int x;
                    int selectedIndex = listBoxFrames.SelectedIndex;
                    // Each frame from the selected one onward gets its index as ID, one less than
                    // its 1-based position; once the selected frame is gone they match positions
                    // again. Example: removing index 1 of IDs 1,2,3 leaves IDs 1,2.
                    for (x = listBoxFrames.SelectedIndex; x < MyFrames.Count; x++)
                    {
                        MyFrames[x].FrameID = x;
                    }
                    MyFrames.Remove((myFrame)listBoxFrames.SelectedItem);
                    // Steps the selection back one frame; removing the first frame gives -1, which
                    // the next line turns into 0 while frames remain.
                    listBoxFrames.SelectedIndex = selectedIndex - 1;
                    if (MyFrames.Count > 0 && listBoxFrames.SelectedIndex < 0)
                        listBoxFrames.SelectedIndex = 0;

                    // True skips writing the canvas back, since the canvas still holds the removed
                    // frame's items.
                    changeSelectedFrame(true);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Appends a layer to the selected frame and makes it current: its ID is the layer count,
        /// so with layers 0 to 2 the new one is 3.
        /// </summary>
        public async void addNewLayer()
        {
            try
            {
                if (MyFrames.Count > 0)
                {
                    var nLayer = new myLayer
                                 { LayerID = MyFrames[listBoxFrames.SelectedIndex].layers.Count, isVisible = true };
                    curLayer = nLayer.LayerID;
                    // The new layer gets an empty item the size of the matrix, tagged with the
                    // layer's ID as its group, so the layer holds an item that can be selected and
                    // drawn on.
                    _curItemId = await _ledMControl.AddEmptyLayerItem(nLayer.LayerID, _ledMControl.LedOnColor,
                        new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new System.Drawing.Point(0, 0));
                    nLayer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, curLayer);
                    MyFrames[listBoxFrames.SelectedIndex].layers.Add(nLayer);
                    _ledMControl.ActiveItem = _curItemId;
                    listBoxLayers.SelectedIndex = nLayer.LayerID;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the selected layer one place toward the background by swapping GroupId with the
        /// layer before it; example: with layer 2 selected, group 1 items become 2 and group 2
        /// items become 1.
        /// </summary>
        private void buttonUpLayers_Click(object sender, RoutedEventArgs e)
        {
            curLayer = listBoxLayers.SelectedIndex;

            if (curLayer < 1) return; //if layer equal to 0, then it's the background

            foreach (var item in _ledMControl.Items())
            {
                // The else makes sure an item just moved from curLayer-1 to curLayer is not moved
                // straight back in the same pass.
                if (item.GroupId == (curLayer - 1)) item.GroupId++;
                else if (item.GroupId == curLayer) item.GroupId--;
            }
            _ledMControl.ReSortIDList();
            updateImages();

            // The selection follows the moved layer to its new index.
            listBoxLayers.SelectedIndex = curLayer - 1;
            curLayer = listBoxLayers.SelectedIndex;
        }
        /// <summary>
        /// Moves the selected layer one place away from the background by swapping GroupId with the
        /// next layer.
        /// </summary>
        private void buttonDownLayers_Click(object sender, RoutedEventArgs e)
        {
            curLayer = listBoxLayers.SelectedIndex;

            //prevent going out of index.

            if (curLayer < 0 || listBoxLayers.SelectedIndex > (MyFrames[listBoxFrames.SelectedIndex].layers.Count - 2)) return;

            foreach (var item in _ledMControl.Items())
            {
                if (item.GroupId == curLayer) item.GroupId++;
                else if (item.GroupId == (curLayer + 1)) item.GroupId--;
            }
            _ledMControl.ReSortIDList();
            updateImages();

            listBoxLayers.SelectedIndex = curLayer + 1;
            curLayer = listBoxLayers.SelectedIndex;
        }
        private void buttonAddLayers_Click(object sender, RoutedEventArgs e)
        {
            addNewLayer();
        }
        /// <summary>
        /// Deletes the selected layer from the selected frame and its items from the control,
        /// provided the frame keeps at least one layer.
        /// </summary>
        private void buttonRemoveLayer_Click(object sender, RoutedEventArgs e)
        {
            curLayer = listBoxLayers.SelectedIndex;
            try
            {
                if (MyFrames.Count > 0 && (MyFrames[listBoxFrames.SelectedIndex].layers.Count > 1) && listBoxLayers.SelectedIndex > -1)
                {
                    curLayer = listBoxLayers.SelectedIndex;
                    MyFrames[listBoxFrames.SelectedIndex].layers.RemoveAt(curLayer);

                    // ToArray takes a snapshot, so items can be removed from the control's list
                    // while looping. Items in higher groups move down one: removing layer 1 of 0
                    // to 3 turns groups 2 and 3 into 1 and 2.
                    foreach (var x in _ledMControl.Items().Where(
                        LedMatrixItem =>
                            LedMatrixItem.GroupId == curLayer || LedMatrixItem.GroupId > curLayer).ToArray())
                    {
                        if (x.GroupId == curLayer) _ledMControl.Items().Remove(x);
                        if (x.GroupId > curLayer) x.GroupId--;
                    }
                    // The selection moves to the layer below the removed one, never under 0.
                    curLayer--; if (curLayer < 1) curLayer = 0;
                    listBoxLayers.SelectedIndex = curLayer;

                    // Renumbers LayerIDs to match list positions again, as the GroupIds were
                    // shifted above.
                    var i = 0;
                    foreach (var m in MyFrames[listBoxFrames.SelectedIndex].layers)
                    {
                        m.LayerID = i;
                        i++;
                    }
                    _ledMControl.ReSortIDList();
                    updateImages();
                }
                else
                {
                    popupMessageTimer("Invalid layer is selected, can not delete.", 3, false);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// A click on the frame list refreshes the images and then switches the canvas to the
        /// clicked frame.
        /// </summary>
        private void listBoxFrames_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (listBoxFrames.HasItems)
            {
                updateImages();
                changeSelectedFrame(false);
            }
        }
        /// <summary>
        /// Switches the canvas to the frame selected in the list: saves the canvas into
        /// prevSelectedFrame unless that frame was removed, then loads the new frame's items and
        /// layers. With no frames left it empties the canvas.
        /// </summary>
        private async void changeSelectedFrame(bool isFrameRemoved)
        {
            try
            {
                if (MyFrames.Count > 0)
                {
                    currentFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                                   { FrameID = listBoxFrames.SelectedIndex + 1 };
                    // The bounds check guards against a prevSelectedFrame left past the end of the
                    // list.
                    if (prevSelectedFrame > -1 && prevSelectedFrame < MyFrames.Count && isFrameRemoved == false)
                    {
                        MyFrames[prevSelectedFrame].items.Clear();
                        foreach (var item in _ledMControl.Items())
                        {
                            MyFrames[prevSelectedFrame].items.Add(item);
                        }
                    }
                    // Recorded before loading, so the next switch writes the canvas back into this
                    // frame.
                    prevSelectedFrame = listBoxFrames.SelectedIndex;
                    currentFrame = (myFrame)DeepClone(MyFrames[listBoxFrames.SelectedIndex]);
                    // The canvas gets the items of the DeepClone of the selected frame; edits made
                    // on the canvas reach the frame only when they are written back on the next
                    // switch.
                    _ledMControl.LoadListItems(currentFrame.items);
                    listBoxLayers.ItemsSource = null;
                    listBoxLayers.ItemsSource = MyFrames[listBoxFrames.SelectedIndex].layers;
                    // The last layer, the top one, becomes selected and current.
                    listBoxLayers.SelectedIndex = MyFrames[listBoxFrames.SelectedIndex].layers.Count - 1;
                    curLayer = MyFrames[listBoxFrames.SelectedIndex].layers.Count - 1;

                    updateImages();
                }
                else
                {
                    _ledMControl.ClearAllItems();
                    // -1 means no active item on the now empty canvas.
                    _ledMControl.ActiveItem = -1;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Makes the first item of the clicked layer the active item; if the layer has none, the
        /// previous _curItemId stays active. A text item also loads its text and font into the text
        /// tools.
        /// </summary>
        private void listBoxLayers_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                curLayer = listBoxLayers.SelectedIndex;
                foreach (var i in _ledMControl.Items())
                {
                    if (i.GroupId == curLayer)
                    {

                        _curItemId = i.GetId();
                        _ledMControl.ActiveItem = _curItemId;
                        break;
                    }
                }
                _ledMControl.ActiveItem = _curItemId;
                if (_ledMControl.GetItemType(_curItemId) == ItemType.Text)
                {
                    var txt = (string)DeepClone(_ledMControl.GetItemText(_curItemId));
                    var f = (System.Drawing.Font)DeepClone(_ledMControl.GetItemFont(_curItemId));
                    selectedFont.font = f;
                    textBox.Text = txt;
                    // The size list is matched by whole numbers, so a 12.5 size selects 12.
                    comboBoxFontSize.SelectedItem = (int)f.Size;
                    comboBoxFontFam.SelectedItem = new System.Windows.Media.FontFamily(f.Name);
                    checkBoxBoldText.IsChecked = f.Bold;
                    checkBoxItalicText.IsChecked = f.Italic;
                    checkBoxULText.IsChecked = f.Underline;
                    toolSelected = "Text";
                    EditTextSection.IsEnabled = true;
                    radioToolBtnText.IsChecked = true;
                }
                else EditTextSection.IsEnabled = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends a drag: -1 makes the next drag pick the top layer under the cursor again.
        /// </summary>
        private void DOTBOARD_MouseUp(object sender, EventArgs e)
        {
            Leftdown = false;
            selectedlayer = -1;
            RightDown = false;
        }
        /// <summary>
        /// Finds the highest layer with a lit LED at matrix point (x, y) and raises selectedlayer
        /// to it. The point is turned into item-local indices; example: an item at (10,5) and the
        /// point (12,7) read LedOnArray[2,2].
        /// </summary>
        private void select_topLayer(int x, int y)
        {
            foreach (var item in _ledMControl.LedMatrixItem)
            {
                var itemLoc = item.GetLocation();
                var yOfst = y - itemLoc.Y;
                var xOfst = x - itemLoc.X;
                try
                {
                    // A point outside an item's array throws, and the empty catch skips that item.
                    if (item.LedOnArray[yOfst, xOfst])
                    {
                        if (item.GroupId > selectedlayer)
                            selectedlayer = item.GroupId;
                    }
                }
                catch
                {
                }
            }

        }
        /// <summary>
        /// Handles pointer movement: a right drag clears LEDs, and a left drag in Move mode moves
        /// the top layer under the cursor. The first move of a drag only picks the layer; later
        /// moves shift it by the distance since the last event.
        /// </summary>
        private void moveImage(int x, int y)
        {
            if (RightDown) insertBlackdots(x, y);

            // Outside a left drag in Move mode only the position is tracked, so the first real
            // move does not jump by a stale distance.
            if (Leftdown == false || myLedMatrixControl.SelectionDrawMode != SelectionMode.Move)
            {
                last_x = x;
                last_y = y;
                return;
            }

            // If no lit LED is under the point, selectedlayer stays -1 and the next move tries
            // again.
            if (selectedlayer == -1) select_topLayer(x, y);
            else
            {
                try
                {
                    if (curLayer > -1)
                    {
                        curLayer = selectedlayer;
                        listBoxLayers.SelectedIndex = selectedlayer;
                        foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == selectedlayer).ToArray())
                        {
                            var itemLoc = item.GetLocation();
                            // Adds the step x - last_x to X, and likewise for Y; equal coordinates
                            // leave it unchanged. Example: from (10,10) to (13,8) moves the layer
                            // 3 right and 2 up.
                            if (last_x > x) itemLoc.X -= last_x - x;
                            else if (last_x < x) itemLoc.X += x - last_x;

                            if (last_y > y) itemLoc.Y -= last_y - y;
                            else if (last_y < y) itemLoc.Y += y - last_y;

                            item.SetLocation(itemLoc);

                        }

                        updateImages();
                    }
                }
                catch
                {
                }
            }

            // Updated on every event, so each move shifts only by its own step.
            last_x = x;
            last_y = y;
        }
        /// <summary>
        /// Turns off the LED at matrix point (x, y) in every item on the canvas, whatever its
        /// layer, then redraws.
        /// </summary>
        private void insertBlackdots(int x, int y)
        {
            if (curLayer > -1)
            {
                foreach (var item in _ledMControl.Items())
                {
                    var itemLoc = item.GetLocation();
                    var yOfst = y - itemLoc.Y;
                    var xOfst = x - itemLoc.X;
                    try
                    {
                        // Points outside an item throw here and are skipped by the empty catch.
                        item.LedOnArray[yOfst, xOfst] = false;
                    }
                    catch
                    {
                    }
                }
                updateImages();
            }
        }

        //Scroll the whole selected layer in the selected direction : LEFT -UP - RIGHT - DOWN
        private void buttonCenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (curLayer > -1)
                {
                    foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == curLayer).ToArray())
                    {
                        var size = item.GetSize();
                        // Starts at (0,0), so a zero width or height leaves that axis at 0 instead
                        // of centring it.
                        var itemLoc = new System.Drawing.Point();
                        if (item.GetType() == ItemType.Text)
                        {
                            size.Width = item.GetSize().Width;
                            size.Height = item.GetSize().Height;

                        }
                        if (size.Width > 0)
                        {
                            // Centres in whole LEDs with integer division; example: 96 columns and
                            // width 40 give X = 48-20 = 28; content wider than the sign gets a
                            // negative offset, so it overhangs both edges equally.
                            itemLoc.X = (_ledMControl.NbLedColumns / 2) - (size.Width / 2);
                        }
                        if (size.Height > 0)
                        {
                            // Same integer centring on rows: 32 rows and height 16 give Y = 16 - 8
                            // = 8.
                            itemLoc.Y = (_ledMControl.NbLedRows / 2) - (size.Height / 2);
                        }
                        item.SetLocation(itemLoc);
                    }

                    updateImages();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Shifts every item of the current layer up; the step is the shift list index plus one, so
        /// index 0 moves 1 LED and index 4 moves 5. Nothing keeps items on the matrix.
        /// </summary>
        private void buttonUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (curLayer > -1)
                {
                    foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == curLayer).ToArray())
                    {
                        var itemLoc = item.GetLocation();
                        itemLoc.Y -= comboboxShiftSteps.SelectedIndex + 1;

                        item.SetLocation(itemLoc);
                    }
                    updateImages();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same shift as buttonUp_Click, but toward the left by lowering X.
        /// </summary>
        private void buttonLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (curLayer > -1)
                {
                    foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == curLayer).ToArray())
                    {
                        var itemLoc = item.GetLocation();
                        itemLoc.X -= comboboxShiftSteps.SelectedIndex + 1;

                        item.SetLocation(itemLoc);
                    }
                    updateImages();
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Same shift as buttonUp_Click, but toward the right by raising X.
        /// </summary>
        private void buttonRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (curLayer > -1)
                {
                    foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == curLayer).ToArray())
                    {
                        var itemLoc = item.GetLocation();
                        itemLoc.X += comboboxShiftSteps.SelectedIndex + 1;

                        item.SetLocation(itemLoc);
                    }
                    updateImages();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same shift as buttonUp_Click, but downward by raising Y.
        /// </summary>
        private void buttonDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (curLayer > -1)
                {
                    foreach (var item in _ledMControl.Items().Where(LedMatrixItem => LedMatrixItem.GroupId == curLayer).ToArray())
                    {
                        var itemLoc = item.GetLocation();
                        itemLoc.Y += comboboxShiftSteps.SelectedIndex + 1;

                        item.SetLocation(itemLoc);
                    }
                    updateImages();
                }
            }
            catch
            {
            }
        }

        //Layer Settings.
        private async void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chkbox = (CheckBox)sender;
            // The check box sits in a layer's row, which clicking it does not select, so the
            // layer comes from the row and not from curLayer.
            foreach (var item in _ledMControl.Items())
            {
                if (item.GroupId == ((myLayer)chkbox.DataContext).LayerID)
                {
                    // Only the items' isVisible flag changes; the layer stays in the list and
                    // keeps its items.
                    item.isVisible = chkbox.IsChecked.Value;
                }
            }
            // Rebuilds the selected frame's image after the visibility change, then redraws the
            // canvas.
            if (MyFrames.Count > 0) MyFrames[listBoxFrames.SelectedIndex].ledControlImage = await _ledMControl.BuildFrameImage();
            _ledMControl.Invalidate();
            _ledMControl.Refresh();
        }
        /// <summary>
        /// When the Frames tab is clicked, rebuilds the selected frame's image from the canvas,
        /// provided that frame has items.
        /// </summary>
        private async void TabItemFrames_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MyFrames.Count > 0 && MyFrames[listBoxFrames.SelectedIndex].items.Count > 0)
                    MyFrames[listBoxFrames.SelectedIndex].ledControlImage =
                        await _ledMControl.BuildFrameImage();
            }
            catch
            {
            }
        }

        //Radiobuttons checked, unchecked events.
        private void radioToolBtnText_Checked(object sender, RoutedEventArgs e)
        {
            // Loads the active item's text into the text box only when it is a text item, so
            // switching tools on another item keeps the box unchanged.
            if (_ledMControl.GetItemType(_curItemId) == ItemType.Text)
                textBox.Text = _ledMControl.GetItemText(_curItemId);
            toolSelected = "Text";
            _ledMControl.SelectionDrawMode = SelectionMode.Text;
            EditTextSection.Visibility = Visibility.Visible;
        }
        private void radioToolBtnText_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing toolSelected and hiding the section leaves text mode.
            toolSelected = "";
            EditTextSection.IsEnabled = false;
            EditTextSection.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Adds text as a new top layer: a layer with a placeholder item is made as in addNewLayer,
        /// then the placeholder is swapped for a text item rendered from the selected font.
        /// </summary>
        private async void buttonAddText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lastAddedText = textBox.Text;

                if (textBox.Text != "" && MyFrames.Count > 0)
                {
                    var nLayer = new myLayer
                                 { LayerID = MyFrames[listBoxFrames.SelectedIndex].layers.Count, isVisible = true };
                    curLayer = nLayer.LayerID;
                    _curItemId = await _ledMControl.AddEmptyLayerItem(nLayer.LayerID, _ledMControl.LedOnColor,
                        new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new System.Drawing.Point(0, 0));
                    var placeholder = _ledMControl.Items()[_curItemId];
                    nLayer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, curLayer);
                    MyFrames[listBoxFrames.SelectedIndex].layers.Add(nLayer);
                    _ledMControl.ActiveItem = _curItemId;
                    listBoxLayers.SelectedIndex = nLayer.LayerID;

                    // GenericTypographic lays out text without the extra padding of the default
                    // format, and GraphicsUnit.Pixel makes the font size count pixels rather than
                    // points.
                    _stringFormat = new StringFormat(StringFormat.GenericTypographic);
                    var fnt = new System.Drawing.Font(selectedFont.getfont().FontFamily, selectedFont.getfont().Size,
                        selectedFont.getfont().Style, GraphicsUnit.Pixel);
                    var textBitmap = await GetFormattedTextBitmap(selectedFont.text, fnt, selectedFont.fontStyle, System.Windows.TextAlignment.Left);
                    // Removes the placeholder just added; the text item added next takes over the
                    // new layer.
                    _ledMControl.Items().Remove(placeholder);
                    _ledMControl.ReSortIDList();
                    var seg = default(MatrixSegment);
                    // The text item keeps the new layer's ID as its group and starts at column 0,
                    // row newTextStartingY.
                    _curItemId = await _ledMControl.AddTextItem(_ledMControl.LedOnColor, selectedFont.text, curLayer, new System.Drawing.Point(0, newTextStartingY), ItemDirection.Left, ItemSpeed.Normal, textBitmap, fnt, _stringFormat, seg);
                    // Alternates the start row for the next text: after row 0 the next starts at
                    // 10, and after 10 it goes back to 0.
                    if (newTextStartingY > 5) newTextStartingY = 0;
                    else newTextStartingY = 10;
                    _ledMControl.ActiveItem = _curItemId;
                    listBoxLayers.ItemsSource = null;
                    listBoxLayers.ItemsSource = (MyFrames[listBoxFrames.SelectedIndex].layers);

                    MyFrames[listBoxFrames.SelectedIndex].ledControlImage = await _ledMControl.BuildFrameImage();
                    _ledMControl.Invalidate();
                    _ledMControl.Refresh();
                    tempLedMatrixItem.Clear();
                    updateImages();
                }
            }
            catch (Exception em)
            {
                // Unlike most handlers here, a failure is shown to the user in a popup.
                popupMessageTimer(em.Message, POPUPMESSAGE.timeLong, false);
            }
        }

        //Listbox Selection changed
        private void listBoxFrames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With frames present, editing resets to the pen tool and single-item selection and
            // the Layers tab is enabled; with none, the canvas cannot be selected and the tab is
            // disabled.
            if (MyFrames.Count > 0)
            {
                radioToolBtnPen.IsChecked = true;
                _ledMControl.SelectionDrawMode = SelectionMode.SingleItemSelect;
                layersTabItem.Header = "Layers";
                layersTabItem.IsEnabled = true;
            }
            else
            {
                _ledMControl.SelectionDrawMode = SelectionMode.NotSelectable;
                layersTabItem.IsEnabled = false;
            }
        }

        private void listBoxLayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Text editing is enabled only when the item in _curItemId, as it stands at this
            // point, is a text item.
            if (_ledMControl.GetItemType(_curItemId) == ItemType.Text) EditTextSection.IsEnabled = true;
            else EditTextSection.IsEnabled = false;
        }
    }
}
