/*
 * Holds process-wide static settings: a Bluetooth device address, a server IP and port, a
 * connection flag, flags marking which payload types are selected for VMS106 and VMS Link, and two
 * mode switches.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;

namespace VMSStudio
{
    public class Config
    {
        /// <summary>
        /// Starts as null; being static, it is one value shared by every reader in the process.
        /// </summary>
        public static BluetoothAddress selectedAddress = null;
        public static string ServerIP = "192.168.1.1";
        public static int ServerPort = 333;
        public static bool isSucessfullyConnected = false;
        
        // VMS106 Selected Payloads
        public static bool isLevelMeter, isOutdoorTherm, isIndoorRH, isIndoorR, isIndoorTh, isIndoorT, isOutdoorSolar, isIndoorCO2, isIndoorO2, isIndoorCltv, isIndoorVoc, isIndoorFa, isDoorStatus, isOutdoorRbt, isHCT2O, isHCPh, isHCEC, isHCEcb, isSalinity;

        // VMS Link Selected Payloads
        public static bool isGPS, isManholeReport, isNetworkReport, isIndoorPressure;

        public static bool isOverBluetooth = false;
        public static bool isLoadTree = false;


    }
}
