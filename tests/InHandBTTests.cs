using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using InTheHand.Windows.Forms;
using Xunit;

namespace BTConnect2.Tests
{
    // The test plays the devices (one listener, named twice with two PINs) and the user (the dialog).
    public class InHandBTTests : IDisposable
    {
        private readonly TcpListener device = new TcpListener(IPAddress.Loopback, 0);
        private readonly string settings = Path.GetTempFileName();
        private readonly IBTConnect bt = new InHandBT();

        public InHandBTTests()
        {
            device.Start();
            // Port 0 at construction lets the system pick a free port, known only once the
            // listener has started.
            int port = ((IPEndPoint)device.LocalEndpoint).Port;
            // Both devices lead to the same listener and differ only in name, address and PIN:
            // Echo has 0000, Locked has 1234.
            File.WriteAllLines(settings, new[] { "Echo,00:11:22:33:44:55,0000,127.0.0.1:" + port, "Locked,66:77:88:99:AA:BB,1234,127.0.0.1:" + port });
            Environment.SetEnvironmentVariable("BT_DEVICES", settings);
        }

        public void Dispose()
        {
            // Runs after every fact, including those that never connected.
            bt.Disconnect();
            device.Stop();
            File.Delete(settings);
        }

        private bool Discover(int index, DialogResult answer)
        {
            // A Windows Forms timer ticks on this thread's message loop, so it can fire only while
            // Discover is running one, such as a modal dialog's.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<SelectBluetoothDeviceDialog>().Single();
                    // Stopped first so the tick answers the dialog once; Single() above throws
                    // unless exactly one such dialog is open.
                    timer.Stop();
                    dialog.Controls.OfType<ListBox>().Single().SelectedIndex = index;
                    dialog.Controls.OfType<Button>().Single(b => b.DialogResult == answer).PerformClick();
                };
                timer.Start();
                return bt.Discover();
            }
        }

        private Socket Connect()
        {
            Assert.True(Discover(0, DialogResult.OK));
            bt.Connect();
            // Takes the connection that bt.Connect opened, giving the test the device's end of the
            // link.
            return device.AcceptSocket();
        }

        private string ReadWait()
        {
            string data = "";
            // Polls up to 100 times, 20 ms apart (about two seconds), stopping at the first Read
            // that returns data.
            for (int i = 0; i < 100 && bt.Read(out data) == 0; i++)
                Thread.Sleep(20);
            return data;
        }

        [Fact]
        public void DiscoverCancelThenOk()
        {
            Assert.False(Discover(0, DialogResult.Cancel));
            Assert.False(bt.IsDiscovered());
            Assert.Null(bt.GetDevicesName());
            Assert.True(Discover(0, DialogResult.OK));
            Assert.True(bt.IsDiscovered());
        }

        [Fact]
        public void GetDevicesNameGivesOnlyTheLastChosenDevice()
        {
            Discover(0, DialogResult.OK);
            Assert.Equal(new[] { "Echo" }, bt.GetDevicesName());
            Discover(1, DialogResult.OK);
            // A cancelled dialog after a choice leaves the earlier choice in place, so the names
            // stay Locked.
            Discover(0, DialogResult.Cancel);
            Assert.Equal(new[] { "Locked" }, bt.GetDevicesName());
        }

        [Fact]
        public void PairNeedsAChosenDeviceWithPin0000()
        {
            Assert.False(bt.Pair());
            Discover(0, DialogResult.OK);
            Assert.True(bt.Pair());
            Discover(1, DialogResult.OK);
            // Locked's PIN is 1234, not 0000, so pairing with it fails.
            Assert.False(bt.Pair());
        }

        [Fact]
        public void ConnectThenDisconnect()
        {
            using (Connect())
            {
                Assert.True(bt.IsConnected());
                // Dispose disconnects again, so a second Disconnect is also exercised.
                bt.Disconnect();
                Assert.False(bt.IsConnected());
            }
        }

        [Fact]
        public void WriteReachesTheDevice()
        {
            using (var peer = Connect())
            {
                bt.Write('A');
                bt.Write("BC\n");
                bt.Flush();
                Assert.Equal("ABC", new StreamReader(new NetworkStream(peer)).ReadLine());
            }
        }

        [Fact]
        public void ReadReturnsWhatTheDeviceSentOrNothing()
        {
            string data;
            Assert.Equal(0, bt.Read(out data));
            using (var peer = Connect())
            {
                Assert.Equal(0, bt.Read(out data));
                Assert.Equal("", data);
                peer.Send(Encoding.ASCII.GetBytes("hello"));
                Assert.Equal("hello", ReadWait());
            }
        }

        [Fact]
        public void ReadTakesAtMost128AndLeavesTheRestWaiting()
        {
            using (var peer = Connect())
            {
                string sent = string.Concat(Enumerable.Range(0, 200).Select(i => (char)('a' + i % 26)));
                peer.Send(Encoding.ASCII.GetBytes(sent));
                string first = ReadWait(), second;
                Assert.Equal(128, first.Length);
                // 200 chars sent: the first Read stops at 128, the second gets the other 72, and
                // joined they equal what was sent.
                Assert.Equal(72, bt.Read(out second));
                Assert.Equal(sent, first + second);
            }
        }

        [Fact]
        public void Add()
        {
            Assert.Equal(5, bt.Add(2, 3));
        }
    }
}
