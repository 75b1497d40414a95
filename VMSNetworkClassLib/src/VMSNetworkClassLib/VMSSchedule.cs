using System;

namespace VMSNetworkClassLib
{
    /// <summary>
    /// One schedule slot of a TCP sign: which message shows in which date and time window, and on
    /// which days. Dates are "ddMMyy" and times "HHmmss".
    /// </summary>
    [Serializable]
    public class VMSSchedule
    {
        public string slotNumber;
        public string messageNumber;
        public string startDate;
        public string endDate;
        public string startTime;
        public string endTime;
        /// <summary>
        /// Index 0 is Monday and index 6 is Sunday.
        /// </summary>
        public bool[] daysOffWeekBits = new bool[7];

        /// <summary>
        /// The days as the sign echoes them: one '1' or '0' per day, Monday first.
        /// </summary>
        public string getDaysOfTheWeek()
        {
            string days = "";
            foreach (bool day in daysOffWeekBits)
            {
                days += day ? "1" : "0";
            }
            return days;
        }

        /// <summary>
        /// The line shown in the schedule list.
        /// </summary>
        public override string ToString()
        {
            return "Slot " + slotNumber + ": message " + messageNumber + ", " + startDate + " " + startTime + " to " + endDate + " " + endTime + ", days " + getDaysOfTheWeek();
        }
    }
}
