/*
 * Declares the operations a Bluetooth serial link exposes: picking a device, pairing, connection
 * state, and text reading and writing.
 */
namespace BTConnect2
{
    public interface IBTConnect
    {
        bool Discover();
        string[] GetDevicesName();
        bool Pair();
        void Connect();
        void Disconnect();
        bool IsConnected();
        bool IsDiscovered();
        void Flush();
        int Read(out string data);
        void Write(char data);
        void Write(string data);
        int Add(int x, int y);
    }
}
