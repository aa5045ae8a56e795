/*
 * Drives one Bluetooth serial-port link through the InTheHand library. Discover lets the user pick
 * a single device in a dialog. Pair and Connect both act on that stored selection, so Discover
 * must succeed first. Connect opens the link and wraps its network stream in an ASCII reader and
 * writer, which Read and Write use. Read and Write quietly return nothing when no usable stream
 * exists. Some I/O failures call newClient, which closes the writer and client and replaces the
 * client with a fresh, unconnected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using System.Net.Sockets;
using System.IO;

using InTheHand.Windows.Forms;

namespace BTConnect2
{
    public class InHandBT : IBTConnect
    {
        private StringBuilder readData = new StringBuilder();
        private BluetoothClient localClient;
        private BluetoothComponent localComponent;
        private BluetoothEndPoint localEndpoint;
        private List<String> dvnames = new List<String>();
        /// <summary>
        /// Holds at most the one device picked in the dialog; dvnames mirrors its name for
        /// GetDevicesName.
        /// </summary>
        private List<BluetoothDeviceInfo> deviceList = new List<BluetoothDeviceInfo>();
        private BluetoothDeviceInfo selectedDevice;
        private BluetoothDeviceInfo theDevice;
        private NetworkStream m_strm;
        private StreamReader strmRdr;
        private StreamWriter strmWtr;
        private Encoding m_encoding;
        private bool isConnected = false;


        public bool Discover()
        {
            var dialog = new SelectBluetoothDeviceDialog();
            var result = dialog.ShowDialog();
            // A cancelled dialog returns false and leaves the earlier selection and names
            // untouched.
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            selectedDevice = dialog.SelectedDevice;
            // An OK result without a device sets the selection to null, so IsDiscovered turns
            // false, yet the old name list stays and Discover still returns true.
            if (selectedDevice != null)
            {
                deviceList = new List<BluetoothDeviceInfo> { selectedDevice };
                dvnames = deviceList.Select(d => d.DeviceName).ToList();
            }
            
            return true;
        }
        public bool IsDiscovered()
        {
            if (selectedDevice == null) return false;
            return true;
        }
        public string[] GetDevicesName()
        {
            // Callers get null, not an empty array, when no device has been picked.
            if (dvnames == null || dvnames.Count == 0)
                return null;
            return dvnames.ToArray();
        }
        public int Add(int x, int y) { return x + y; }
        public bool Pair()
        {
            if (selectedDevice == null)
                return false;


            theDevice = selectedDevice;
            return BluetoothSecurity.PairRequest(theDevice.DeviceAddress, "0000");
        }
        public void Connect()
        {
            // Cleared first so that every early return leaves the flag false.
            isConnected = false;

            theDevice = selectedDevice;
            if (theDevice == null)
                return;
            

            localEndpoint = new BluetoothEndPoint(theDevice.DeviceAddress, BluetoothService.SerialPort);
            
            // Any earlier client is closed before it is replaced.
            if (localClient != null)
                localClient.Close();
            localClient = new BluetoothClient();
            // Failures while connecting are not caught here and reach the caller.
            localClient.Connect(localEndpoint);
            
            if (!localClient.Connected)
                return;

            isConnected = true;

            // ASCII makes one byte one char, so Read's count is also a byte count.
            m_encoding = Encoding.ASCII;
            m_strm = localClient.GetStream();
            // A buffer no larger than what Read takes leaves the rest in the socket, where DataAvailable
            // sees it.
            strmRdr = new StreamReader(m_strm, m_encoding, true, 128);
            strmWtr = new StreamWriter(m_strm, m_encoding);

            
           localClient.SetPin("0000");

        }
        public void Disconnect()
        {
            // The replacement client is unconnected, so IsConnected returns false and Read returns
            // 0 afterwards.
            newClient();
        }
        public bool IsConnected()
        {
            if (localClient == null)
                return false;
            return localClient.Connected;
        }
        public void Flush()
        {
            if (m_strm != null)
            {
                m_strm.Flush();
            }
            if (strmWtr != null)
            {
                strmWtr.Flush();
            }
        }
        public int Read(out string data)
        {
            data = "";
            // After newClient the fresh client reports not connected, so Read stops here.
            if (localClient == null || !localClient.Connected || m_strm == null || !m_strm.CanRead)
                return 0;

            try
            {
                // Read only polls: with nothing pending on the socket it returns 0 and empty text
                // instead of waiting. For example, with 5 bytes pending it returns "abcde" and 5.
                if (m_strm.CanRead && m_strm.DataAvailable)
                {
                    char[] buffer = new char[128];

                    int bytesRead = strmRdr.Read(buffer, 0, buffer.Length);

                    m_strm.Flush();

                    data = new string(buffer, 0, bytesRead);
                    return bytesRead;
                }

            }
            catch (ArgumentException)
            {
                // Argument, I/O and disposal errors reset the link; any other exception returns 0
                // and keeps the current client.
                newClient();
                data = "";
                return 0;
            }
            catch (System.IO.IOException)
            {
                
                newClient();
                data = "";
                return 0;
            }
            catch (System.ObjectDisposedException)
            {
                
                newClient();
                data = "";
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
            data = "";
            return 0;
        }
        public void Write(char data)
        {
            // With no writer, as before any successful Connect, the char is silently dropped.
            if (strmWtr == null || strmWtr.BaseStream == null || !strmWtr.BaseStream.CanWrite)  return;


            try
            {
                strmWtr.Write(data);
                // Flushing each call sends the char at once rather than leaving it in the writer's
                // buffer.
                strmWtr.Flush();
            }
            catch (System.IO.IOException)
            {
                newClient();
            }
        }
        public void Write(string data)
        {
            // Unlike the char overload, this overload also resets the link when the stream has
            // been disposed.
            if (strmWtr == null || strmWtr.BaseStream == null || !strmWtr.BaseStream.CanWrite) return;


            try
            {
                strmWtr.Write(data);
                strmWtr.Flush();
            }
            catch(System.IO.IOException)
            {
                newClient();
            }
            catch (System.ObjectDisposedException)
            {
                newClient();
            }
        }
        /// <summary>
        /// Closing the writer also closes the network stream beneath it. The reader and stream
        /// fields are left in place.
        /// </summary>
        private void newClient()
        {
            if (strmWtr != null) strmWtr.Close();
            if (localClient != null) localClient.Close();
            localClient = new BluetoothClient();
        }
    }
}
