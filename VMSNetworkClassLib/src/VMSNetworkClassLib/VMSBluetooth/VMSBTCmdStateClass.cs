/*
 * Tracks one outstanding command to a VMSBTDevice: its sequence number, command type, timeout and
 * retry counters. startTimedOutTimer arms a System.Timers.Timer. If the timer elapses before
 * Completed is set or sequenceComplete is called, the tick handler stops it and clears InProgress.
 * It sets FailedToSend once RetryCount has reached RetryLimit, raises the static onCmdTimedOut
 * event and then increments RetryCount. Resending is left to the event's subscriber, which must
 * call startTimedOutTimer again to time the next attempt.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Timers;
using static VMSNetworkClassLib.VMSBluetooth.VMSBTCommandsService;

namespace VMSNetworkClassLib.VMSBluetooth
{
    class VMSBTCmdStateClass : IDisposable
    {

        private volatile System.Timers.Timer timedOutTimer;
        private int seqNum;
        private VMSBTCommandsService.commandTypeEnum cmdNum;
        private int timedOutValue;
        private bool _completed;
        VMSBTDevice myBTdevice;
        public int RetryCount;
        public int RetryLimit;
        public bool InProgress;
        public bool FailedToSend;


        /// <summary>
        /// The timer is created here but not started; nothing is timed until startTimedOutTimer is
        /// called.
        /// </summary>
        public VMSBTCmdStateClass(int seqN, VMSBTCommandsService.commandTypeEnum cmd, Int32 timedOutN_ms, int retryLimitN,VMSBTDevice device)
        {
            myBTdevice = device;
            InProgress = false;
            Completed = false;
            FailedToSend = false;
            SequenceNum = seqN;
            Command = cmd;
            TimedOutValue = timedOutN_ms;
            RetryLimit = retryLimitN;
            timedOutTimer = new System.Timers.Timer();
            timedOutTimer.Interval = TimedOutValue;
            // Removing before adding keeps the handler attached exactly once; on a fresh timer the
            // removal does nothing.
            timedOutTimer.Elapsed -= TimedOutTimer_Tick;
            timedOutTimer.Elapsed += TimedOutTimer_Tick;

        }

        /// <summary>
        /// Setting this to either true or false also clears FailedToSend, zeroes RetryCount and
        /// stops the timer, so no timeout fires afterwards.
        /// </summary>
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                this._completed = value;
                this.FailedToSend = false;
                this.RetryCount = 0;
                this.stopTimedOutTimer();
            }
        }

        public int SequenceNum
        {
            get
            {
                return seqNum;
            }
            set
            {
                seqNum = value;
            }
        }

        public VMSBTCommandsService.commandTypeEnum Command
        {
            get
            {
                return cmdNum;
            }
            set
            {
                cmdNum = value;
            }
        }
        public int TimedOutValue
        {
            get
            {
                return timedOutValue;
            }
            set
            {
                timedOutValue = value;
            }
        }

        public delegate void cmdTimedOutEventHandler(object sender, int seqNumber, int retryNum, bool failed, VMSBTDevice device);

        /// <summary>
        /// Static, so a single handler list serves every instance; subscribers tell commands apart
        /// by the sender, sequence number and device arguments.
        /// </summary>
        public static event cmdTimedOutEventHandler onCmdTimedOut;



        public void startTimedOutTimer()
        {

            if (timedOutTimer != null)
            {

                // The interval is reapplied on each start, so a TimedOutValue changed after
                // construction takes effect on the next attempt.
                timedOutTimer.Interval = TimedOutValue;
                timedOutTimer.Start();
                InProgress = true;

            }

        }
        public void stopTimedOutTimer()
        {
            if (timedOutTimer != null)
            {
                timedOutTimer.Stop();

            }
        }

        /// <summary>
        /// After this the timer field is null, so later start and stop calls silently do nothing.
        /// </summary>
        public void closeTimedOutTimer()
        {
            if (timedOutTimer != null)
            {
                timedOutTimer.Stop();
                timedOutTimer.Dispose();
                timedOutTimer = null;
            }
        }
        /// <summary>
        /// Has the same effect as setting Completed, except that the completed flag is left
        /// unchanged.
        /// </summary>
        public void sequenceComplete()
        {

            this.timedOutTimer.Stop();
            this.FailedToSend = false;
            this.RetryCount = 0;


        }


        private void TimedOutTimer_Tick(object sender, EventArgs e)
        {

            timedOutTimer.Stop();
            InProgress = false;
            // With RetryLimit 2, the first two timeouts report counts 0 and 1 with failed false.
            // The third sees RetryCount 2 >= 2 and reports failed true.
            if (RetryCount >= RetryLimit)
            {
                FailedToSend = true;
                //don't resend because the retrycount has stepped up.

            }
            // Raised before the increment, so retryNum reports how many earlier timeouts this
            // command has had.
            onCmdTimedOut(this, this.SequenceNum, this.RetryCount, this.FailedToSend,this.myBTdevice);
            RetryCount++;  //step the retryCount.

        }

        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless; managed resources are released only
        /// when called from Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return; //already been called.

            if (disposing)
            {
                handle.Dispose();
                //free any disposable objects.
                if (timedOutTimer != null)
                {
                    timedOutTimer.Close();
                    timedOutTimer.Dispose();
                    timedOutTimer = null;
                }


            }
            disposed = true;
        }
        #endregion
    }
}
