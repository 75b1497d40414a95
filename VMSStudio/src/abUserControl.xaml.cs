/*
 * Control panel for the device's arrow-board patterns, beacons, work lights and sign actuator.
 * Each user action writes into the shared abControlState and sets its ABCurrentControlType to name
 * the command. It then raises the static onAbStateChange event with that state, and most handlers
 * then disable the whole control for 500 ms through timerFreezeBtns. setConfiguration shows or
 * hides panels from configuration bits. syncABControls loads a given status into abControlState
 * and the buttons without raising the event. A Front/Back toggle switches between two grids of
 * pattern checkboxes, with abControlState.IsFront recording which one is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Linq;
using VMSNetworkClassLib;
using VMSBluetooth = VMSNetworkClassLib.VMSBluetooth;
using System.Windows.Forms;
using System;
using System.Windows.Threading;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for abUserControl.xaml
    /// </summary>
    public partial class abUserControl : System.Windows.Controls.UserControl
    {
        public delegate void abControlStateChangedEventHandler(ABStatus ab_State);
        /// <summary>
        /// Static, so each subscriber hears changes from every abUserControl instance. Every raise
        /// passes abControlState itself, with ABCurrentControlType saying which field the action
        /// changed.
        /// </summary>
        public static event abControlStateChangedEventHandler onAbStateChange;
        private bool isFreezed = false;
        public ABStatus abControlState;
        public ABStatus abControlStateFront;
        public ABStatus abControlStateBack;
        /// <summary>
        /// Runs once per freeze: its Tick stops it and re-enables the control 500 ms after the
        /// action.
        /// </summary>
        DispatcherTimer timerFreezeBtns = new DispatcherTimer();
        public abUserControl()
        {
            InitializeComponent();
            abControlState = new ABStatus();
            abControlStateFront = new ABStatus();
            abControlStateBack = new ABStatus();
            timerFreezeBtns.Tick += TimerFreezeBtns_Tick;
            timerFreezeBtns.Interval = new TimeSpan(0, 0, 0, 0, 500);
            gridABBack.Visibility = Visibility.Visible;
            gridABFront.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Ends a freeze. Stopping the timer here makes each freeze last exactly one tick.
        /// </summary>
        private void TimerFreezeBtns_Tick(object sender, EventArgs e)
        {
            isFreezed = false;
            timerFreezeBtns.Stop();
            abBtnWL.IsEnabled = true;
            this.IsEnabled = true;
        }
        /// <summary>
        /// Called after the event is raised. Disabling the whole control blocks further clicks
        /// until the tick, so actions cannot follow each other faster than every 500 ms.
        /// </summary>
        private void startFreeze()
        {
            timerFreezeBtns.Start();
            isFreezed = true;
            this.IsEnabled = false;
        }
        /// <summary>
        /// Each feature bit is tested on its own, so any mix of bits is valid. Example:
        /// SignMovementEN | PilotLightEN shows the up/down buttons and both work-light panels and
        /// hides beacon 1. It collapses beacons 2 and 3 so they take no layout space, and hides the
        /// front/back toggle while forcing the back grid.
        /// </summary>
        public void setConfiguration(VMSBluetooth.enumABConfigBits bitFlags)
        {
            // (bitFlags & 1) -- specifies actuator up/down
            if ((bitFlags & VMSBluetooth.enumABConfigBits.SignMovementEN) == VMSBluetooth.enumABConfigBits.SignMovementEN)
            {
                abUP.Visibility = Visibility.Visible; abDN.Visibility = Visibility.Visible;
            }
            else
            {
                abUP.Visibility = Visibility.Hidden; abDN.Visibility = Visibility.Hidden;
            }
            //Beacon 1
            // (bitFlags & 2) -- specifies Beacon 1 op
            if ((bitFlags & VMSBluetooth.enumABConfigBits.BecaonEN) == VMSBluetooth.enumABConfigBits.BecaonEN)
            { panelBC1.Visibility = Visibility.Visible; }
            else {panelBC1.Visibility = Visibility.Hidden; }
            // (bitFlags & 8) -- specifies Beacon 2 & 3
            if ((bitFlags & VMSBluetooth.enumABConfigBits.ExtraBeaconEN) == VMSBluetooth.enumABConfigBits.ExtraBeaconEN)
            {
                panelBecaon2.Visibility = Visibility.Visible;
                panelBecaon3.Visibility = Visibility.Visible;
            }
            else { panelBecaon2.Visibility = Visibility.Collapsed; panelBecaon3.Visibility = Visibility.Collapsed; }
            //concealment
            if ((bitFlags & (VMSBluetooth.enumABConfigBits)0x40) == (VMSBluetooth.enumABConfigBits)0x40)
            {}
            //Noise maker
            if ((bitFlags & (VMSBluetooth.enumABConfigBits)0x80) == (VMSBluetooth.enumABConfigBits)0x80)
            {}
            // (bitFlags & 0x100) -- specifies Work lights 1 & 2
            if ((bitFlags & VMSBluetooth.enumABConfigBits.PilotLightEN) == VMSBluetooth.enumABConfigBits.PilotLightEN)
            { panelWLL.Visibility = Visibility.Visible; panelWLR.Visibility = Visibility.Visible; }
            else { panelWLL.Visibility = Visibility.Hidden; panelWLR.Visibility = Visibility.Hidden; }
            // (bitFlags & 512) -- specifies Front/Back configuration
            if ((bitFlags & VMSBluetooth.enumABConfigBits.FrontControllerEN) == VMSBluetooth.enumABConfigBits.FrontControllerEN)
            {
                abBtnFrontBack.Visibility = Visibility.Visible; 
            }
            else 
            { 
                // Without a front controller the toggle is hidden, and the back grid and IsFront =
                // false are forced. With one, the current grid choice is left as it is.
                abBtnFrontBack.Visibility = Visibility.Hidden;
                gridABBack.Visibility = Visibility.Visible;
                gridABFront.Visibility = Visibility.Hidden;
                abControlState.IsFront = false;
            }
        }
        private void abAllChecks_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            // The clicked box's state is captured first because the next step clears all four
            // boxes on its side, the clicked one included. Restoring it afterwards leaves at most
            // one box of that side checked, like a radio group that can also be emptied.
            var item = (System.Windows.Controls.CheckBox)sender;
            bool toggled_checked = item.IsChecked.Value;
            // A tag containing 'F', such as "abFL", picks the front set of four. Any other tag,
            // such as "abL", picks the back set.
            if (item.Tag.ToString().Contains('F'))
            {
                abFRA.IsChecked = false; abFLA.IsChecked = false;
                abFDA.IsChecked = false; abFCA.IsChecked = false;
            }
            else
            {
                abRA.IsChecked = false; abLA.IsChecked = false;
                abDA.IsChecked = false; abCA.IsChecked = false;
            }
            item.IsChecked = toggled_checked;
            if (item.IsChecked == false)
            {
                // With no box checked the pattern for the side of the clicked box is reset to
                // Blank, whichever way the Front/Back toggle stands.
                if (!item.Tag.ToString().Contains('F'))
                    abControlState.PatternsBack = abPatterns.Blank;
                else
                    abControlState.PatternsFront = abPatterns.Blank;
            }
            else
            {
                // Example: tag "abC" sets PatternsBack to WigWag and leaves PatternsFront alone. A
                // tag outside these eight leaves both patterns unchanged, though the event is
                // still raised below.
                switch ((string)item.Tag)
                {
                    case "abL":
                        abControlState.PatternsBack = abPatterns.Left;
                        break;
                    case "abR":
                        abControlState.PatternsBack = abPatterns.Right;
                        break;
                    case "abD":
                        abControlState.PatternsBack = abPatterns.Double;
                        break;
                    case "abC":
                        abControlState.PatternsBack = abPatterns.WigWag;
                        break;
                    case "abFL":
                        abControlState.PatternsFront = abPatterns.Left;
                        break;
                    case "abFR":
                        abControlState.PatternsFront = abPatterns.Right;
                        break;
                    case "abFD":
                        abControlState.PatternsFront = abPatterns.Double;
                        break;
                    case "abFC":
                        abControlState.PatternsFront = abPatterns.WigWag;
                        break;
                }
            }
            // Both pattern fields travel in one sequence command, whichever side changed.
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_SEQUENCE_Q;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abBtnWL_Click(object sender, RoutedEventArgs e)
        {
            // Each button handler follows the same steps: copy the toggle state into
            // abControlState, name the command type, raise the event, then freeze.
            abControlState.IsWorkLightLeftOn = (bool)((sender as ToggleButton)).IsChecked;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_WL_p;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abBtnWR_Click(object sender, RoutedEventArgs e)
        {
            abControlState.IsWorkLightRightOn = (bool)((sender as ToggleButton)).IsChecked;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_WR_p;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abBtnBC1_Click(object sender, RoutedEventArgs e)
        {
            // All three beacon buttons send AB_BEACON_W, so the receiver gets the whole state with
            // every beacon flag, not just the one that changed.
            abControlState.IsBeaconOn = (bool)(sender as ToggleButton).IsChecked;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_BEACON_W;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abBtnBC2_Click(object sender, RoutedEventArgs e)
        {
            abControlState.IsBeaconOn2 = (bool)(sender as ToggleButton).IsChecked;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_BEACON_W;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abBtnBC3_Click(object sender, RoutedEventArgs e)
        {
            abControlState.IsBeaconOn3 = (bool)(sender as ToggleButton).IsChecked;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_BEACON_W;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abUP_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void abUP_Click(object sender, RoutedEventArgs e)
        {
            // Sets the in-progress Raising state. syncABControls checks abUP only for the finished
            // Raised state.
            abControlState.ActuatorOps = abActuatorOps.Raising;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_UP_U;
            onAbStateChange(abControlState);
            startFreeze();
        }

        private void abDN_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void abDN_Click(object sender, RoutedEventArgs e)
        {
            abControlState.ActuatorOps = abActuatorOps.Lowering;
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_DOWN_D;
            onAbStateChange(abControlState);
            startFreeze();
        }
        /// <summary>
        /// Setting IsChecked in code raises Checked rather than Click, so syncing does not call the
        /// click handlers, raise onAbStateChange or start a freeze.
        /// </summary>
        public void syncABControls(ABStatus abS)
        {
            
            // From here on the handlers edit the given status instead of the earlier one.
            abControlState = abS;
            if (abS.IsBeaconOn) abBtnBC1.IsChecked = true;
            else abBtnBC1.IsChecked = false;
            if (abS.IsBeaconOn2) abBtnBC2.IsChecked = true;
            else abBtnBC2.IsChecked = false;
            if (abS.IsBeaconOn3) abBtnBC3.IsChecked = true;
            else abBtnBC3.IsChecked = false;
            if (abS.IsWorkLightRightOn) abBtnWR.IsChecked = true;
            else abBtnWR.IsChecked = false;
            if (abS.IsWorkLightLeftOn) abBtnWL.IsChecked = true;
            else abBtnWL.IsChecked = false;
            // Only the settled Raised and Lowered states check a button. Any other actuator state
            // leaves abUP and abDN as they were.
            if (abS.ActuatorOps == abActuatorOps.Raised) abUP.IsChecked = true;
            if (abS.ActuatorOps == abActuatorOps.Lowered) abDN.IsChecked = true;
            // Only the side that IsFront names is synced, and the other side's four boxes keep
            // their state. Example: IsFront false with PatternsBack Left checks abLA and clears
            // abRA, abDA and abCA.
            if(abS.IsFront)
            {
                switch (abS.PatternsFront)
                {
                    case abPatterns.Blank:
                        abFRA.IsChecked = false; abFLA.IsChecked = false; abFDA.IsChecked = false; abFCA.IsChecked = false;
                        break;
                    case abPatterns.Double:
                        abFRA.IsChecked = false; abFLA.IsChecked = false; abFDA.IsChecked = true; abFCA.IsChecked = false;
                        break;
                    case abPatterns.Left:
                        abFRA.IsChecked = false; abFLA.IsChecked = true; abFDA.IsChecked = false; abFCA.IsChecked = false;
                        break;
                    case abPatterns.Right:
                        abFRA.IsChecked = true; abFLA.IsChecked = false; abFDA.IsChecked = false; abFCA.IsChecked = false;
                        break;
                    case abPatterns.WigWag:
                        abFRA.IsChecked = false; abFLA.IsChecked = false; abFDA.IsChecked = false; abFCA.IsChecked = true;
                        break;
                }
            }
            else
            {
                switch (abS.PatternsBack)
                {
                    case abPatterns.Blank:
                        abRA.IsChecked = false; abLA.IsChecked = false; abDA.IsChecked = false; abCA.IsChecked = false;
                        break;
                    case abPatterns.Double:
                        abRA.IsChecked = false; abLA.IsChecked = false; abDA.IsChecked = true; abCA.IsChecked = false;
                        break;
                    case abPatterns.Left:
                        abRA.IsChecked = false; abLA.IsChecked = true; abDA.IsChecked = false; abCA.IsChecked = false;
                        break;
                    case abPatterns.Right:
                        abRA.IsChecked = true; abLA.IsChecked = false; abDA.IsChecked = false; abCA.IsChecked = false;
                        break;
                    case abPatterns.WigWag:
                        abRA.IsChecked = false; abLA.IsChecked = false; abDA.IsChecked = false; abCA.IsChecked = true;
                        break;
                }
            }
        }

        private void abBtnFrontBack_Click(object sender, RoutedEventArgs e)
        {
            // Checked shows the back grid and unchecked shows the front one. The change goes out
            // as a sequence command so the receiver gets the new IsFront. Unlike the other
            // handlers, no freeze follows.
            if (abBtnFrontBack.IsChecked == true)
            {
                gridABBack.Visibility = Visibility.Visible;
                gridABFront.Visibility = Visibility.Hidden;
                abControlState.IsFront = false;
            }
            else
            {
                gridABBack.Visibility = Visibility.Hidden;
                gridABFront.Visibility = Visibility.Visible;
                abControlState.IsFront = true;
            }
            abControlState.ABCurrentControlType = ABStatus.abControlType.AB_SEQUENCE_Q;
            onAbStateChange(abControlState);
        }

        private void abFLA_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
