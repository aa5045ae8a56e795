// Stands in for 32feet.NET (InTheHand.Windows.Forms): a plain dialog listing the nearby devices
// of the stand-in radio (see Sockets.cs) by name, with OK and Cancel.
using System.Windows.Forms;
using InTheHand.Net.Sockets;

namespace InTheHand.Windows.Forms
{
    public class SelectBluetoothDeviceDialog : Form
    {
        private readonly ListBox devices = new ListBox { Dock = DockStyle.Fill, DisplayMember = "DeviceName" };

        public SelectBluetoothDeviceDialog()
        {
            Text = "Select Bluetooth Device";
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(devices);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            devices.Items.AddRange(BluetoothDeviceInfo.Nearby().ToArray());
            if (devices.Items.Count > 0)
                devices.SelectedIndex = 0;
        }

        public BluetoothDeviceInfo SelectedDevice
        {
            get { return (BluetoothDeviceInfo)devices.SelectedItem; }
        }
    }
}
