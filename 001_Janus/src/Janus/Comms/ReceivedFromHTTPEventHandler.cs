using Crestron.SimplSharp;

namespace Janus.Comms
{
    /// <summary>
    /// Passed when a response comes back to be handled by a device class
    /// </summary>
    public delegate void ReceivedFromHTTPEventHandler(HTTPResp response);
}
