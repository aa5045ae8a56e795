// Stands in for 32feet.NET (InTheHand.Net.Bluetooth): only the members that BTConnect2 calls.
using System;
using System.Linq;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            // Only compares the PIN with the device file, unlike 32feet, which asks Windows to
            // pair.
            return BluetoothDeviceInfo.Nearby().Any(d => d.DeviceAddress.Equals(device) && d.Pin == pin);
        }
    }

    public class BluetoothComponent
    {
    }
}
