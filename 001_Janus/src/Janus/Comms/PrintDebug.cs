using Crestron.SimplSharp;


namespace Janus.Comms
{
    /// <summary>
    /// A handler/delegate for debug messages.
    /// </summary>
    internal delegate void PrintDebug(string str);
}
