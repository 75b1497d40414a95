namespace VMSNetworkClassLib.VMSBluetooth
{
    /// <summary>
    /// One radar log record read with REQUEST_RECORDS: when a vehicle passed, its speed against the
    /// limit, where, and its direction ("A" or "R").
    /// </summary>
    public class radarlogs_decode
    {
        public int year;
        public int month;
        public int day;
        public int hour;
        public int minite;
        public int second;
        public int milisecond;
        public int Vehicle_speed;
        public int speed_limit;
        public string latitude;
        public string longitude;
        public string derection;
    }
}
