/*
 * Shows a sign's status as images for beacons, work lights, the actuator arrow, one direction
 * pattern and warning icons, each made Visible or Hidden. updateStatus copies the given ABStatus
 * into abS, sets the steady images, and starts or stops a one-second timer. Each tick reads that
 * same copy and flips the warning icons, blocked arrows and active pattern, so they blink.
 * setConfiguration works apart from the status: it hides whole groups of images by configuration
 * bits.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VMSNetworkClassLib;
using VMSNetworkClassLib.VMSBluetooth;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Threading;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for abStatusControl.xaml
    /// </summary>
    public partial class abStatusControl : UserControl
    {
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler can change the images directly.
        /// </summary>
        DispatcherTimer timerWarningLed = new DispatcherTimer();

        /// <summary>
        /// The deep copy made by the latest updateStatus, which the timer handler reads on every
        /// tick.
        /// </summary>
        public ABStatus abS;
        public abStatusControl()
        {
            InitializeComponent();
            abPatternsGrid.Height = abPatternsGrid.ActualWidth * (3.0 / 5.5);
            // Each one-second tick flips an image, so a blinking item is on for one second and off
            // for the next.
            timerWarningLed.Tick += timerWarningLed_Tick;
            timerWarningLed.Interval = new TimeSpan(0, 0, 1);

            // Start-up status: actuator Raised and back pattern Blank, so updateStatus shows the
            // down arrow.
            abS = new ABStatus();
            abS.IsWorkLightRightOn = false;
            abS.IsBeaconOn = false;
            abS.IsBeaconOn2 = false;
            abS.IsCommsFail = false;
            abS.IsLowBat = false;
            abS.ActuatorOps = abActuatorOps.Raised;
            abS.PatternsBack = abPatterns.Blank;
            updateStatus(abS);

        }

        /// <summary>
        /// Each bit is masked out on its own. A clear bit sets Hidden, not Collapsed, so the group
        /// keeps its layout space. ExtraBeaconEN drives two beacon grids and PilotLightEN drives
        /// both work light grids.
        /// </summary>
        public void setConfiguration(enumABConfigBits bitFlags)
        {
            if ((bitFlags & enumABConfigBits.SignMovementEN) == enumABConfigBits.SignMovementEN)
            { gridUPDN.Visibility = Visibility.Visible; }
            else { gridUPDN.Visibility = Visibility.Hidden;}

            if ((bitFlags & enumABConfigBits.BecaonEN) == enumABConfigBits.BecaonEN)
            { gridBeacon.Visibility = Visibility.Visible; }
            else { gridBeacon.Visibility = Visibility.Hidden; }

            if ((bitFlags & enumABConfigBits.ExtraBeaconEN) == enumABConfigBits.ExtraBeaconEN)
            { gridBeacon2.Visibility = Visibility.Visible;gridBeacon3.Visibility = Visibility.Visible; }
            else { gridBeacon2.Visibility = Visibility.Hidden; gridBeacon3.Visibility = Visibility.Hidden; }

            if ((bitFlags & enumABConfigBits.PilotLightEN) == enumABConfigBits.PilotLightEN)
            { gridWorklightL.Visibility = Visibility.Visible; gridWorklightR.Visibility = Visibility.Visible; }
            else { gridWorklightL.Visibility = Visibility.Hidden; gridWorklightR.Visibility = Visibility.Hidden; }
        }
        public void updateStatus(ABStatus abStatus_New)
        {
            // Copying means later changes to the caller's object do not reach what the timer
            // reads. DeepClone throws if ABStatus cannot be binary-serialized.
            abS = (ABStatus) DeepClone(abStatus_New);
            abBeacon3.Visibility = abS.IsBeaconOn3 ? Visibility.Visible: Visibility.Hidden;
            abBeacon2.Visibility = abS.IsBeaconOn2 ? Visibility.Visible : Visibility.Hidden;
            abBeacon.Visibility = abS.IsBeaconOn ? Visibility.Visible : Visibility.Hidden;
            abWorklightL.Visibility = abS.IsWorkLightLeftOn ? Visibility.Visible : Visibility.Hidden;
            abWorklightR.Visibility = abS.IsWorkLightRightOn ? Visibility.Visible : Visibility.Hidden;

            
            // Both arrows start hidden. Only Raised and Lowered then show one steadily. UpBlock
            // and DownBlock leave both hidden for the timer to blink.
            abUpImg.Visibility = Visibility.Hidden;
            abDownImg.Visibility = Visibility.Hidden;
            switch (abS.ActuatorOps)
            {
                case abActuatorOps.Raised:
                    abDownImg.Visibility = Visibility.Visible;
                    break;
                case abActuatorOps.Lowered:
                    abUpImg.Visibility = Visibility.Visible;
                    break;
            }

            // Only one side's pattern is drawn, chosen by IsFront.
            if (abS.IsFront)
            { abPatternShow(abS.PatternsFront); }
            else { abPatternShow(abS.PatternsBack); }

            // Warning icons start hidden and first appear at the next tick, about one second after
            // the update.
            abLowBat.Visibility = Visibility.Hidden;
            abCommsFail.Visibility = Visibility.Hidden;

            // The timer runs if any condition holds. Both pattern fields are checked whatever
            // IsFront is, so a non-blank pattern on the side not shown still keeps the timer
            // running.
            if ( abS.IsLowBat| abS.IsCommsFail |abS.ActuatorOps ==abActuatorOps.UpBlock|abS.ActuatorOps==abActuatorOps.DownBlock|abS.PatternsBack!=abPatterns.Blank| abS.PatternsFront != abPatterns.Blank)
                { timerWarningLed.Start(); }
            else timerWarningLed.Stop();

        }

        /// <summary>
        /// Serializes the whole object graph into memory and reads it back as a separate copy of
        /// the graph.
        /// </summary>
        public static object DeepClone(object obj)
        {
            object objResult = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);

                // Rewinding is needed because Deserialize reads from the current position, which
                // is at the end after Serialize.
                ms.Position = 0;
                objResult = bf.Deserialize(ms);
            }
            return objResult;
        }
        /// <summary>
        /// Hides all five pattern images, then shows at most one. Blank or any unlisted value shows
        /// none. WigWag shows abCaution2 with abCaution1 hidden, which is the starting phase the
        /// timer then alternates.
        /// </summary>
        void abPatternShow(abPatterns abP)
        {
            abLeft.Visibility = Visibility.Hidden;
            abRight.Visibility = Visibility.Hidden;
            abDouble.Visibility = Visibility.Hidden;
            abCaution2.Visibility = Visibility.Hidden;
            abCaution1.Visibility = Visibility.Hidden;
            switch (abP)
            {
                case abPatterns.Double: abDouble.Visibility = Visibility.Visible; break;
                case abPatterns.Left: abLeft.Visibility = Visibility.Visible; break;
                case abPatterns.Right: abRight.Visibility = Visibility.Visible; break;
                case abPatterns.WigWag: abCaution2.Visibility = Visibility.Visible; abCaution1.Visibility = Visibility.Hidden; break;
            }
        }

        private void timerWarningLed_Tick(object sender, EventArgs e)
        {
            if (abS.IsCommsFail)
            {
                abCommsFail.Visibility = abCommsFail.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            }
            else
            { abCommsFail.Visibility = Visibility.Hidden; }

            if (abS.IsLowBat)
            {
                abLowBat.Visibility = abLowBat.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            }
            else
            { abLowBat.Visibility = Visibility.Hidden; }

            // Only a blocked actuator blinks its arrow. Raised and Lowered keep the steady arrow
            // set by updateStatus.
            if (abS.ActuatorOps == abActuatorOps.DownBlock)
            {
                abDownImg.Visibility = abDownImg.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            }
            else if (abS.ActuatorOps == abActuatorOps.UpBlock)
            {
                abUpImg.Visibility = abUpImg.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            }

            if (abS.IsFront)
            {
                if (abS.PatternsFront == abPatterns.WigWag)
                {
                    // abCaution2 takes abCaution1's old state before abCaution1 flips, so the pair
                    // alternates. From 2 Visible and 1 Hidden, one tick gives 2 Hidden and 1
                    // Visible, and the next tick goes back.
                    abCaution2.Visibility = abCaution1.Visibility;
                    abCaution1.Visibility = (abCaution1.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsFront == abPatterns.Double)
                {
                    abDouble.Visibility = (abDouble.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsFront == abPatterns.Left)
                {
                    abLeft.Visibility = (abLeft.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsFront == abPatterns.Right)
                {
                    abRight.Visibility = (abRight.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }

            }
            else
            {
                if (abS.PatternsBack == abPatterns.WigWag)
                {
                    abCaution2.Visibility = abCaution1.Visibility;
                    abCaution1.Visibility = (abCaution1.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsBack == abPatterns.Double)
                {
                    abDouble.Visibility = (abDouble.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsBack == abPatterns.Left)
                {
                    abLeft.Visibility = (abLeft.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }
                if (abS.PatternsBack == abPatterns.Right)
                {
                    abRight.Visibility = (abRight.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                }

            }
        }

        /// <summary>
        /// For example, an ActualWidth of 550 gives a Height of 300.
        /// </summary>
        private void abPatternsGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The constructor runs before layout, when ActualWidth is still 0, so the 5.5:3 shape
            // is kept here once the grid has its real width.
            abPatternsGrid.Height = abPatternsGrid.ActualWidth * (3.0 / 5.5);
        }
    }
}
