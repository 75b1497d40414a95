/*
 * Wraps a Bluetooth discovery record from the InTheHand library and copies its name,
 * authentication and connection state, timestamps, address parts and remembered flag into settable
 * properties. DeviceName, Authenticated and Connected raise PropertyChanged on each set so bound
 * views can refresh. The other properties are plain auto-properties with no notification. ToString
 * returns the name, so lists of devices display it.
 */
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.ComponentModel;

namespace VMSNetworkClassLib.VMSBluetooth
{

    public class BTDevice : INotifyPropertyChanged
    {
        private string devName;
        public string DeviceName
        {
            get
            {
                return this.devName;
            }
            set
            {
                devName = value;
                // Raised on every assignment, even when the new value equals the old one.
                this.onPropertyChanged(this, "DeviceName");
            }
        }

        private bool authenticated;

        public bool Authenticated
        {
            get
            {
                return authenticated;
            }
            set
            {
                authenticated = value;
                this.onPropertyChanged(this, "Authenticated");
            }
        }
        private bool connected;

        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
                this.onPropertyChanged(this, "Connected");
            }
        }
        public ushort Nap { get; set; }
        public uint Sap { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime LastUsed { get; set; }
        public bool Remembered { get; set; }
        public BluetoothDeviceInfo btDeiviceInfo { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For a derived placeholder that has no discovered device yet.
        /// </summary>
        protected BTDevice()
        {
        }

        public BTDevice(BluetoothDeviceInfo device_info)
        {
            btDeiviceInfo = device_info;
            // Assigning through the properties calls onPropertyChanged, but no handler can be
            // attached while the constructor runs, so nothing is raised here.
            this.Authenticated = device_info.Authenticated;
            this.Connected = device_info.Connected;
            this.DeviceName = device_info.DeviceName;
            this.LastSeen = device_info.LastSeen;
            this.LastUsed = device_info.LastUsed;
            // Nap and Sap are the upper 16 and lower 32 bits of the 48-bit device address,
            // matching the ushort and uint types.
            this.Nap = device_info.DeviceAddress.Nap;
            this.Sap = device_info.DeviceAddress.Sap;
            this.Remembered = device_info.Remembered;
        }

        public override string ToString()
        {
            return this.DeviceName;
        }

        /// <summary>
        /// The null check makes this a no-op when nothing is subscribed; it is protected so derived
        /// types can raise notifications too.
        /// </summary>
        protected void onPropertyChanged(object sender, string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
