/*
 * Asks for a Bluetooth passcode for one device and runs the pairing call on a background worker,
 * so the window stays responsive. Pressing the button, or Enter in the password box, copies the
 * passcode and the remember flag into the device object. It then shows the progress bar and
 * disables the button until the worker completes. Completion closes the window if the device
 * reports it is authenticated, and otherwise shows a retry message. The password box shrinks the
 * window while it has focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VMSNetworkClassLib.VMSBluetooth;
using System.Windows.Threading;
using System.ComponentModel;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowPassCodeRequest.xaml
    /// </summary>
    /// 
    public partial class WindowPassCodeRequest : Window
    {
        //Classes Local Variables
        private VMSBTDevice myVMSBTDevice;
        /// <summary>
        /// Two-second timer whose handler stops it first, so each start yields one tick, then runs
        /// the same result check as the worker's completion handler.
        /// </summary>
        private DispatcherTimer pairTimer = new DispatcherTimer();
        private BackgroundWorker btPairingBGWorker;
        private double windowHeightOrigianl;

        public WindowPassCodeRequest(VMSBTDevice vMSBTDevice)
        {
            InitializeComponent();

            myVMSBTDevice = vMSBTDevice;
            txtBlockVMSid.Text = myVMSBTDevice.DeviceName;

            btPairingBGWorker = new BackgroundWorker();
            btPairingBGWorker.DoWork += BtPairingBGWorker_DoWork;
            btPairingBGWorker.RunWorkerCompleted += BtPairingBGWorker_RunWorkerCompleted;
            pairTimer.Interval = new TimeSpan(0, 0, 0, 0, 2000);
            pairTimer.Tick += PairTimer_Tick;

            // Before layout ActualHeight is 0, so the focus handler records the height again when
            // it finds 0 here.
            windowHeightOrigianl = ActualHeight;
        }

        private void BtPairingBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBPass.Visibility = Visibility.Hidden;
            btnEnterPassword.IsEnabled = true;
            // DoWork returns nothing, so the outcome is read from the device object rather than
            // from e.Result.
            if (myVMSBTDevice.Authenticated)
            {
                Close();
            }
            else
            {
                txtBlockReq.Text = "Failed to connect, try again";
            }
        }

        private void BtPairingBGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs off the UI thread, so it must not touch any controls.
            myVMSBTDevice.pairToBTDevice();
        }

        private void btnEnterPassword_Click(object sender, RoutedEventArgs e)
        {
            // IsBusy stops a second pairing from starting while one is running, for example when
            // Enter is pressed twice.
            if(!btPairingBGWorker.IsBusy)
            {
                progressBPass.Visibility = Visibility.Visible;
                btnEnterPassword.IsEnabled = false;
                // The passcode and remember flag are set before RunWorkerAsync, so the pairing
                // call sees them.
                myVMSBTDevice.BTPassCode = txtBoxPassword.Text;
                if (checkBoxRemPass.IsChecked == true)
                {
                    myVMSBTDevice.isRememberPass = true;
                }
                else
                {
                    myVMSBTDevice.isRememberPass = false;
                }
                
                btPairingBGWorker.RunWorkerAsync();              
            }
            
        }

        private void PairTimer_Tick(object sender, EventArgs e)
        {
            pairTimer.Stop();
            progressBPass.Visibility = Visibility.Hidden;
            btnEnterPassword.IsEnabled = true;

            if (myVMSBTDevice.Authenticated)
            {
                Close();
            }
            else
            {
                txtBlockReq.Text = "Failed to connect, try again";
            }
        }

        private void txtBoxPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                // Raising ClickEvent reuses the button's handler, so Enter follows the same IsBusy
                // guard.
                btnEnterPassword.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            gridMain.Focus(); //to end focus of textbox
        }

        private void txtBoxPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            if (windowHeightOrigianl == 0)
                windowHeightOrigianl = this.ActualHeight;
            // An original height of 360 gives 200, and the window is pinned to the top.
            this.Height = windowHeightOrigianl / 1.8;
            this.VerticalAlignment = VerticalAlignment.Top;
        }

        private void txtBoxPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Height = windowHeightOrigianl;
        }
    }
}
