/*
 * This partial class holds the main window's local-control side: it builds a quick-text frame on
 * an LED matrix and sends it to a Bluetooth sign, scans for signs, and saves, fetches and plots
 * radar settings and logs. Most handlers work on the device at
 * myVMSBTDevices[listBoxBTVMS.SelectedIndex], so the list box must be bound to that collection,
 * which btn_scanForVMS_Click sets up. buildQTFrame replaces the fields ledMatrix_quickTxt and
 * qtFrame on each call. qtAlign and btn_sendQT_Click then read those fields, so a frame must be
 * built before either uses them. radar_Display is a state machine whose state lives in radarstate,
 * counter and idlecounter between calls, and it picks the image the selected device shows.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;

using System.Collections.Generic;

using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using System.Windows.Threading;

using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Microsoft.Win32;

using VMSNetworkClassLib;
using VMSNetworkClassLib.customMarkers;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation.CustomMarkers;

using VMSNetworkClassLib.VMSBluetooth;

using System.Diagnostics.PerformanceData;
using System.Net.Sockets;


using InTheHand.Net.Sockets;

using System.Printing;


using WPFCustomMessageBox;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using System.IO.Compression;

using ScottPlot;

using WPFCustomMessageBox;
using Draw = System.Drawing;
using Media = System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using Point = System.Drawing.Point;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the quick-text frame from the current text boxes and alignment, stores it as
        /// the only built frame of qtMessageToBeSent with message ID 1, and sends that message to
        /// the selected Bluetooth sign.
        /// </summary>
        private async void btn_sendQT_Click(object sender, RoutedEventArgs e)
        {
            qtMessageToBeSent.MessageID = 1;

            // Only slot 0 is written: it is added when the message has no frames and overwritten
            // otherwise, so repeated sends do not pile up frames.
            if (qtMessageToBeSent.frames.Count == 0)
                qtMessageToBeSent.frames.Add(await buildQTFrame(currentQTAlignment));
            else
                qtMessageToBeSent.frames[0] = await buildQTFrame(currentQTAlignment);

            // qtFrame is the field buildQTFrame has just replaced, so this is the image of the
            // frame built above. The message is rebuilt and kept even when no device is selected
            // and the method returns below.
            qtMessageToBeSent.MessageImage = qtFrame.FrameImage;
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].MyMessageToBeSent = qtMessageToBeSent;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendMessageToVMS();
            DockPanel.SetDock(vmsStatusRootGird, Dock.Top);
        }

        /// <summary>
        /// Draws a new quick-text frame on a new LedMatrixControl sized pixelCol by pixelRow and
        /// returns it. The result is also kept in qtFrame, and the matrix in ledMatrix_quickTxt,
        /// for qtAlign and btn_sendQT_Click to reuse. The lines of text become layers 0, 1 and 2,
        /// each placed at its row and aligned the same way.
        /// </summary>
        private async Task<myFrame> buildQTFrame(alignmentEnum alignment)
        {
            ledMatrix_quickTxt = new LedMatrixControl();
            ledMatrix_quickTxt.NbLedColumns = pixelCol;
            ledMatrix_quickTxt.NbLedRows = pixelRow;
            qtFrame = new myFrame(pixelRow, pixelCol);
            qtFrame.FrameID = 1;
            qtFrame.FrameTime = 0;

            // my_qTxtParams is read at indexes 1 to 4, so it needs at least five entries.
            my_qTxtParams[1].text = txtBox_line1.Text;
            // Each colour combo box must have a ComboBoxItem selected whose Tag holds a colour
            // name. Otherwise the cast gives null and reading Tag throws.
            my_qTxtParams[1].txtColor = System.Drawing.Color.FromName((comboxL1Color.SelectedItem as ComboBoxItem).Tag.ToString());
            my_qTxtParams[2].text = txtBox_line2.Text;
            my_qTxtParams[2].txtColor = System.Drawing.Color.FromName((comboxL2Color.SelectedItem as ComboBoxItem).Tag.ToString());
            my_qTxtParams[3].text = txtBox_line3.Text;
            my_qTxtParams[3].txtColor = System.Drawing.Color.FromName((comboxL3Color.SelectedItem as ComboBoxItem).Tag.ToString());
            my_qTxtParams[4].text = txtBox_line4.Text;
            my_qTxtParams[4].txtColor = System.Drawing.Color.FromName((comboxL4Color.SelectedItem as ComboBoxItem).Tag.ToString());

            _stringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
            // The font is 9 pixels high, so about three lines fit in the row spacing used below.
            System.Drawing.Font fnt = new System.Drawing.Font("Arial", 9, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            // The rows sit at -2, lineSpace - 2 and 2 * lineSpace - 2. For example, pixelRow 32
            // gives lineSpace 10 and rows at -2, 8 and 18, with the -2 shift pulling the text up
            // into the font's top padding.
            int lineSpace = pixelRow / 3;

            // qtFrame.layers.Count is read before each Add, so the three layers get IDs 0, 1 and 2
            // in order, and getLayerQTxt relies on those IDs to find its item.
            qtFrame.layers.Add(await getLayerQTxt(qtFrame.layers.Count, ledMatrix_quickTxt, fnt, -2, my_qTxtParams[1].text, my_qTxtParams[1].txtColor, alignment));
            qtFrame.layers.Add(await getLayerQTxt(qtFrame.layers.Count, ledMatrix_quickTxt, fnt, lineSpace - 2, my_qTxtParams[2].text, my_qTxtParams[2].txtColor, alignment));
            qtFrame.layers.Add(await getLayerQTxt(qtFrame.layers.Count, ledMatrix_quickTxt, fnt, lineSpace * 2 - 2, my_qTxtParams[3].text, my_qTxtParams[3].txtColor, alignment));
            // The whole-frame image and LED-on array are built only after all three text items are
            // on the matrix, so they include every line.
            qtFrame.ledControlImage = await ledMatrix_quickTxt.BuildFrameImage();
            qtFrame.FrameLedOn = await ledMatrix_quickTxt.BuildFrameLedOnArray();

            return qtFrame;
        }

        /// <summary>
        /// Adds quickTxt as one text item on the given layer, at x 0 and row yPos, then moves it
        /// for center or right alignment. It returns a visible layer whose image is that layer's
        /// group on the matrix.
        /// </summary>
        private async Task<myLayer> getLayerQTxt(int layerID, LedMatrixControl _qTxtledMatrix, System.Drawing.Font _fnt, int yPos, string quickTxt, System.Drawing.Color txtColor, alignmentEnum alignment)
        {
            myLayer nQTLayer = new myLayer { LayerID = layerID, isVisible = true };
            int qtCurLayer = nQTLayer.LayerID;
            System.Drawing.Bitmap textBitmap = await GetFormattedTextBitmap(quickTxt, _fnt, _fnt.Style, System.Windows.TextAlignment.Left).ConfigureAwait(false);
            MatrixSegment seg = 0;
            // Each item starts left-aligned at (0, yPos). The alignment below only changes its x,
            // and it also writes y back to yPos.
            int currentQTid = await _qTxtledMatrix.AddTextItemInControlFont(txtColor, quickTxt, qtCurLayer, new System.Drawing.Point(0, yPos), ItemDirection.LEFT_TO_RIGHT, ItemSpeed.VeryFast, seg).ConfigureAwait(false);
            // The item index counts back from the last item by the layer ID. For example, with 3
            // items on the matrix and layer 1, pID is (3 - 1) - 1 = 1.
            int pID = (_qTxtledMatrix.LedMatrixItem.Count - 1) - qtCurLayer;
            // This reads the field ledMatrix_quickTxt, not the parameter. From buildQTFrame both
            // refer to the same control.
            System.Drawing.Rectangle txtRect = ledMatrix_quickTxt.GetItemPixelRect(pID);
            System.Drawing.Point nP;
            switch (alignment)
            {
                // Centering splits the spare width evenly. With pixelCol 96 and a text 40 pixels
                // wide, x is (96 - 40) / 2 = 28. A text wider than the sign gives a negative x.
                case alignmentEnum.center:
                    nP = new System.Drawing.Point((pixelCol - txtRect.Width) / 2, txtRect.Location.Y);
                    nP.Y = yPos;
                    ledMatrix_quickTxt.SetItemLocation(pID, nP);
                    break;
                case alignmentEnum.right:
                    // Right alignment puts the text's right edge at the last column. With pixelCol
                    // 96 and width 40, x is 56.
                    nP = new System.Drawing.Point((pixelCol - txtRect.Width), txtRect.Location.Y);
                    nP.Y = yPos;
                    ledMatrix_quickTxt.SetItemLocation(pID, nP);
                    break;
                // Left alignment keeps the starting place of (0, yPos).
                case alignmentEnum.left:
                default:
                    break;
            }

            // The layer image is built after the move, so it shows the aligned position.
            nQTLayer.ledControlImage = await _qTxtledMatrix.BuildGroupImage(0, 0, qtCurLayer);
            return nQTLayer;
        }

        /// <summary>
        /// Right-aligns every layer of the current qtFrame on ledMatrix_quickTxt and shifts each up
        /// 2 pixels. It then rebuilds the layer and frame images and opens a preview, so
        /// buildQTFrame must have run first.
        /// </summary>
        private async void qtAlign(alignmentEnum alignment)
        {
            foreach (myLayer l in qtFrame.layers)
            {
                // The item index is 3 minus the layer ID, so layers 0, 1 and 2 map to items 3, 2
                // and 1.
                int pID = 3 - l.LayerID;
                System.Drawing.Rectangle txtRect = ledMatrix_quickTxt.GetItemPixelRect(pID);
                System.Drawing.Point nP = new System.Drawing.Point((pixelCol - txtRect.Width), txtRect.Location.Y - 2);
                ledMatrix_quickTxt.SetItemLocation(pID, nP);
                // The layer list is indexed by LayerID, which matches list position only for
                // layers numbered 0, 1, 2 in order, as buildQTFrame adds them.
                qtFrame.layers[l.LayerID].ledControlImage = await ledMatrix_quickTxt.BuildGroupImage(0, 0, (pID));
            }
            qtFrame.ledControlImage = await ledMatrix_quickTxt.BuildFrameImage();
            qtFrame.FrameLedOn = await ledMatrix_quickTxt.BuildFrameLedOnArray();
            // Each preview is a new window stored in previewFrame, which mainWindow_Activated
            // closes once the main window is active again.
            previewFrame = new WindowPreviewQText(qtFrame);
            previewFrame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            previewFrame.Show();
        }

        /// <summary>
        /// Makes right alignment current, rebuilds the frame with it and shows a new preview.
        /// </summary>
        private async void btnAlignR_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking the other two buttons makes the three behave as one choice.
            btnAlignC.IsChecked = false;
            btnAlignL.IsChecked = false;
            currentQTAlignment = alignmentEnum.right;
            // The whole frame is rebuilt from the text boxes rather than moved in place, so text
            // edits made since the last build are picked up too.
            previewFrame = new WindowPreviewQText(await buildQTFrame(currentQTAlignment));
            previewFrame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            previewFrame.Show();

        }

        /// <summary>
        /// Same as btnAlignR_Checked, for center alignment.
        /// </summary>
        private async void btnAlignC_Checked(object sender, RoutedEventArgs e)
        {
            btnAlignR.IsChecked = false;
            btnAlignL.IsChecked = false;
            currentQTAlignment = alignmentEnum.center;
            previewFrame = new WindowPreviewQText(await buildQTFrame(currentQTAlignment));
            previewFrame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            previewFrame.Show();
        }

        /// <summary>
        /// Same as btnAlignR_Checked, for left alignment.
        /// </summary>
        private async void btnAlignL_Checked(object sender, RoutedEventArgs e)
        {
            btnAlignC.IsChecked = false;
            btnAlignR.IsChecked = false;
            currentQTAlignment = alignmentEnum.left;
            previewFrame = new WindowPreviewQText(await buildQTFrame(currentQTAlignment));
            previewFrame.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            previewFrame.Show();
        }

        /// <summary>
        /// Closes the latest quick-text preview when the main window becomes active again, so
        /// returning to the main window dismisses it.
        /// </summary>
        private void mainWindow_Activated(object sender, EventArgs e)
        {
            if (previewFrame != null)
            {
                try
                {
                    // Only a loaded preview is closed. Any exception from closing is ignored.
                    if (previewFrame.IsLoaded)
                        previewFrame.Close();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Toggles the map between its normal place in mapParentGrid and the larger
        /// VMSControlsSubGridLayout, using the button's caption as the state.
        /// </summary>
        private void ExpandMapButton_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Button b = (System.Windows.Controls.Button)sender;
            if ((String)b.Content == "Expand Map")
            {
                b.Content = "Close Map";
                // The grid is removed from its old panel before it is added to the new one,
                // because a WPF element can have only one parent panel and adding it while still
                // attached throws.
                mapParentGrid.Children.Remove(mapGird);
                mapGird.Margin = new Thickness(0, 30, 0, 20);
                VMSControlsSubGridLayout.Children.Add(mapGird);
            }
            else if ((String)b.Content == "Close Map")
            {
                b.Content = "Expand Map";
                VMSControlsSubGridLayout.Children.Remove(mapGird);
                mapGird.Margin = new Thickness(0, 5, 0, 5);
                mapParentGrid.Children.Add(mapGird);
            }
        }

        /// <summary>
        /// Selects in ListBoxVMS the sign whose VMS_ID matches the clicked red marker's ID. Errors
        /// are written to the message log.
        /// </summary>
        private void CustomMarkerRed_onMouseUpEvent(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Demo.WindowsPresentation.CustomMarkers.CustomMarkerRed c = (Demo.WindowsPresentation.CustomMarkers.CustomMarkerRed)sender;

            try
            {
                int idx = 0;
                // The index counts through myVMSList, so ListBoxVMS must list the signs in the
                // same order. No match leaves the selection unchanged.
                foreach (VMSNetworkClassLib.VMSClient s in myVmsClientsContainer.myVMSList)
                {
                    if (s.VMS_ID == c.ID)
                    {
                        ListBoxVMS.SelectedIndex = idx;
                        return;
                    }
                    idx++;
                }

            }
            catch (Exception ex)
            {
                messageLogBox.AppendText("Marker Clicked event Error: " + ex.Message + "\n");
            }
        }

        private void VMSClient_onMapMarkerChanged(VMSNetworkClassLib.customMarkers.MyGmapMarker mapMarker)
        {
            // A sign has one marker on the map: the one raised replaces any that carries the same
            // sign ID, or is the same marker with a new shape.
            string id = (mapMarker.Shape as Demo.WindowsPresentation.CustomMarkers.CustomMarkerRed)?.ID;
            // The loop runs backwards so that RemoveAt does not shift markers not yet checked.
            for (int i = myMap.Markers.Count - 1; i >= 0; i--)
            {
                if (myMap.Markers[i] == mapMarker || (id != null && (myMap.Markers[i].Shape as Demo.WindowsPresentation.CustomMarkers.CustomMarkerRed)?.ID == id))
                    myMap.Markers.RemoveAt(i);
            }
            myMap.Markers.Add(mapMarker);
        }

        /// <summary>
        /// Only reacts when there are no frames, showing a hint to create one first.
        /// </summary>
        private void myLedMatrixControl_Click(object sender, EventArgs e)
        {
            if (MyFrames.Count < 1)
            {
                drawingTipsLabel.IsEnabled = true;
                drawingTipsLabel.Text = "No frames to draw, used frame panel on the left to create a new frame";
                return;
            }
        }

        /// <summary>
        /// Starts a Bluetooth scan for signs, in Bluetooth local-control mode only. Devices still
        /// connected are kept and disconnected ones are dropped before the scan. Found devices are
        /// added by BluetoothComponent_DiscoverDevicesProgress, and
        /// BluetoothComponent_DiscoverDevicesComplete hides the progress bar.
        /// </summary>
        private void btn_scanForVMS_Click(object sender, RoutedEventArgs e)
        {
            if (Software_Type != softType.BT_localControl)
                return;

            // The collection and the static raw-data handler are set up only the first time, so
            // the handler is attached once however many scans run.
            if (myVMSBTDevices == null)
            {
                myVMSBTDevices = new System.Collections.ObjectModel.ObservableCollection<VMSBTDevice>();
                VMSNetworkClassLib.VMSBluetooth.VMSBTCommandsService.onRawDataRecieved += new VMSNetworkClassLib.VMSBluetooth.VMSBTCommandsService.rawDataRecievedEventHandler(VMSBTDevice_onRawDataRecieved);
            }

            if (myVMSBTDevices.Count > 0)
            {
                // The loop runs backwards so that RemoveAt does not skip entries. Only connected
                // devices survive a rescan.
                for (int x = myVMSBTDevices.Count - 1; x >= 0; x--)
                {
                    if (!myVMSBTDevices[x].Connected)
                    {
                        myVMSBTDevices.RemoveAt(x);
                    }
                }
            }
            
            // Binding the list box to this collection is what makes its SelectedIndex line up with
            // myVMSBTDevices throughout this file.
            listBoxBTVMS.ItemsSource = myVMSBTDevices;
            theBluetoothClient = new BluetoothClient();
            var btComponent = new InTheHand.Net.Bluetooth.BluetoothComponent();
            btComponent.DiscoverDevicesProgress -= new EventHandler<InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs>(BluetoothComponent_DiscoverDevicesProgress);
            btComponent.DiscoverDevicesComplete -= new EventHandler<InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs>(BluetoothComponent_DiscoverDevicesComplete);
            btComponent.DiscoverDevicesProgress += new EventHandler<InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs>(BluetoothComponent_DiscoverDevicesProgress);
            btComponent.DiscoverDevicesComplete += new EventHandler<InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs>(BluetoothComponent_DiscoverDevicesComplete);
            // Asks for up to 255 devices, with the new BluetoothClient passed as state. Results
            // arrive through the two handlers attached above.
            btComponent.DiscoverDevicesAsync(255, true, true, true, true, theBluetoothClient);

            // The progress bar stays visible until BluetoothComponent_DiscoverDevicesComplete
            // hides it.
            bt_pb.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends raw text from any sign to the local-control log box and scrolls to its end.
        /// </summary>
        private void VMSBTDevice_onRawDataRecieved(string message)
        {
            // The text box can only be changed on the UI thread, so the append runs through the
            // dispatcher. Invoke waits until it is done.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                txtBoxMessageLogLocalControls.AppendText(message);
                txtBoxMessageLogLocalControls.ScrollToEnd();

            }));
        }

        /// <summary>
        /// Ends a scan by hiding the progress bar and closing the client made for it.
        /// </summary>
        private void BluetoothComponent_DiscoverDevicesComplete(object sender, InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs e)
        {
            bt_pb.Visibility = Visibility.Hidden;
            theBluetoothClient.Close();
        }

        /// <summary>
        /// Adds each newly reported device whose name contains "AES" to myVMSBTDevices, skipping
        /// any already listed.
        /// </summary>
        private void BluetoothComponent_DiscoverDevicesProgress(object sender, InTheHand.Net.Bluetooth.DiscoverDevicesEventArgs e)
        {
            BluetoothDeviceInfo[] devices = e.Devices;

            foreach (BluetoothDeviceInfo b in devices)
            {
                bool alreadyInlist = false;
                foreach (VMSNetworkClassLib.VMSBluetooth.VMSBTDevice d in myVMSBTDevices)
                {
                    // Devices are matched by Bluetooth address, so a device reported twice, or
                    // kept from an earlier scan, is not added again.
                    if (d.btDeiviceInfo.DeviceAddress == b.DeviceAddress)
                    {
                        alreadyInlist = true;
                        break;
                    }
                }
                if (!alreadyInlist)
                {

                    // The name test is case-sensitive.
                    if(b.DeviceName.Contains("AES"))
                    myVMSBTDevices.Add(new VMSBTDevice(b));
                }
            }
        }

        /// <summary>
        /// Sends the message selected in ListBoxControlMessage to the selected Bluetooth sign.
        /// </summary>
        private void buttonSendToVMS_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (listBoxBTVMS.SelectedIndex < 0)
                return;

            // This guards against a selection left over after the device list has been rebuilt.
            if (myVMSBTDevices.Count < 1 || listBoxBTVMS.SelectedIndex >= myVMSBTDevices.Count)
                return;

            if (ListBoxControlMessage.SelectedIndex < 0)
                return;

            // The message is picked by list position, so ListBoxControlMessage must show
            // MyMessages in the same order.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].MyMessageToBeSent = MyMessages[ListBoxControlMessage.SelectedIndex];
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendMessageToVMS(); 


        }

        /// <summary>
        /// Environment.Exit ends the whole process, including any other windows and threads still
        /// running, such as a pending over-speed send.
        /// </summary>
        private void mainWindow_Closed(object sender, EventArgs e)
        {
            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Toggles the selected sign's power and plays a beep.
        /// </summary>
        private void btnVMSpwr_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            bool on;
            // Only the exact status "ON" sends off. Any other status, including an unknown one,
            // sends on.
            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_STATUS == "ON")
            {
                on = false;
            }
            else
            {
                on = true;
            }
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendSetVMS_OnOff(on);
            DockPanel.SetDock(vmsStatusRootGird, Dock.Top);
            soundBeep.Play();
        }

        /// <summary>
        /// Points the status, control, radar and log panels at the newly selected device and
        /// enables its tabs.
        /// </summary>
        private void listBoxBTVMS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxBTVMS.SelectedIndex < 0)
                return;

            // The four grids bind to the device object itself, so their fields follow its
            // properties.
            vmsControlsListsGrid.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];

            vmsStatusRootGird.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
            RadarGrid.DataContext      = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
            LogsTabGrid.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];


            updateABControlStatus();

            // Control tabs are enabled only for a connected device. Radar and log tabs also need
            // radarEnableddevice, though setVMS_EN below sets those two tabs again in both
            // branches.
            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected)
            {
                tabDeviceControls.IsEnabled = true;

                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].radarEnableddevice)
                {
                    RadarTab.IsEnabled = true;
                    LogsTab.IsEnabled = true;
                }
                else
                {
                    RadarTab.IsEnabled = false;
                    LogsTab.IsEnabled = false;
                }
                
            }
            else
            {
                tabDeviceControls.IsEnabled = false;
            }

            // AB-only devices hide the sign view and its tabs; any other device shows them again.
            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].IS_AB_ONLY)
            {
                setVMS_EN(false);
            }
            else
            {
                setVMS_EN(true);
            }
        }

        private void setAB_EN(bool EN)
        {
        }

        /// <summary>
        /// Shows or hides the sign view and its tabs. Hiding disables the radar and log tabs.
        /// Showing enables them only when the selected device has radarEnableddevice.
        /// </summary>
        private void setVMS_EN(bool EN)
        {
            if (EN)
            {
                vmsView.Visibility = Visibility.Visible;
                vmsTabLocalControls.IsEnabled = true;
                RadarTab.IsEnabled = true;
                LogsTab.IsEnabled = true;
                // This reads the selected device, so a valid selection is needed whenever EN is
                // true.
                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].radarEnableddevice)
                {
                    RadarTab.IsEnabled = true;
                    LogsTab.IsEnabled = true;
                }
                else
                {
                    RadarTab.IsEnabled = false;
                    LogsTab.IsEnabled = false;
                }


            }
            else
            {
                vmsView.Visibility = Visibility.Hidden;
                vmsTabLocalControls.IsEnabled = false;
                RadarTab.IsEnabled = false;
                LogsTab.IsEnabled = false;
            }
        }

        /// <summary>
        /// Toggles the sidebar lock and also counts clicks. Every tenth click shows or hides the
        /// logs menu.
        /// </summary>
        private void btnDevicebar_Clicked(object sender, RoutedEventArgs e)
        {
            // A locked sidebar is unlocked. An unlocked one is locked only while the device list
            // is visible.
            if (locksidebar)
                { locksidebar = false; }
            else if (viewDeviceList.Visibility == Visibility.Visible)
                locksidebar = true;

            // The counter is reset by btnDeviceMenu_leaved, so ten clicks must come without that
            // event firing in between.
            logvisibleclickcounter++;
            if (logvisibleclickcounter > 9)
            {
                if (Logsmenu.Visibility == Visibility.Hidden)
                {
                    // Showing the menu adds a star-sized row for it to the device list grid.
                    VMS_Device_list_Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120.0, GridUnitType.Star) });
                    Logsmenu.Visibility = Visibility.Visible;
                }
                else
                {
                    Logsmenu.Visibility = Visibility.Hidden;
                    // Hiding removes row 1, which is the row added above only when the grid
                    // otherwise has a single row.
                    VMS_Device_list_Grid.RowDefinitions.RemoveAt(1);

                }
                logvisibleclickcounter = 0;
            }
        }

        private void btnDeviceMenu_Clicked(object sender, RoutedEventArgs e)
        {
            show_sidepanel();
        }
        /// <summary>
        /// Resets the hidden click counter used by btnDevicebar_Clicked.
        /// </summary>
        private void btnDeviceMenu_leaved(object sender, RoutedEventArgs e)
        {
            logvisibleclickcounter = 0;
        }
        private void btnDeviceMenu_Enter(object sender, RoutedEventArgs e)
        {

            show_sidepanel();

        }

        /// <summary>
        /// Shrinks the first column to 1.5 star, hides the device list and shows the button that
        /// reopens it.
        /// </summary>
        private void hide_sidepanel()
        {
            localControlsMainGrid.ColumnDefinitions[0].Width = new GridLength(1.5, GridUnitType.Star);
            viewDeviceList.Visibility = Visibility.Hidden;
            SidebarOpenner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Widens the first column to 15 star and shows the device list in place of the opener
        /// button.
        /// </summary>
        private void show_sidepanel()
        {
            localControlsMainGrid.ColumnDefinitions[0].Width = new GridLength(15, GridUnitType.Star);
            viewDeviceList.Visibility = Visibility.Visible;
            SidebarOpenner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the shared status grid into the overview on tab 0 and back into the control panel
        /// on tab 1. SelectionChanged bubbles up from inner selectors too, so the handler checks
        /// the tab index rather than the event.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The child count checks stop the grid from being added twice or removed from a panel
            // that does not hold it.
            if (tabDeviceControls.SelectedIndex == 0)
                if (gridVMSStatesOverview.Children.Count == 0)
                {
                    controlStatusGrid.Children.Remove(vmsStatusRootGird);
                    gridVMSStatesOverview.Children.Add(vmsStatusRootGird);
                }

            if (tabDeviceControls.SelectedIndex == 1)
                if (gridVMSStatesOverview.Children.Count == 1)
                {
                    gridVMSStatesOverview.Children.Remove(vmsStatusRootGird);
                    controlStatusGrid.Children.Add(vmsStatusRootGird);
                }
        }

        /// <summary>
        /// Clears the selected device's radar log and asks it for records. The count to read comes
        /// from reportcountreq.
        /// </summary>
        private void GETLOGRECORDS(object sender, RoutedEventArgs e)
        {
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            // Old records are cleared first, so the list only holds the reply to this request.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].radar_LOGS_data.Clear();
            try
            { 
            // Text that does not parse as a 16-bit number is ignored, and the previous count is
            // kept.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Log_messagereadcount = (int)(short.Parse(reportcountreq.Text));
            }
            catch
            {

            }
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.GETLOGRECORDS();
            return;
        }

        /// <summary>
        /// Plots the selected device's radar log as two series against record number, vehicle speed
        /// and speed limit, in a modal window. An empty log shows nothing.
        /// </summary>
        private void RECORDS_Plot(object sender, RoutedEventArgs e)
        {
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            int recordCount = myVMSBTDevices[listBoxBTVMS.SelectedIndex].radar_LOGS_data.Count;
            if (recordCount < 1) return;
            double[] speedData = new double[recordCount];
            double[] indexData = new double[recordCount];
            double[] limitData = new double[recordCount];

            // The x value is the record's position. For 3 records, x is 0, 1 and 2.
            for (int j = 0; j < recordCount; j++)
            {
                indexData[j] = j;
                speedData[j] = (double)myVMSBTDevices[listBoxBTVMS.SelectedIndex].radar_LOGS_data[j].Vehicle_speed;
                limitData[j] = (double)myVMSBTDevices[listBoxBTVMS.SelectedIndex].radar_LOGS_data[j].speed_limit;
            }
            ScottPlot.Plot speedPlot = new ScottPlot.Plot(800, 600);
            speedPlot.AddScatter(indexData, speedData);
            speedPlot.AddScatter(indexData, limitData);
            // ShowDialog blocks the handler until the plot window is closed.
            System.Windows.Forms.Form plotViewer = new ScottPlot.FormsPlotViewer(speedPlot, 600, 400, "ScottPlot Viewer");
            plotViewer.ShowDialog();
        }

        /// <summary>
        /// Clears the selected device's radar log and sets its decoded-log text to "clear".
        /// </summary>
        private void RECORDS_CLEAR(object sender, RoutedEventArgs e)
        {
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].radar_LOGS_data.Clear();
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_LOG_decoded_data = "clear";
            
            return;
        }

        /// <summary>
        /// Checks, stores and sends the radar settings of the selected connected device. When radar
        /// and over-speed messages are both on, the over-speed message ID must match a message in
        /// MyMessages, which is then sent shortly after the settings.
        /// </summary>
        private void Radar_Save_changes(object sender, RoutedEventArgs e)
        {
        #region verification

            // The ID stays 0 when the field does not parse, and 0 is rejected below as "not set".
            bool overSpeedMessageFound = false;
            int overSpeedMessageID=0;
            try
             {  overSpeedMessageID = (int)(short.Parse(Radar_OverMessage.Text));
             } catch { } 
            if (listBoxBTVMS.SelectedIndex < 0)
                return;
            // The check runs only when both boxes are ticked and the device is connected. Casting
            // IsChecked to bool needs each check box to be ticked or clear, not indeterminate.
            if ((bool)Radar_Status.IsChecked && (bool)(Radar_ShowOSM.IsChecked))
                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected)
                { 
                    if (overSpeedMessageID==0)
                    {
                        popupMessageTimer("Please Set Over speed Message", 1, false);
                        return;
                    }
                    for (int x = 0; x < MyMessages.Count; x++)
                    {
                        if (MyMessages[x].MessageID == overSpeedMessageID)
                        {
                            overSpeedMessageFound = true;
                            // The matching message is sent two seconds later on the UI thread,
                            // which lets the config below go first. The message found here and the
                            // device being saved are kept, so a later change of selection or of
                            // the list order cannot pick another one.
                            myMessage overSpeedMessage = MyMessages[x];
                            VMSBTDevice overSpeedDevice = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                            Thread sendThread = new Thread(() =>
                            {
                                Thread.Sleep(2000);
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    overSpeedDevice.MyMessageToBeSent = overSpeedMessage;
                                    overSpeedDevice.myCmdService.sendMessageToVMS();
                                }));
                            });
                            sendThread.Start();

                            break;
                        }
                    }
                    if (!overSpeedMessageFound)
                    {
                        popupMessageTimer("Please Add Over speed Message file to list", 1, false);
                        return;
                    }
                }
         #endregion
                
            if (listBoxBTVMS.SelectedIndex < 0) return;
            if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected) return;
            // Fields holding non-digits are reset to defaults, and an empty field saves nothing. The
            // parses below still throw on values outside the 16-bit range.
            if (Regex.IsMatch(Radar_SLimit.Text, @"[^0-9]")) { Radar_SLimit.Text = "0"; }
            if (Regex.IsMatch(Radar_OverMessage.Text, @"[^0-9]")) { Radar_OverMessage.Text = "0"; }
            if (Regex.IsMatch(Radar_ShowSpeedTime.Text, @"[^0-9]")) { Radar_ShowSpeedTime.Text = "1"; }
            if (Regex.IsMatch(Radar_ShowMessageTime.Text, @"[^0-9]")) { Radar_ShowMessageTime.Text = "1"; }
            if (Regex.IsMatch(Radar_ShowMessageGap.Text, @"[^0-9]")) { Radar_ShowMessageGap.Text = "0"; }
            if (Regex.IsMatch(Radar_ChangetodefaulumessageTime.Text, @"[^0-9]")) { Radar_ChangetodefaulumessageTime.Text = "1"; }
            // The radar settings are neither stored nor sent while any field is empty.
            if (Radar_SLimit.Text.Length == 0
                || Radar_OverMessage.Text.Length == 0
                || Radar_ShowSpeedTime.Text.Length == 0
                || Radar_ShowMessageTime.Text.Length == 0
                || Radar_ShowMessageGap.Text.Length == 0
                || Radar_ChangetodefaulumessageTime.Text.Length == 0
                )
                return;

            // Values are stored on the device object first. sendRadarconfigurations then sends
            // them from there.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_SLimit = (int)(short.Parse(Radar_SLimit.Text));
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_OverMessage = (int)(short.Parse(Radar_OverMessage.Text));
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeedTime = (int)(short.Parse(Radar_ShowSpeedTime.Text));
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowmessageTime = (int)(short.Parse(Radar_ShowMessageTime.Text));
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_speed_gap = (int)(short.Parse(Radar_ShowMessageGap.Text));
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Changeto_defaulu_messageTime = (int)(short.Parse(Radar_ChangetodefaulumessageTime.Text));
           
            // The check boxes are read as they stand, so an over-speed display can be saved
            // without the check above when the radar is off.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status = (bool)Radar_Status.IsChecked;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeed = (bool)Radar_ShowSpeed.IsChecked;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_log = (bool)Radar_log.IsChecked;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowOSMessage = (bool)Radar_ShowOSM.IsChecked;

            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected)
            {
                myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendRadarconfigurations();
            }}

        /// <summary>
        /// Advances the radar display state machine one step for the selected device and sets the
        /// image it shows. The states are off, idle, speed image and over-speed message, and
        /// counter and idlecounter carry between calls. The state checks run in sequence, so a
        /// change made early in a call is acted on later in the same call, for example off to idle
        /// to speed image in one step.
        /// </summary>
        private void radar_Display()
        {
            // Off moves to idle as soon as the radar is enabled.
            if (radarstate == RadarState.off)
            {
                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status)
                {
                    radarstate = RadarState.idle;                                          
                }
            }
            // Turning the radar off from any state restores the message whose 1-based ID the sign
            // reports and returns at once. VMS_MESSAGE_ID must parse as a number within
            // MyMessages.
            if (radarstate == RadarState.idle )
            { 
                    if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status)
                    {
                        radarstate = RadarState.off;

                        // The sign's message ID is 1-based; MyMessages holds message N at N - 1,
                        // so list order must match the IDs.
                        int idx = short.Parse(myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_MESSAGE_ID) - 1;
                        myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = MyMessages[idx];
                        myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);
                        return;
                    }
                    // A speed above Radar_speed_gap starts a display. Speed image wins over the
                    // over-speed message. With both turned off, the state stays idle.
                    if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Speed > myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_speed_gap)
                    {
                        if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeed)
                            radarstate = RadarState.speedmessage;
                        else if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowOSMessage)
                            radarstate = RadarState.overspeedmessage;

                        idlecounter = 0;
                    }
                }
            // Speed image state: shows the speed and counts calls. After Radar_ShowSpeedTime
            // calls, it moves to the over-speed message if that is on and the speed is above
            // Radar_SLimit.
            if (radarstate == RadarState.speedmessage)
            {
                if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status)
                {
                    radarstate = RadarState.off;
                    int idx = short.Parse(myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_MESSAGE_ID) - 1;
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = MyMessages[idx];
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);
                    return;
                }
                // A speed not above the gap counts as quiet, the same test that starts the display,
                // so a speed of 0 never reaches the speed image below.
                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Speed <= myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_speed_gap)
                {
                    // Quiet calls are counted. With Radar_Changeto_defaulu_messageTime 3, the
                    // fourth quiet call in a row returns to idle and restores the sign's own
                    // message.
                    idlecounter++;
                    if (idlecounter > myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Changeto_defaulu_messageTime)
                    {
                        radarstate = RadarState.idle;
                        int idx = short.Parse(myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_MESSAGE_ID) - 1;
                        myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = MyMessages[idx];
                        myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);
                        counter = 0;
                    }
                }
                else
                {
                    // Any speed above the gap clears the quiet count, so only unbroken quiet leads
                    // back to idle.
                    idlecounter = 0;
                    counter++;
                    // The speed image is picked by speed minus one, so speed 45 uses entry 44 of
                    // the radar images for radarscreensize.
                    int idx = myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Speed - 1;
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = from_radarArray(radarscreensize, idx);
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);
                    // The over-speed test uses the current speed at the moment the display time
                    // runs out. A slower speed then keeps the speed image and restarts the count.
                    if (counter >= myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeedTime)
                    {
                        counter = 0;
                        if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowOSMessage && myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Speed > myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_SLimit)
                        { 
                            radarstate = RadarState.overspeedmessage;
                            
                        }
                    }
                }
            }
                        // Over-speed state: shows the configured message for Radar_ShowmessageTime
                        // calls, then returns to the speed image if that is on. When
                        // Radar_ShowSpeed is off, this state is left only when Radar_Status turns
                        // off.
                        if (radarstate == RadarState.overspeedmessage)
                        { 

                            if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status)
                            {
                                radarstate = RadarState.off;
                                int idx = short.Parse(myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_MESSAGE_ID) - 1;
                                myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = MyMessages[idx];
                                myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);
                                return;
                            }
                            counter++;
                            // Radar_displaymessageID is the ID of the message the sign shows. It is
                            // found by MessageID, as the save checked it, not by its place in the list.
                            int overSpeedMessageID = myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_displaymessageID;
                            // FirstOrDefault gives null when no message has that ID.
                            myVMSBTDevices[listBoxBTVMS.SelectedIndex].currentVMSMessage = MyMessages.FirstOrDefault(m => m.MessageID == overSpeedMessageID);
                            myVMSBTDevices[listBoxBTVMS.SelectedIndex].setDisplayImage(true);

                            // counter is shared with the speed image state. It is set to 0 at each
                            // switch between the two, so each display gets its full time.
                            if (counter >= myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowmessageTime)
                            {
                                counter = 0;
                                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeed)
                                    radarstate = RadarState.speedmessage;
                            } 
                        }
        }
            }
    }
