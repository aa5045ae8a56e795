/*
 * Walks an IBTConnect device through discovery, pairing and connection, stopping with a message at
 * the first step that fails, then relays console input: each line goes out with a newline and a
 * flush, and replies are polled for about half a second before the next line is read.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace BTConnect2.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            IBTConnect bt = new InHandBT();
            if (!bt.Discover() || !bt.IsDiscovered())
            {
                Console.WriteLine("No device was chosen.");
                return;
            }
            Console.WriteLine("Discovered: " + bt.IsDiscovered() + ", device: " + string.Join(", ", bt.GetDevicesName()));
            if (!bt.Pair())
            {
                Console.WriteLine("Pairing was refused.");
                return;
            }
            try
            {
                bt.Connect();
            }
            catch (SocketException e)
            {
                Console.WriteLine("Could not connect: " + e.Message);
                return;
            }
            Console.WriteLine("Connected: " + bt.IsConnected());

            string line;
            // ReadLine gives null at end of input, which ends the relay and reaches the
            // disconnect.
            while ((line = Console.ReadLine()) != null)
            {
                bt.Write(line);
                bt.Write('\n');
                bt.Flush();
                for (int i = 0; i < 10; i++)
                {
                    string data;
                    if (bt.Read(out data) > 0)
                        Console.Write(data);
                    Thread.Sleep(50);
                }
            }
            bt.Disconnect();
        }
    }
}
