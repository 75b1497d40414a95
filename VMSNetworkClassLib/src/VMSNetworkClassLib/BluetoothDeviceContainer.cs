/*
 * Bluetooth device container with no members.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;


namespace VMSNetworkClassLib
{
    class BluetoothDeviceContainer
    {
    }
}
