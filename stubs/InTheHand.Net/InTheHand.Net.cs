// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net, InTheHand.Net.Bluetooth, InTheHand.Net.Sockets).
// There is no Bluetooth radio here: IsSupported is false, discovery finds no devices, pairing fails and a connect
// throws the SocketException of an unreachable device, so the project's own error paths run.
using System;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
    /// <summary>
    /// A 48-bit Bluetooth device address with value equality.
    /// </summary>
    public class BluetoothAddress
    {
        private readonly long address;

        public BluetoothAddress(long address)
        {
            this.address = address & 0xFFFFFFFFFFFFL;
        }

        /// <summary>The high 16 bits of the address.</summary>
        public ushort Nap { get { return (ushort)(address >> 32); } }

        /// <summary>The low 32 bits of the address.</summary>
        public uint Sap { get { return (uint)address; } }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress other && other.address == address;
        }

        public override int GetHashCode()
        {
            return address.GetHashCode();
        }

        public static bool operator ==(BluetoothAddress a, BluetoothAddress b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(BluetoothAddress a, BluetoothAddress b)
        {
            return !Equals(a, b);
        }

        /// <summary>12 hex digits, e.g. 001122AABBCC.</summary>
        public override string ToString()
        {
            return address.ToString("X12");
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    /// <summary>
    /// The local Bluetooth radio; there is none here.
    /// </summary>
    public static class BluetoothRadio
    {
        public static bool IsSupported { get { return false; } }
    }

    /// <summary>
    /// Bluetooth service class ids.
    /// </summary>
    public static class BluetoothService
    {
        /// <summary>The Serial Port Profile (RFCOMM) service class id.</summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    /// <summary>
    /// Pairing; with no radio nothing can be paired.
    /// </summary>
    public static class BluetoothSecurity
    {
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            return false;
        }
    }

    /// <summary>
    /// The devices found by a discovery.
    /// </summary>
    public class DiscoverDevicesEventArgs : EventArgs
    {
        public DiscoverDevicesEventArgs(InTheHand.Net.Sockets.BluetoothDeviceInfo[] devices)
        {
            Devices = devices;
        }

        public InTheHand.Net.Sockets.BluetoothDeviceInfo[] Devices { get; }
    }

    /// <summary>
    /// Asynchronous device discovery. With no radio it finds no devices: it raises only DiscoverDevicesComplete,
    /// with an empty array, on the SynchronizationContext captured at construction (inline when there is none).
    /// </summary>
    public class BluetoothComponent
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

#pragma warning disable CS0067 // never raised: with no devices there is no progress to report
        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;
#pragma warning restore CS0067
        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state)
        {
            if (context != null)
                context.Post(_ => OnDiscoverDevicesComplete(), null);
            else
                OnDiscoverDevicesComplete();
        }

        private void OnDiscoverDevicesComplete()
        {
            DiscoverDevicesComplete?.Invoke(this, new DiscoverDevicesEventArgs(new InTheHand.Net.Sockets.BluetoothDeviceInfo[0]));
        }
    }
}

namespace InTheHand.Net.Sockets
{
    /// <summary>
    /// A remote Bluetooth device. Nothing is known about it without a radio, so its name is its address.
    /// </summary>
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
            DeviceName = address.ToString();
        }

        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; set; }
        public bool Authenticated { get; }
        public bool Connected { get; }
        public bool Remembered { get; }
        public DateTime LastSeen { get; }
        public DateTime LastUsed { get; }
    }

    /// <summary>
    /// An RFCOMM client. With no radio no device is reachable, so Connect throws a SocketException.
    /// </summary>
    public class BluetoothClient : IDisposable
    {
        public BluetoothClient()
        {
            Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public Socket Client { get; }

        public bool Connected { get { return Client.Connected; } }

        /// <summary>
        /// Throws SocketException (HostUnreachable) as for a device that is out of reach.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        /// <summary>
        /// Throws InvalidOperationException when not connected.
        /// </summary>
        public NetworkStream GetStream()
        {
            if (!Connected)
                throw new InvalidOperationException("The operation is not allowed on non-connected sockets.");
            return new NetworkStream(Client, true);
        }

        public void Close()
        {
            Client.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace InTheHand.Net.Bluetooth.AttributeIds
{
    // Placeholder so that `using InTheHand.Net.Bluetooth.AttributeIds;` resolves; the code uses no type from it.
    internal static class AttributeIdsNamespace
    {
    }
}

namespace InTheHand.Net.Bluetooth.Factory
{
    // Placeholder so that `using InTheHand.Net.Bluetooth.Factory;` resolves; the code uses no type from it.
    internal static class FactoryNamespace
    {
    }
}

namespace InTheHand.Windows.Forms
{
    // Placeholder so that `using InTheHand.Windows.Forms;` resolves; the code uses no type from it.
    internal static class FormsNamespace
    {
    }
}
