// Stands in for 32feet.NET (InTheHand.Net): only the members that BTConnect2 calls.
using System;

namespace InTheHand.Net
{
    /// <summary>
    /// No ToString override: it gives the type name, unlike 32feet's hex address.
    /// </summary>
    public class BluetoothAddress
    {
        private readonly ulong value;

        private BluetoothAddress(ulong value)
        {
            this.value = value;
        }

        public static BluetoothAddress Parse(string text)
        {
            return new BluetoothAddress(Convert.ToUInt64(text.Trim().Replace(":", ""), 16));
        }

        public override bool Equals(object obj)
        {
            var other = obj as BluetoothAddress;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }

        public BluetoothAddress Address { get; private set; }
        public Guid Service { get; private set; }
    }
}
