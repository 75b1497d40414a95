/*
 * Drives the sign-control tab of the main window. The shared local list MyMessages feeds the list
 * boxes, two print previews and the messages staged for a sign, and importMessages holds messages
 * loaded from a workspace folder until checked ones are copied into MyMessages. Most sign actions
 * go through selectedClient in a fixed order: a ToBeSent field (message, on/off flag, message
 * number or schedule) is filled first, then sendCommand is called with the command number as a
 * string, so the staged value travels with that command. Selecting a sign rebinds the status panel
 * and its lists, while adding, removing and connecting go through myVmsClientsContainer and the
 * selected client. Helpers also swap one colour in the current frame image and preview built text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using LedmatrixControl.VMSStudioClasses;
using VMSNetworkClassLib;
using static VMSNetworkClassLib.VMSClient;
using static VMSNetworkClassLib.VMSCommandsService;


namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void VMSControlTab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The source is reassigned on every left-button release over the tab, so the list
            // picks up a MyMessages collection that was replaced elsewhere.
            controlListBoxMessage.ItemsSource = MyMessages;
        }

        private void controlListBoxMessage_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Wheel up (positive Delta) moves the selection one item up, and wheel down moves
                // it one down; the ±10 threshold ignores tiny deltas, and a list of one item never
                // moves.
                if (e.Delta > 10 && MyMessages.Count > 1 && controlListBoxMessage.SelectedIndex > 0)
                {
                    controlListBoxMessage.SelectedIndex--;
                    controlListBoxMessage.ScrollIntoView(controlListBoxMessage.SelectedItem);
                }
                else if (e.Delta < -10 && MyMessages.Count > 1 && controlListBoxMessage.SelectedIndex < MyMessages.Count - 1)
                {
                    controlListBoxMessage.SelectedIndex++;
                    controlListBoxMessage.ScrollIntoView(controlListBoxMessage.SelectedItem);
                }
                // Marking the event handled stops the ListBox from scrolling by itself, so one
                // wheel notch always means one item, and any exception is swallowed.
                e.Handled = true;
            }
            catch { }
        }

        private void ListBoxMessage_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Same one-step wheel selection for the editor message list; its bounds are taken
                // from MyMessages, the collection that AddToLsitBtn_Click binds to this list.
                if (e.Delta > 10 && MyMessages.Count > 1 && ListBoxMessage.SelectedIndex > 0)
                {
                    ListBoxMessage.SelectedIndex--;
                    ListBoxMessage.ScrollIntoView(ListBoxMessage.SelectedItem);
                }
                else if (e.Delta < -10 && MyMessages.Count > 1 && ListBoxMessage.SelectedIndex < MyMessages.Count - 1)
                {

                    ListBoxMessage.SelectedIndex++;

                    ListBoxMessage.ScrollIntoView(ListBoxMessage.SelectedItem);
                }
                e.Handled = true;
            }
            catch { }
        }

        private void listboxSymbols_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Same stepping for the symbol list, bounded by the mySymbols count.
                if (e.Delta > 10 && mySymbols.Count > 1 && listboxSymbols.SelectedIndex > 0)
                {
                    listboxSymbols.SelectedIndex--;
                    listboxSymbols.ScrollIntoView(listboxSymbols.SelectedItem);
                }
                else if (e.Delta < -10 && mySymbols.Count > 1 && listboxSymbols.SelectedIndex < mySymbols.Count - 1)
                {
                    listboxSymbols.SelectedIndex++;
                    listboxSymbols.ScrollIntoView(listboxSymbols.SelectedItem);
                }
                e.Handled = true;
            }
            catch { }
        }

        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            // The Print button uses the paged layout with at most two frames per row, not the
            // one-row-per-message layout of viewAllMessage.
            printMessage();
        }

        /// <summary>
        /// Builds a preview with one row per message: its ID followed by every frame image side by
        /// side in a single 750-wide panel, however many frames there are.
        /// </summary>
        private void viewAllMessage()
        {
            try
            {
                int i = 0;

                // Page size is given in centimetres and converted by CmToPx; the column width
                // matches the 750-wide row panels.
                FlowDocument printDoc = new FlowDocument
                {
                    PageWidth = CmToPx(22),
                    PageHeight = CmToPx(27),

                    ColumnGap = 5,
                    ColumnWidth = 750
                };


                Paragraph title = new Paragraph(new Run("VMS Message List"));
                title.FontSize = 18;

                printDoc.Blocks.Add(title);

                foreach (myMessage msg in MyMessages)
                {
                    i = 0;
                    StackPanel msgLinePanel = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Height = 50,
                        Width = 750,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(0, 2, 0, 2),

                    };
                    // The ID column has MinWidth 30 so the frame images of every row start at a
                    // similar position.
                    msgLinePanel.Children.Add(new TextBlock { Text = msg.MessageID.ToString(), MinWidth = 30 });

                    foreach (myFrame frm in msg.frames)
                    {
                        i++;
                        Image msgImage = new Image { Margin = new Thickness(2, 0, 2, 0) };

                        msgImage.Source = frm.FrameImage;

                        msgLinePanel.Children.Add(msgImage);


                    }
                    // The panel cannot take keyboard focus, so tabbing through the viewer skips
                    // the embedded rows.
                    msgLinePanel.Focusable = false;
                    // A StackPanel is a UI element, not a flow block, so it must be wrapped in a
                    // BlockUIContainer to sit in the FlowDocument.
                    printDoc.Blocks.Add(new BlockUIContainer(msgLinePanel));

                }

                // The preview window is opened without blocking, 50 units shorter than the main
                // window and centred on screen.
                WindowPrint printWindow = new WindowPrint();
                printWindow.setFlowDocViewer(printDoc);
                printWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                printWindow.Height = this.Height - 50;
                printWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                printWindow.Show();
            }
            catch { }

        }
        /// <summary>
        /// Builds the printable list with the same title and page size, but splits each message
        /// into rows of at most two frames so rows fit the 250-wide column.
        /// </summary>
        private void printMessage()
        {
            try
            {
                int i = 0;

                FlowDocument printDoc = new FlowDocument
                {
                    PageWidth = CmToPx(22),
                    PageHeight = CmToPx(27),

                    ColumnGap = 5,
                    ColumnWidth = 250
                };


                Paragraph title = new Paragraph(new Run("VMS Message List"));
                title.FontSize = 18;
                printDoc.Blocks.Add(title);

                foreach (myMessage msg in MyMessages)
                {
                    i = 0;
                    // The first row of a message starts with its ID; continuation rows get a left
                    // margin of 30, matching the ID column width, so their frames line up under
                    // the first row's frames.
                    StackPanel msgLinePanel = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Height = 50,
                        Width = 250,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment=HorizontalAlignment.Left,
                        Margin=new Thickness(0,2,0,2),

                    };
                    msgLinePanel.Children.Add(new TextBlock { Text = msg.MessageID.ToString(), MinWidth = 30 });

                    foreach (myFrame frm in msg.frames)
                    {
                        i++;
                        Image msgImage = new Image { Margin=new Thickness(2,0,2,0)};

                        msgImage.Source = frm.FrameImage;

                        msgLinePanel.Children.Add(msgImage);

                        // Every second frame closes the current row and opens a new, indented one.
                        // With 3 frames: frames 1 and 2 go into the first row, which is added at i
                        // = 2; frame 3 goes into a new row, which is added after the loop because
                        // 3 is odd.
                        if (i > 1 & i % 2 == 0) 
                        {
                            printDoc.Blocks.Add(new BlockUIContainer(msgLinePanel));

                            msgLinePanel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Height = 50,
                                Width=250,
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Margin=new Thickness(30,2,0,2)
                            };
                        }

                    }
                    // An odd count means the last row holds one unflushed frame; with an even
                    // count the fresh row is empty and is dropped. A message with no frames leaves
                    // i at 0, so not even its ID row is added.
                    if( i%2 == 1) printDoc.Blocks.Add(new BlockUIContainer(msgLinePanel));

                }

                WindowPrint printWindow = new WindowPrint();
                // This preview passes the document to the window's setFlowDocReader, unlike
                // viewAllMessage, which uses setFlowDocViewer.
                printWindow.setFlowDocReader(printDoc);
                printWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                printWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                printWindow.Height=this.Height-50;
                printWindow.Show();
            }
            catch { }
            
        }

        private void controlListBoxMessage_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse release on the local list shows the chosen message through the shared
            // previewMessage, as the sign-message list does.
            previewMessage((ListBox)sender);
        }

        private void addVMSButton_Click(object sender, RoutedEventArgs e)
        {
            // Accepts the entry only if the IMEI text has more than 5 characters and the endpoint
            // splits on ':' into exactly two parts, as in host:port.
            if ((IMEIStringTextBox.Text != null) & (IMEIStringTextBox.Text.Length > 5) & (IPEndPointTextBox.Text != null))
            {
                string[] ipPort = IPEndPointTextBox.Text.Split(':');

                if (ipPort.Length == 2)
                {
                    // The password is left-padded with spaces to 20 characters, so "abc" becomes
                    // 17 spaces then "abc"; PadLeft never shortens a longer password. When
                    // addMyVMS returns false, nothing is logged and the fields keep their text.
                    if (myVmsClientsContainer.addMyVMS(IMEIStringTextBox.Text, IPEndPointTextBox.Text, passwordTextBox.Text.PadLeft(20, ' ')))
                    {
                        // The new sign is taken to be the last in myVMSList; it is selected and
                        // bound to the status panel, and the input boxes are cleared for the next
                        // entry.
                        ListBoxVMS.ItemsSource = myVmsClientsContainer.myVMSList;
                        ListBoxVMS.SelectedIndex = myVmsClientsContainer.myVMSList.Count - 1;
                        statusLayoutRoot.DataContext = myVmsClientsContainer.myVMSList[myVmsClientsContainer.myVMSList.Count - 1];
                        IMEIStringTextBox.Clear();
                        IPEndPointTextBox.Clear();
                        passwordTextBox.Clear();
                      
                    }
                }
                else
                {
                    messageLogBox.AppendText("Incorrect IP, maybe missing port number.\n");
                }
            }
            else
            {
                messageLogBox.AppendText("Invalid IMEI or IP.\n");

            }
        }

        private void ListBoxVMS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected sign is the one the controls act on; the status panel and its lists
            // show it.
            selectedClient = (VMSClient)ListBoxVMS.SelectedItem;
            statusLayoutRoot.DataContext = selectedClient;
            // When the selection is cleared, as after a removal, the ?. operators set all three
            // bindings to null, emptying the image and both lists.
            selectedVMSImageLayout.DataContext = selectedClient?.selectedMessage;
            ListBoxVMSMessages.ItemsSource = selectedClient?.remoteVMSMessages;
            listBoxSchedule.ItemsSource = selectedClient?.VMSScheduleList;
        }




        private void ListBoxVMS_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void RemoveVMSBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try 
            { 
                // A missing container or an empty device list returns quietly, before the list is
                // indexed.
                if(myVmsClientsContainer == null) return;

                if (myVmsClientsContainer.myVMSList.Count <1) return;
                // This removes whatever is selected, and its map marker. SelectedIndex -1 throws,
                // and any exception is logged. The selection and status binding are cleared, then
                // reset to the first device if one remains.
                myMap.Markers.Remove(myVmsClientsContainer.myVMSList[ListBoxVMS.SelectedIndex].VMS_MAP_MARKER);
                myVmsClientsContainer.removeVMS(ListBoxVMS.SelectedIndex);
                selectedClient = null;
                statusLayoutRoot.DataContext = null;

                if (myVmsClientsContainer.myVMSList.Count < 1) return;

                // Setting the index raises ListBoxVMS_SelectionChanged, which sets selectedClient
                // and the bindings again for the first remaining sign.
                ListBoxVMS.SelectedIndex = 0;

            }
            catch(System.Exception ex) 
            {
                messageLogBox.AppendText("Remove VMS Error: " + ex.Message + " \n");
            }
        }

        private void sendCMDBtn_Click(object sender, RoutedEventArgs e)
        {
            if (selectedClient == null)
            {
                commandsMessageLogTextBox.AppendText("no clients \n");
                return;
            }

            // The client reports its status as a string, compared with the enum member name that
            // ToString("f") yields.
            if (selectedClient.CONNECTION_STATUS != ConnectionStatusEnums.Connected.ToString("f"))
            {
                commandsMessageLogTextBox.AppendText("Clients not connected \n");
                return;
            }

            // Remove(4) keeps only the first four characters, so only text starting with exactly
            // "CMD=" or "cmd=" and longer than that prefix is treated as a command; "Cmd=..." or a
            // bare "cmd=" is sent as plain text by sendMessage below.
            if ((sendCommandTextBox.Text.Length > 4) && (sendCommandTextBox.Text.Remove(4) == "CMD=" || sendCommandTextBox.Text.Remove(4) == "cmd="))
            {

                try
                {

                    // Before any typed command, the first local message, if there is one, is
                    // staged as MyMessageToBeSent, so a command that sends a message always
                    // carries MyMessages[0].
                    if (MyMessages.Count > 0)
                    {


                        selectedClient.MyMessageToBeSent = (myMessage)DeepClone(MyMessages[0]);
                        // The staged copy gets a new frame collection filled with a separate clone
                        // of each frame, instead of the collection that came with the cloned
                        // message.
                        selectedClient.MyMessageToBeSent.frames = new ObservableCollection<myFrame>();

                        foreach (myFrame frm in MyMessages[0].frames)
                        {
                            myFrame frame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns);
                            frame = (myFrame)DeepClone(frm);
                            selectedClient.MyMessageToBeSent.frames.Add(frame);
                        }



                    }




                    // The command number is the text between '=' and ':'; for "cmd=08:0" that is
                    // "08", converted to 8. Non-numeric text throws and ends in the "cmd invalid"
                    // log below.
                    if (Convert.ToInt32(sendCommandTextBox.Text.Split('=')[1].Split(':')[0]) == (int)commandTypeEnum.VMS_ON_OF)
                    {

                        // For the on/off command the part after ':' picks the state: exactly "0"
                        // switches off and anything else on. Without a ':' part, the indexer
                        // throws and the command is logged as invalid.
                        if (sendCommandTextBox.Text.Split('=')[1].Split(':')[1] == "0") //cmd=08:0
                            selectedClient.vmsOnOffToBeSent = false;
                        else
                            selectedClient.vmsOnOffToBeSent = true;


                    }

                    //display all messages in  VMS procedure reset values

                    if (Convert.ToInt32(sendCommandTextBox.Text.Split('=')[1].Split(':')[0]) == (int)commandTypeEnum.READ_FRAME)
                    {
                        // A frame read starts again from message 1, frame 1, with an empty remote
                        // list, so messages already read are not mixed with the new read.
                        selectedClient.frameNumberToRead = 1;
                        selectedClient.messageNumberToRead = 1;
                        selectedClient.remoteVMSMessages = new ObservableCollection<myMessage>();
                    }


                    // The raw number text, leading zeros included, is what sendCommand receives.
                    selectedClient.sendCommand(sendCommandTextBox.Text.Split('=')[1].Split(':')[0]);

                }
                catch (System.Exception ex) { commandsMessageLogTextBox.AppendText("cmd invalid: " + ex.Message + " \n"); }
                return;
            }

            // Text that is not a command goes to the connected sign unchanged.
            selectedClient.sendMessage(sendCommandTextBox.Text);
        }

        private void VMSOnBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedClient == null) return;
            // The on/off command carries no state of its own; the flag set just before sendCommand
            // decides it. ToString("D") gives the number in plain decimal with no padding.
            selectedClient.vmsOnOffToBeSent = true;
            selectedClient.sendCommand(((int)commandTypeEnum.VMS_ON_OF).ToString("D"));
        }

        private void VMSOffBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedClient == null) return;
            selectedClient.vmsOnOffToBeSent = false;
            selectedClient.sendCommand(((int)commandTypeEnum.VMS_ON_OF).ToString("D"));
        }

        private void ConnectBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no devices or no selection the button does nothing.
            if (myVmsClientsContainer.myVMSList.Count <1) return;
            if (selectedClient == null) return;
            // This button toggles the connection: with no status or Not_Connected it connects, and
            // with Connected it disconnects. Any other status leaves it untouched.
            if ((selectedClient.CONNECTION_STATUS == null) | (selectedClient.CONNECTION_STATUS == ConnectionStatusEnums.Not_Connected.ToString("f")))
            {
                selectedClient.connectToClient();
            }
            else if (selectedClient.CONNECTION_STATUS == ConnectionStatusEnums.Connected.ToString("f"))
            {
                selectedClient.disconnect();
            }

        }



        // Locate Tab import 
        private void LocateBtn_Click(object sender, RoutedEventArgs e)
        {
            try { 
            using (System.Windows.Forms.FolderBrowserDialog openFileDlg = new System.Windows.Forms.FolderBrowserDialog())

            {
                openFileDlg.Description = "Open workspace folder";

                // A remembered path longer than 10 characters is reused as the starting folder;
                // otherwise the dialog opens on the Export_files folder of the default workspace.
                if (Locatepath.Length >10)
                {
                    openFileDlg.SelectedPath = Locatepath;
                }
                else { openFileDlg.SelectedPath = deafaultWorkspace + "\\Export_files"; }


                // Only on OK is the path shown, remembered for the next time and loaded into the
                // import list; any exception, from the dialog or from loading, is swallowed.
                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    importPath.Text = openFileDlg.SelectedPath;
                    Locatepath = openFileDlg.SelectedPath;
                    loadMessagesFromWorkspace(openFileDlg.SelectedPath);

                }
            }
            }
            catch { }
        }
        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            try { 
                // Checks every imported message, so the next add copies all of them into the local
                // list.
                foreach (myMessage msg in importMessages)
                {
                    msg.ISCHECKED = true;
                }
                foreach (myMessage msg in importMessages)
                {
                    msg.ISCHECKED = true;
                }

            }
            catch { }
        }

        private void DeselectBtn_Click(object sender, RoutedEventArgs e)
        {
            try { 
                // Unchecks every imported message, so the next add copies none.
                foreach (myMessage msg in importMessages)
                {
                    msg.ISCHECKED = false;
                }
                foreach (myMessage msg in importMessages)
                {
                    msg.ISCHECKED = false;
                }

            }
            catch { }
        }

        private void RemoveAllBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empties only the import list; messages already copied into MyMessages stay.
                importMessages.Clear();
            }
            catch { }
        }
        /// <summary>
        /// Copies every checked imported message into MyMessages on a worker thread while a popup
        /// is shown, then replaces it with a success or failure popup.
        /// </summary>
        private async void AddToLsitBtn_Click(object sender, RoutedEventArgs e)
        {
            string addError = null;
            try
            {
                // The UI context is captured before Task.Run, because MyMessages and the list box
                // may only be changed on the UI thread; the worker hands those changes back
                // through Send.
                SynchronizationContext uiContext = SynchronizationContext.Current;
                popupMessageOnOff("Adding selected message to list", true);
                ListBoxMessage.ItemsSource = MyMessages;
                

                await Task.Run(() =>
                {
                    foreach (myMessage msg in importMessages)
                    {
                        if (msg.ISCHECKED)
                        {
                            try
                            {

                                // Each copy is renumbered after the list's current size: with 3
                                // local messages the next copy gets ID 4. Send waits until the UI
                                // thread has added it, so the next count already includes it.
                                int messageListCount = MyMessages.Count;
                                myMessage mMessage = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns);
                                mMessage = (myMessage)DeepClone(msg);
                                mMessage.MessageID = messageListCount + 1;

                                // A failure in one message is stored and the loop goes on; only
                                // the last error text is kept for the popup.
                                uiContext.Send(x => MyMessages.Add(mMessage), null);
                                // The newest entry is selected, so the list ends on the last
                                // message copied.
                                uiContext.Send(x => ListBoxMessage.SelectedIndex = MyMessages.Count - 1, null);


                            }
                            catch (System.Exception ex) { addError = ex.Message; }

                        }


                    }


                });
                

            }
            catch (System.Exception ex) { addError = ex.Message; }

            // A message that could not be added, or a change to the import list during the loop,
            // is reported instead of the success message.
            if (addError != null) popupMessageTimer("Adding message to list failed: " + addError, POPUPMESSAGE.timeLong, false);
            else popupMessageTimer("Message added to list", 1, false);

        }

        private void buttonAddToVM_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedClient == null) return;
            // The add window is given the selected sign's remote message list and opened without
            // blocking; with no selected sign nothing opens.
            WindowAddMessageToVMS addMessageToVMSWindow = new WindowAddMessageToVMS(selectedClient.remoteVMSMessages);
            addMessageToVMSWindow.Show();
        }



        /// <summary>
        /// Sends the local message selected in controlListBoxMessage to the selected sign under the
        /// chosen message number, which becomes both the staged MessageID and SENTMSGPOS.
        /// </summary>
        private void WindowAddMessageToVMS_OnAddMessageToVMS(int messageNumber)
        {
            popupMessageOnOff("Sending Message", true);

            // With no message selected, or no sign left to send to, the popup is switched off again.
            if (controlListBoxMessage.SelectedIndex < 0 | controlListBoxMessage.SelectedIndex > MyMessages.Count - 1 | selectedClient == null)
            {
                popupMessageOnOff("Sending Message", false);
                return;
            }
            // The staged message is a deep clone with its own collection of cloned frames, so
            // later edits to the local message do not change what is being sent.
            selectedClient.MyMessageToBeSent = (myMessage)DeepClone(MyMessages[controlListBoxMessage.SelectedIndex]);
            selectedClient.MyMessageToBeSent.frames = new ObservableCollection<myFrame>();
            selectedClient.MyMessageToBeSent.MessageID = messageNumber;

            foreach (myFrame frm in MyMessages[controlListBoxMessage.SelectedIndex].frames)
            {
                myFrame frame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns);
                frame = (myFrame)DeepClone(frm);

                selectedClient.MyMessageToBeSent.frames.Add(frame);
            }

            selectedClient.SENTMSGPOS = messageNumber;


            // The write-frame command goes out only after the message and SENTMSGPOS are staged;
            // the popup is switched off as soon as sendCommand returns.
            selectedClient.sendCommand(((int)commandTypeEnum.WRITE_FRAME).ToString("D"));
            popupMessageOnOff("Sending Message", false);

        }

        private void comboxBoxSelectMessage_DropDownOpened(object sender, EventArgs e)
        {
            // Both combo boxes are refilled from the sign's remote messages each time the list
            // opens, so they follow the latest read; with no sign they stay empty.
            comboxBoxSelectMessage.Items.Clear();
            comboxBoxRemoveMessage.Items.Clear();
            if (selectedClient == null) return;
            foreach (myMessage msg in selectedClient.remoteVMSMessages)
            {
                comboxBoxSelectMessage.Items.Add(msg.MessageID);
                comboxBoxRemoveMessage.Items.Add(msg.MessageID);
            }

        }


        private void setBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (comboxBoxSelectMessage.SelectedIndex < 0) return;
            if (selectedClient == null) return;

            // The number sent is the combo position plus one: the first entry gives 1, the third
            // gives 3.
            selectedClient.messageNumberToBeSet = comboxBoxSelectMessage.SelectedIndex + 1;

            selectedClient.sendCommand(((int)commandTypeEnum.SETMESSAGE).ToString("D"));
        }

        private void ListBoxVMSMessages_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            previewMessage((ListBox)sender);
        }

        private void scheduleTypeCmbox_DropDownOpened(object sender, EventArgs e)
        {
            // Opening is cancelled at once when there is no sign or it holds no messages, since a
            // schedule must point to a message on the sign.
            if(selectedClient == null || selectedClient.remoteVMSMessages.Count <1)
            {
                scheduleTypeCmbox.IsDropDownOpen = false;
                popupMessageTimer("Scheduling not permitted, VMS must contain a message.", POPUPMESSAGE.timeMedium, true);
            }
        }

        private void addScheduleBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // The four time boxes reject index 0 as well as no selection, while the message
                // and slot boxes accept index 0.
                if ((onHourCB.SelectedIndex < 1) | (offHourCB.SelectedIndex < 1) | (onMinCB.SelectedIndex < 1) | (offMinCB.SelectedIndex < 1) | (displayMsgNumberScheduleCmbox.SelectedIndex < 0) | (slotNumberScheduleCmbox.SelectedIndex <0))

                {
                    popupMessageTimer("Invlide Scheduling Data", POPUPMESSAGE.timeShort, true);

                    return;
                }
                // Dates are compared year first, then month, then day: with the same year and
                // month, start day 15 and end day 10 are rejected. Non-numeric text throws
                // FormatException, which ends in the catch popup.
                if ((Convert.ToInt32(eYeaTxtox.Text) < Convert.ToInt32(sYeaTxtox.Text)) ||
                    ((Convert.ToInt32(eYeaTxtox.Text) == Convert.ToInt32(sYeaTxtox.Text)) &&
                    (Convert.ToInt32(eMonthTxtbox.Text) < Convert.ToInt32(sMonthTxtbox.Text))) ||
                    ((Convert.ToInt32(eYeaTxtox.Text) == Convert.ToInt32(sYeaTxtox.Text)) &&
                    (Convert.ToInt32(eMonthTxtbox.Text) == Convert.ToInt32(sMonthTxtbox.Text)) &&
                    (Convert.ToInt32(eDateTxtbox.Text) < Convert.ToInt32(sDateTxtbox.Text))))
                {
                    popupMessageTimer("Invlide Start or End Date", POPUPMESSAGE.timeShort, true);
                    return;
                }
                DateTime dateValue;

                // Day and month are padded to two digits, so day 5 and month 3 give "05.03."
                // followed by the year, for an exact-format parse.
                string startDate = sDateTxtbox.Text.PadLeft(2, '0') + "." + sMonthTxtbox.Text.PadLeft(2, '0') + "." + sYeaTxtox.Text;
                string endDate = eDateTxtbox.Text.PadLeft(2, '0') + "." + eMonthTxtbox.Text.PadLeft(2, '0') + "." + eYeaTxtox.Text;

                // The exact parse catches impossible dates that the numeric order check lets
                // through, such as day 31 of month 4.
                if (!DateTime.TryParseExact(startDate,
                    "dd'.'MM'.'yyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out dateValue))
                {
                    popupMessageTimer("Invlide Start or End Date", POPUPMESSAGE.timeShort, true);

                    return;
                }

                if (!DateTime.TryParseExact(endDate,
                    "dd'.'MM'.'yyyy",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out dateValue))
                {
                    popupMessageTimer("Invlide Start or End Date", POPUPMESSAGE.timeShort, true);

                    return;
                }





                // Schedule type 0 sends no weekdays; any other type takes the seven day
                // checkboxes, Monday at index 0 through Sunday at index 6.
                if (scheduleTypeCmbox.SelectedIndex == 0)
                {
                    for (int d = 0; d < 7; d++)
                    {
                        selectedClient.VMSScheduleToBeSent.daysOffWeekBits[d] = false;
                    }

                }
                else {


                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[0] = checkBoxMon.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[1] = checkBoxTue.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[2] = checkBoxWed.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[3] = checkBoxThu.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[4] = checkBoxFri.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[5] = checkBoxSat.IsChecked.Value;
                    selectedClient.VMSScheduleToBeSent.daysOffWeekBits[6] = checkBoxSun.IsChecked.Value;
                }                   

                //load schedule to be sent

                selectedClient.VMSScheduleToBeSent.startDate = sDateTxtbox.Text.PadLeft(2, '0') + sMonthTxtbox.Text.PadLeft(2, '0') + sYeaTxtox.Text.Remove(0, 2).PadLeft(2, '0'); //ddMMyy
                // The stored dates drop the first two characters of the year text, so a four-digit
                // year keeps its last two digits; day 5 and month 3 give "0503" followed by those
                // two.
                selectedClient.VMSScheduleToBeSent.endDate = eDateTxtbox.Text.PadLeft(2, '0') + eMonthTxtbox.Text.PadLeft(2, '0') + eYeaTxtox.Text.Remove(0, 2).PadLeft(2, '0'); //ddMMyy

                // Times are the hour and minute item text joined, followed by "00" for seconds.
                selectedClient.VMSScheduleToBeSent.startTime = onHourCB.SelectedItem.ToString() + onMinCB.SelectedItem.ToString() + "00";
                selectedClient.VMSScheduleToBeSent.endTime = offHourCB.SelectedItem.ToString() + offMinCB.SelectedItem.ToString() + "00";

                selectedClient.VMSScheduleToBeSent.messageNumber = displayMsgNumberScheduleCmbox.SelectedItem.ToString();

                selectedClient.VMSScheduleToBeSent.slotNumber = slotNumberScheduleCmbox.SelectedItem.ToString();

                // Every schedule field is staged before sendCommand, which sends the schedule held
                // in VMSScheduleToBeSent.
                selectedClient.sendCommand(((int)commandTypeEnum.WRITE_SCHEDULE).ToString("D"));
            }
            catch
            {
                popupMessageTimer("Invlide Scheduling Data", POPUPMESSAGE.timeShort, true);
            }

        }

        private void scheduleTypeCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Changing the schedule type clears all seven day boxes and puts today's date in both
            // the start and end fields.
            checkBoxMon.IsChecked = false;
            checkBoxTue.IsChecked = false;
            checkBoxThu.IsChecked = false;
            checkBoxWed.IsChecked = false;
            checkBoxFri.IsChecked = false;
            checkBoxSat.IsChecked = false;
            checkBoxSun.IsChecked = false;

            sDateTxtbox.Text = DateTime.Today.Day.ToString();
            sMonthTxtbox.Text = DateTime.Today.Month.ToString();
            sYeaTxtox.Text = DateTime.Today.Year.ToString();
            eDateTxtbox.Text = DateTime.Today.Day.ToString();
            eMonthTxtbox.Text = DateTime.Today.Month.ToString();
            eYeaTxtox.Text = DateTime.Today.Year.ToString();

            // The schedule fields unlock once a type is chosen; the weekday boxes are enabled,
            // then locked again for type 0, which sends no days.
            if (scheduleTypeCmbox.SelectedIndex > -1)
                scheduleLayout.IsEnabled = true;
            weekDayTickBoxLayout.IsEnabled = true;

            if (scheduleTypeCmbox.SelectedIndex == 0)
                weekDayTickBoxLayout.IsEnabled = false;

        }

        private void displayMsgNumberScheduleCmbox_DropDownOpened(object sender, EventArgs e)
        {
            // Lists the sign's remote message IDs each time the box opens; with no sign it stays
            // empty.
            displayMsgNumberScheduleCmbox.Items.Clear();
            if (selectedClient == null) return;
            foreach (myMessage msg in selectedClient.remoteVMSMessages)
            {
                displayMsgNumberScheduleCmbox.Items.Add(msg.MessageID);
            }
        }

        private void slotNumberScheduleCmbox_DropDownOpened(object sender, EventArgs e)
        {
            slotNumberScheduleCmbox.Items.Clear();
            if (selectedClient == null) return;
            // Offers one slot number per existing schedule plus the next free one: 3 schedules
            // give 1, 2, 3, 4, and an empty list gives only 1.
            int i = 0;
            foreach (VMSSchedule schedule in selectedClient.VMSScheduleList)
            {
                i++;
                slotNumberScheduleCmbox.Items.Add(i);
            }

            slotNumberScheduleCmbox.Items.Add(i + 1);

        }
        public bool checkForClash(ObservableCollection<VMSSchedule> mScheduleList, VMSSchedule mScheduleItem)
        {

            foreach (VMSSchedule sch in mScheduleList)
            {

            }
            return false;



        }


        private void statusLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the sign image at a 48:28 ratio of its current width, so 480 wide gives 280
            // high.
            selectedVMSImageLayout.Height = selectedVMSImageLayout.ActualWidth * 28 / 48;
        }

        private void controlListBoxMessage_MouseEnter(object sender, MouseEventArgs e)
        {

            // The hint text is shown only while the local message list is empty.
            if (MyMessages.Count < 1) messageListEmptyTB.Text = "No Messages, use Message Editor tab to create messages.";
            else messageListEmptyTB.Text = "";
        }

        private void VMS_LocalControls_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // The local-control list is bound only once messages exist, so an empty list leaves
            // its earlier source in place.
            if (MyMessages.Count > 0) ListBoxControlMessage.ItemsSource = MyMessages;
        }


        private void MessageEditorTab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private async void invertColorBtnClickAsync(object sender, RoutedEventArgs e)
        {

            // Both combo boxes map index 0 to 5 to Red, Orange, Green, White, Blue and Black; any
            // other index leaves the default Color value.
            int oldIndex = comboInvOldColr.SelectedIndex;
            int newIndex = comboInvNewColr.SelectedIndex;

            System.Drawing.Color oldColr = new System.Drawing.Color();
            System.Drawing.Color newColr = new System.Drawing.Color();

            switch (oldIndex)
            {
                case 0:
                    oldColr = System.Drawing.Color.Red;
                    break;
                case 1:
                    oldColr = System.Drawing.Color.Orange;
                    break;
                case 2:
                    oldColr = System.Drawing.Color.Green;
                    break;
                case 3:
                    oldColr = System.Drawing.Color.White;
                    break;
                case 4:
                    oldColr = System.Drawing.Color.Blue;
                    break;
                case 5:
                    oldColr = System.Drawing.Color.Black;
                    break;
            }
            switch (newIndex)
            {
                case 0:
                    newColr = System.Drawing.Color.Red;
                    break;
                case 1:
                    newColr = System.Drawing.Color.Orange;
                    break;
                case 2:
                    newColr = System.Drawing.Color.Green;
                    break;
                case 3:
                    newColr = System.Drawing.Color.White;
                    break;
                case 4:
                    newColr = System.Drawing.Color.Blue;
                    break;
                case 5:
                    newColr = System.Drawing.Color.Black;
                    break;
              
                    
            }

            // Without frames there is no image to change, so nothing happens.
            if (MyFrames.Count < 1)
                return;

            // The current frame is rendered, copied to a Bitmap, its colour replaced, and the
            // result passed to addBitmapToLayer; all three images are disposed when the using
            // blocks end.
            using (System.Drawing.Image img = await _ledMControl.BuildFrameImage())
            using (System.Drawing.Bitmap imgCopy = new System.Drawing.Bitmap(img))
            using (System.Drawing.Bitmap invertedBitmap = ReplaceColor(imgCopy, oldColr, newColr))
                        addBitmapToLayer(invertedBitmap);
        }
        /// <summary>
        /// Returns a new bitmap in which every pixel whose ARGB value equals oldColor exactly
        /// becomes newColor; near-matching shades stay as they are, and the input bitmap is left
        /// unchanged.
        /// </summary>
        private static System.Drawing.Bitmap ReplaceColor(System.Drawing.Bitmap bmp, System.Drawing.Color oldColor, System.Drawing.Color newColor)
        {
            // new Bitmap(Image) draws into a 32-bit ARGB bitmap, so SetPixel works even when the
            // source uses an indexed pixel format.
            System.Drawing.Bitmap bmp32BPP = new System.Drawing.Bitmap(bmp);


            System.Drawing.Color tempColor;
            for (int y = 0; y < bmp32BPP.Height; y++)
            {
                for (int x = 0; x < bmp32BPP.Width; x++)
                {
                    tempColor = bmp32BPP.GetPixel(x, y);

                    if (tempColor.ToArgb() == oldColor.ToArgb())
                    {
                        bmp32BPP.SetPixel(x, y, newColor);
                    }

                }
            }

            return bmp32BPP;
        }

        private async void btn_previewTxt_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Builds the text frame for the current alignment and shows it in a new, non-blocking
            // preview window kept in previewFrame.
            previewFrame = new WindowPreviewQText(await buildQTFrame(currentQTAlignment));
            previewFrame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            previewFrame.WindowState = WindowState.Normal;
            previewFrame.Show();

        }
    }
}
