/*
 * Lets the user change the name and password held by a connected Bluetooth device. The constructor
 * takes the device object and shows its user name. The save button checks, in order, the current
 * password, the new name length and the new password length. It stops at the first failure. Text
 * boxes accept only letters, digits and spaces, and the window shrinks while a text box has focus.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowAccountSettings.xaml
    /// </summary>
    public partial class WindowAccountSettings : Window
    {
        /// <summary>
        /// Height before the first shrink. Zero means it has not been recorded yet, so it is
        /// captured only once.
        /// </summary>
        double windowHeightOrigianl;
        private VMSNetworkClassLib.VMSBluetooth.VMSBTDevice curVMSBTDevice = new VMSNetworkClassLib.VMSBluetooth.VMSBTDevice();
        public WindowAccountSettings(VMSNetworkClassLib.VMSBluetooth.VMSBTDevice VMSBTDevice)
        {
            InitializeComponent();
            curVMSBTDevice = VMSBTDevice;
            txtDeviceName.Text = curVMSBTDevice.UserName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Verify password matches
            //Verify new password
            //Verify new name,  then send to device. 
            if (txtBoxCurrentPass.Text != curVMSBTDevice.BTPassCode)
            {
                txtHelpMessage.Text = "Current password is incorrect, try again.";
            }
            else if(txtBoxNewName.Text.Length < 6)
            {
                txtHelpMessage.Text = "New Name must be 6 characters, try again.";
            }
            else if (txtBoxNewPass.Text.Length < 4)
            {
                txtHelpMessage.Text = "New Password must be atleast 4 characters, try again.";
            }
            else
            {
                // Reached only when the typed password equals BTPassCode and both length checks
                // pass. The pending name and password are assigned before the command is sent.
                curVMSBTDevice.PendUserName = txtBoxNewName.Text;
                curVMSBTDevice.PendPassword = txtBoxNewPass.Text;
                curVMSBTDevice.myCmdService.sendUserCommand(VMSNetworkClassLib.VMSBluetooth.VMSBTCommandsService.commandTypeEnum.SET_UserPASS);
                curVMSBTDevice.isRememberPass = (bool)txtBoxIsPWSaved.IsChecked;
                txtHelpMessage.Text = "Changing Device Info, please wait...";
            }
        }

        private void filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var filterText = (TextBox)sender;
            // The caret position is saved before the Text assignment and put back after it, so the
            // replacement does not move the caret. Removing a character raises TextChanged again,
            // but that second pass finds nothing to remove.
            var selectPos = filterText.SelectionStart;
            filterText.Text = Regex.Replace(filterText.Text, "[^0-9a-zA-Z ]", ""); //string to be filitered from txtbox
            filterText.SelectionStart = selectPos;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtBoxIsPWSaved_Checked(object sender, RoutedEventArgs e)
        {
            // Only sets the flag. Button_Click copies the checkbox state again when saving.
            curVMSBTDevice.isRememberPass = true;
        }


        private void txtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if(windowHeightOrigianl==0)windowHeightOrigianl = this.ActualHeight;
            // Example: a window 900 units tall drops to 500 while a text box has focus.
            this.Height = windowHeightOrigianl / 1.8;
            this.VerticalAlignment = VerticalAlignment.Top;
        }

        private void txtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Height = windowHeightOrigianl;
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Taking focus off the text boxes on a click elsewhere lets txtBox_LostFocus restore
            // the height.
            this.gridMain.Focus();
        }
    }
}
