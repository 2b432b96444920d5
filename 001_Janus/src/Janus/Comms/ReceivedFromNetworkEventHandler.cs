using Crestron.SimplSharp;

namespace Janus.Comms
{
    /// <summary>
    /// A handler/delegate for data received from the device.
    /// </summary>
    public delegate void ReceivedFromNetworkEventHandler(byte[] data);
}
