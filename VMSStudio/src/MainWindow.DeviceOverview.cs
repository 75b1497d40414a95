/*
 * Handles the overview and local-control parts of the main window for a Bluetooth-connected
 * message sign with an attached board. A connect click picks a saved or entered passcode and
 * pairs. It then subscribes the window to the device's connection and command-status events and
 * connects. Those events arrive through handlers that marshal their work onto the UI thread with
 * the dispatcher. The connection handler binds the grids to the selected device and stores a
 * working passcode. The status handler drives the progress popup, the account-change follow-up and
 * the configuration-dependent tabs, and resends board commands until the reported board state
 * matches what the user set.
 */
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Windows.Forms;
using LedmatrixControl;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using VMSNetworkClassLib.VMSBluetooth;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using ListBox = System.Windows.Controls.ListBox;
using WindowsFormsIntegration = System.Windows.Forms.Integration;
using System.Linq.Expressions;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.Effects;
using LinearGradientBrush = System.Windows.Media.LinearGradientBrush;
using VMSNetworkClassLib;
using System.Windows.Media.Animation;
using System.Media;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        public bool InvokeRequired { private set; get; }

        /// <summary>
        /// Rejects any non-digit character in the six radar fields, which are checked in a fixed
        /// order. Only the first field found holding a non-digit is corrected per call: a message
        /// is shown and that field's last character is dropped, so typing "65k" into the speed
        /// limit leaves "65". An empty field matches nothing and is left alone.
        /// </summary>
        private void Radar_widget_changes(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(Radar_SLimit.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_SLimit.Text = Radar_SLimit.Text.Remove(Radar_SLimit.Text.Length - 1);
            }
            else if(Regex.IsMatch(Radar_OverMessage.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_OverMessage.Text = Radar_OverMessage.Text.Remove(Radar_OverMessage.Text.Length - 1);
            }
            else if (Regex.IsMatch(Radar_ShowSpeedTime.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_ShowSpeedTime.Text = Radar_ShowSpeedTime.Text.Remove(Radar_ShowSpeedTime.Text.Length - 1);
            }
            else if (Regex.IsMatch(Radar_ShowMessageTime.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_ShowMessageTime.Text = Radar_ShowMessageTime.Text.Remove(Radar_ShowMessageTime.Text.Length - 1);
            }
            else if (Regex.IsMatch(Radar_ShowMessageGap.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_ShowMessageGap.Text = Radar_ShowMessageGap.Text.Remove(Radar_ShowMessageGap.Text.Length - 1);
            }
            else if (Regex.IsMatch(Radar_ChangetodefaulumessageTime.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                Radar_ChangetodefaulumessageTime.Text = Radar_ChangetodefaulumessageTime.Text.Remove(Radar_ChangetodefaulumessageTime.Text.Length - 1);
            }
        }

        #region overview
        /// <summary>
        /// Switches to the local-controls tab and plays the click sound; btnRtnToOV_Click does the
        /// reverse.
        /// </summary>
        private void btnOVVMSsettings_Click(object sender, RoutedEventArgs e)
        {
            tabDeviceControls.SelectedItem = vmsTabLocalControls;
            soundBeep.Play();
        }
        private void btnRtnToOV_Click(object sender, RoutedEventArgs e)
        {
            tabDeviceControls.SelectedItem = overViewTab;
            soundBeep.Play();
        }

        private void tabDeviceControls_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void gridVMSStatesOverview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (tabDeviceControls.SelectedIndex == 0)
            {
            }
        }
        private void vmsStatusRootGird_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (tabDeviceControls.SelectedIndex == 1)
            {
            }
        }

        /// <summary>
        /// Board controls show only if the AB bit is set. The message sign view and
        /// its tabs depend on VMS. The radar checkboxes are loaded from the selected
        /// device, so a device must be selected.
        /// </summary>
        private void setHWConfigEn(enumVMSHWConfigBits hwConfig) {
            // Each flag is tested by masking, so the result equals the flag only when that bit is
            // set, whatever other bits hwConfig carries.
            if ((hwConfig & enumVMSHWConfigBits.AB) == enumVMSHWConfigBits.AB)
            {
                abView.Visibility = Visibility.Visible;
            }
            else {
                abView.Visibility = Visibility.Collapsed;
            }
            if ((hwConfig & enumVMSHWConfigBits.VMS) == enumVMSHWConfigBits.VMS)
            {
                vmsView.Visibility = Visibility.Visible;
                vmsTabLocalControls.IsEnabled = true;
                RadarTab.IsEnabled = true;
                LogsTab.IsEnabled = true;
                // The radar check boxes are copied here from the selected device, so they show its
                // values as of this configuration update; SelectedIndex must be a valid index at
                // this point.
                Radar_Status.IsChecked = myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_Status;
                Radar_ShowSpeed.IsChecked = myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_ShowSpeed;
                Radar_log.IsChecked = myVMSBTDevices[listBoxBTVMS.SelectedIndex].Radar_log;
            }
            else
            {
                // Only the sign view is collapsed here; the tabs enabled in the branch above keep
                // whatever state they already had.
                vmsView.Visibility = Visibility.Collapsed;
            }
        }

        private void abView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Connects to the device selected in listBoxBTVMS. A saved passcode stored under the same
        /// device name is applied first. Without one, the passcode dialog is shown modally; with
        /// one, the device is paired directly. After that branch, the size, the event subscriptions
        /// and the connect call run regardless of how pairing went.
        /// </summary>
        private void buttonConnectToVMS_Click(object sender, RoutedEventArgs e)
        {
            foreach (myUserPassCLass i in mySavePassFile.myUserPasss)   //use the saved passcode of this device
            {
                // The loop does not stop at the first match, so if several saved entries share the
                // name, the last one's passcode is used.
                if (i.DeviceName == myVMSBTDevices[listBoxBTVMS.SelectedIndex].DeviceName)
                {
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].isRememberPass = true;
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].BTPassCode = i.DevicePass;
                }
            }
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].Authenticated = false;
            if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Authenticated || !myVMSBTDevices[listBoxBTVMS.SelectedIndex].isRememberPass)
            {
                if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].isRememberPass)
                {
                    WindowPassCodeRequest x = new WindowPassCodeRequest(myVMSBTDevices[listBoxBTVMS.SelectedIndex]);
                    x.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    x.WindowState = WindowState.Normal;
                    x.ShowDialog();
                }
                else
                {
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].pairToBTDevice();
                    if (!myVMSBTDevices[listBoxBTVMS.SelectedIndex].Authenticated)
                    {
                        // A failed pairing with a saved passcode deletes that entry, clears the
                        // remember flag and rewrites the pass file, so the next attempt opens the
                        // passcode dialog instead.
                        foreach (myUserPassCLass i in mySavePassFile.myUserPasss)   //saved passcode failed, forget it
                        {
                            if (i.DeviceName == myVMSBTDevices[listBoxBTVMS.SelectedIndex].DeviceName)
                            {
                                // The break right after Remove is required, because continuing a
                                // foreach over a list that was just changed would throw.
                                mySavePassFile.myUserPasss.Remove(i);
                                break;
                            }
                        }
                        myVMSBTDevices[listBoxBTVMS.SelectedIndex].isRememberPass = false;
                        savePassFile();
                        popupMessageTimer("fail to connect, try again.", 2, false);
                    }
                }
            }
            // The size and the handlers come first: the connect thread reports through
            // onBTConnectionChanged and starts the init sequence, whose frame read checks the size.
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].setVMSSize(pixelRow, pixelCol);
            // Both events are reached through the type name, so they are static. Removing the
            // handler before adding it keeps a single subscription however many times Connect is
            // clicked, so each event is handled once.
            VMSBTDevice.onBTConnectionChanged -= VMSBTDevice_onBTConnectionChanged;
            VMSBTDevice.onBTConnectionChanged += VMSBTDevice_onBTConnectionChanged;
            VMSBTCommandsService.statusChanged -= VMSBTCommandsService_statusChanged;
            VMSBTCommandsService.statusChanged += VMSBTCommandsService_statusChanged;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].connectToBTDevice();
        }
        private void gridQTControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // While the control grid has focus the status grid is docked at the bottom; LostFocus
            // docks it back at the top.
            DockPanel.SetDock(vmsStatusRootGird, Dock.Bottom);
        }
        private void gridQTControl_LostFocus(object sender, RoutedEventArgs e)
        {
            DockPanel.SetDock(vmsStatusRootGird, Dock.Top);
        }
        #endregion

        #region VMSLocalControl
        private void gridDeviceOverview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void btnEditList_Click(object sender, RoutedEventArgs e)
        {
            MainTabs.SelectedItem = MessageEditorTab;
        }
        private void btnRtnToVMSControl_Click(object sender, RoutedEventArgs e)
        {
            // Returning to local controls happens only in the BT_localControl software type; in
            // any other type the click leaves the current tab unchanged.
            if (Software_Type == softType.BT_localControl)
            {
                MainTabs.SelectedItem = VMS_LocalControls;
            }

        }
        private void btnGF_Click(object sender, RoutedEventArgs e)
        {
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendGetCurFrame();
        }
        private void buttonSymbols_Click(object sender, RoutedEventArgs e)
        {
            // The popup is sized from the drawing panel's current rendered size: with a panel of
            // 800 by 400, MaxWidth becomes 700, Height becomes 420 and the symbol list becomes
            // 360.
            popupSymbolsWindow.IsOpen = true;
            popupSymbolsWindow.PlacementTarget = this.DrawingPanel;
            popupSymbolsWindow.VerticalOffset = 25.0;
            popupSymbolsWindow.Placement = PlacementMode.Center;
            popupSymbolsWindow.MaxWidth = DrawingPanel.ActualWidth - 100;
            popupSymbolsWindow.Height = DrawingPanel.ActualHeight + 20;
            listboxSymbols.Height = DrawingPanel.ActualHeight * 0.9;

        }
        private void buttonCloseSymbols_Click(object sender, RoutedEventArgs e)
        {
            popupSymbolsWindow.IsOpen = false;
        }
        #endregion

        private void btnChangeAccountD_Click(object sender, RoutedEventArgs e)
        {
            // The window is kept in winAccSettings because the status handler later writes a
            // confirmation into it and closes it when the account change completes.
            winAccSettings = new WindowAccountSettings(myVMSBTDevices[listBoxBTVMS.SelectedIndex]);
            winAccSettings.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            winAccSettings.WindowState = WindowState.Normal;
            winAccSettings.ShowDialog();
        }

        private void popupSymbolsWindow_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void viewAllMsgList_Click(object sender, MouseButtonEventArgs e)
        {
            viewAllMessage();
        }

        private void btnOVVMSDown_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click when the sign is already down or on its way down, so no repeat
            // command is sent; this handler passes true to sendSetVMS_UpDown and the up handler
            // passes false.
            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_UP_DOWN == "DOWN" || myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_UP_DOWN == "FALLING")
                return;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendSetVMS_UpDown(true);
            soundBeep.Play();
        }

        private void ListBoxControlMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }



        private void reporttimH_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void btnOVVMSUp_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the down handler: ignored while the sign is UP or RISING, and false is
            // sent to request raising.
            if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_UP_DOWN == "UP" || myVMSBTDevices[listBoxBTVMS.SelectedIndex].VMS_UP_DOWN == "RISING")
                return;
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].myCmdService.sendSetVMS_UpDown(false);
            soundBeep.Play();
        }

        private void buttonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            myVMSBTDevices[listBoxBTVMS.SelectedIndex].disconnectFromBTDevice();
        }
        /// <summary>
        /// Runs for each command-status event from the command service. The work is pushed onto the
        /// UI thread with a synchronous Dispatcher.Invoke, so the raising thread waits until the UI
        /// update finishes. The flags decide which parts run: progress popup, radar display,
        /// account-name change, configuration and board-state reconciliation. The display image
        /// update and the board-status comparisons run on every event.
        /// </summary>
        private void VMSBTCommandsService_statusChanged(bool displayChanged, bool isConfigureCMD, bool isChangedInfo, bool isCmdComplete)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // With no device selected SelectedIndex is -1, and indexing the list would throw,
                // so the whole update is skipped.
                if (listBoxBTVMS.SelectedIndex < 0)
                    return;
                VMSBTDevice curDevice = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                if (!isCmdComplete)      //if command is on going
                {
                    popupMessageOnOff("command in progress... please wait", true);
                }
                else
                {
                    popupMessageOnOff("complete", false);
                    // Radar values are redisplayed only after an ordinary completed command, not
                    // after an account change or a configuration command.
                    if (!isChangedInfo && !isConfigureCMD)
                        radar_Display();
                }
                if (isChangedInfo)      //if Information is changed (Account names and password)
                {
                    // The saved entry under the old name is dropped and the file rewritten before
                    // the name changes, so the old passcode is no longer stored.
                    foreach (myUserPassCLass i in mySavePassFile.myUserPasss)   //if the information is saved before, then delete the info
                    {
                        if (i.DeviceName == curDevice.DeviceName)
                        {
                            mySavePassFile.myUserPasss.Remove(i);
                            break;
                        }
                    }
                    savePassFile();
                    // The new name keeps the first nine characters of the old one and appends a
                    // dash and the pending user name; for example "AAAAAAAAA-x" with pending name
                    // "y" becomes "AAAAAAAAA-y". The name must be at least nine characters long,
                    // or Remove throws.
                    curDevice.DeviceName = curDevice.DeviceName.Remove(9, (curDevice.DeviceName.Length - 9)) + "-" + curDevice.PendUserName;
                    curDevice.BTPassCode = curDevice.PendPassword;
                    // winAccSettings must be the window opened by btnChangeAccountD_Click; it
                    // receives a confirmation text and is then closed.
                    winAccSettings.txtHelpMessage.Text = "Password and Names is changed.";
                    winAccSettings.Close();
                }
                curDevice.setDisplayImage(displayChanged);
                // The user controls are synced to the board only once per device, on the first
                // board status report, so later reports don't overwrite what the user has set.
                if (!curDevice.firstABStatusCompleted && curDevice.ABStatusUpdated)
                {
                    abUserControls.syncABControls(curDevice.abStatesCurrent);
                    curDevice.firstABStatusCompleted = true;
                }
                if (isConfigureCMD)
                {
                    abUserControls.setConfiguration(curDevice.abConfigBits);
                    abStatusControl1.setConfiguration(curDevice.abConfigBits);
                    // Board-only devices skip setHWConfigEn, so the sign view and its tabs keep
                    // their current state.
                    if (!curDevice.IS_AB_ONLY)
                        setHWConfigEn(curDevice.hwConfigbits);
                    // The radar and logs tabs are made Hidden rather than Collapsed, so they keep
                    // their space in the tab strip.
                    if (curDevice.radarEnableddevice)
                    {
                        RadarTab.Visibility = Visibility.Visible;
                        LogsTab.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        RadarTab.Visibility = Visibility.Hidden;
                        LogsTab.Visibility = Visibility.Hidden;
                    }
                }
                // The status display is refreshed only when the reported state differs. The user
                // controls are disabled while the board reports a communications failure.
                if (!abStatusControl1.abS.abCompareProperty(curDevice.abStatesCurrent))
                {
                    abStatusControl1.updateStatus(curDevice.abStatesCurrent);
                    abUserControls.IsEnabled = !abStatusControl1.abS.IsCommsFail;
                }
                // Whatever the user has set but the board does not yet report is sent again on
                // every status event, so commands repeat until the reported state catches up. Each
                // differing item sends its own command, with ABCurrentControlType set for that
                // item.
                if (!abUserControls.abControlState.abCompareProperty(abStatusControl1.abS))
                {
                    //resend what the user set until the board reports the same state
                    if (abUserControls.abControlState.ActuatorOps != abActuatorOps.None
                        && abUserControls.abControlState.ActuatorOps != abStatusControl1.abS.ActuatorOps
                        && !curDevice.myCmdService.abUDWaitFlg)
                    {
                        // The actuator is resent only when no up/down wait is pending and the
                        // board is at the opposite end position. Raising is resent while the board
                        // reports Lowered, and Lowering while it reports Raised. Any other
                        // reported state sends nothing.
                        if (abUserControls.abControlState.ActuatorOps == abActuatorOps.Raising && abStatusControl1.abS.ActuatorOps == abActuatorOps.Lowered)
                        {
                            abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_UP_U;
                            curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                        }
                        else if (abUserControls.abControlState.ActuatorOps == abActuatorOps.Lowering && abStatusControl1.abS.ActuatorOps == abActuatorOps.Raised)
                        {
                            abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_DOWN_D;
                            curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                        }
                    }
                    if (abUserControls.abControlState.IsBeaconOn != abStatusControl1.abS.IsBeaconOn)
                    {
                        abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_BEACON_W;
                        curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                    }
                    if (abUserControls.abControlState.IsWorkLightLeftOn != abStatusControl1.abS.IsWorkLightLeftOn)
                    {
                        abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_WL_p;
                        curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                    }
                    if (abUserControls.abControlState.IsWorkLightRightOn != abStatusControl1.abS.IsWorkLightRightOn)
                    {
                        abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_WR_p;
                        curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                    }
                    if (abUserControls.abControlState.PatternsBack != abStatusControl1.abS.PatternsBack)
                    {
                        // The back and front patterns both use the sequence command type, so a
                        // difference in either sends the same kind of command.
                        abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_SEQUENCE_Q;
                        curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                    }
                    if (abUserControls.abControlState.PatternsFront != abStatusControl1.abS.PatternsFront)
                    {
                        abUserControls.abControlState.ABCurrentControlType = VMSNetworkClassLib.ABStatus.abControlType.AB_SEQUENCE_Q;
                        curDevice.myCmdService.sendABCMD(abUserControls.abControlState);
                    }
                }
            }));
        }

        /// <summary>
        /// Copies the selected device's current board state into both the status display and the
        /// user controls. This makes the two equal, so the resend logic in the status handler finds
        /// nothing to send.
        /// </summary>
        private void updateABControlStatus()
        {
            abStatusControl1.updateStatus(myVMSBTDevices[listBoxBTVMS.SelectedIndex].abStatesCurrent);
            abUserControls.syncABControls(myVMSBTDevices[listBoxBTVMS.SelectedIndex].abStatesCurrent);
        }

        /// <summary>
        /// Runs on each connection change and re-binds the status, control, radar and log grids to
        /// whichever device is selected; sender is not used.
        /// </summary>
        private void VMSBTDevice_onBTConnectionChanged(object sender)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (listBoxBTVMS.SelectedIndex < 0)
                    return;
                controlStatusGrid.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                gridVMSStatesControls.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                RadarGrid.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                LogsTabGrid.DataContext = myVMSBTDevices[listBoxBTVMS.SelectedIndex];
                if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].Connected)
                {
                    tabDeviceControls.IsEnabled = true;
                    // The board comms-fail flag follows the link: it is cleared here on connect
                    // and set on disconnect. The status handler reads that flag to enable or
                    // disable the user controls.
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].abStatesCurrent.IsCommsFail = false;
                    panelWelcomeMsg.Visibility = Visibility.Collapsed;
                    // A passcode that connected successfully is remembered. An existing entry with
                    // the same device name gets the new passcode; otherwise a new entry is added.
                    if (myVMSBTDevices[listBoxBTVMS.SelectedIndex].isRememberPass)
                    {
                        myUserPassCLass tempUP = new myUserPassCLass();
                        tempUP.DeviceName = myVMSBTDevices[listBoxBTVMS.SelectedIndex].DeviceName;
                        tempUP.DevicePass = myVMSBTDevices[listBoxBTVMS.SelectedIndex].BTPassCode;
                        foreach (myUserPassCLass i in mySavePassFile.myUserPasss)
                        {
                            if (i.DeviceName == tempUP.DeviceName)
                            {
                                i.DevicePass = tempUP.DevicePass;
                                savePassFile();
                                // Returning after updating an existing entry skips the insert
                                // below; this only leaves the dispatcher action.
                                return;
                            }
                        }
                        // New entries go to the front and the list is capped at nine. When an
                        // insert makes ten entries, the one at index 9, the last in the list, is
                        // dropped.
                        mySavePassFile.myUserPasss.Insert(0, tempUP);
                        if (mySavePassFile.myUserPasss.Count > 9)
                            mySavePassFile.myUserPasss.RemoveAt(9);
                        savePassFile();
                    }
                }
                else
                {
                    // A disconnect disables the whole device tab control, so no command handler
                    // can run against the unconnected device from those tabs.
                    tabDeviceControls.IsEnabled = false;
                    myVMSBTDevices[listBoxBTVMS.SelectedIndex].abStatesCurrent.IsCommsFail = true;
                }
            }));
        }
    }
}
