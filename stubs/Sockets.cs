// Stands in for 32feet.NET (InTheHand.Net.Sockets): only the members that BTConnect2 calls.
// The radio and the remote devices are a plain stand-in: the nearby devices are read from the
// file that BT_DEVICES names, a line each: name,address,PIN,host:port. The device is whatever
// program listens on that host:port, and the link to it is a TCP connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
        internal string Pin { get; private set; }
        internal string Host { get; private set; }
        internal int Port { get; private set; }

        internal static List<BluetoothDeviceInfo> Nearby()
        {
            return File.ReadAllLines(Environment.GetEnvironmentVariable("BT_DEVICES"))
                .Where(line => line.Trim() != "")
                .Select(line =>
                {
                    var fields = line.Split(',');
                    var hostPort = fields[3].Split(':');
                    return new BluetoothDeviceInfo
                    {
                        DeviceName = fields[0].Trim(),
                        DeviceAddress = BluetoothAddress.Parse(fields[1]),
                        Pin = fields[2].Trim(),
                        Host = hostPort[0].Trim(),
                        Port = int.Parse(hostPort[1])
                    };
                })
                .ToList();
        }
    }

    public class BluetoothClient
    {
        private TcpClient tcp;

        public bool Connected
        {
            get { return tcp != null && tcp.Connected; }
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            var device = BluetoothDeviceInfo.Nearby().FirstOrDefault(d => d.DeviceAddress.Equals(remoteEP.Address));
            if (device == null)
                throw new SocketException((int)SocketError.HostNotFound);
            tcp = new TcpClient(device.Host, device.Port);
        }

        public NetworkStream GetStream()
        {
            return tcp.GetStream();
        }

        public void Close()
        {
            if (tcp != null)
                tcp.Close();
        }

        // The stand-in link has no authentication to set a PIN on.
        public void SetPin(string pin)
        {
        }
    }
}
