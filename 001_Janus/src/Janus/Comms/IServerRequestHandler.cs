/*
 * Contract for any class that accepts a server response as a single string.
 */
using Crestron.SimplSharp;

namespace Janus.Comms
{
    internal interface IServerRequestHandler
    {
        void HandleResponse(string response);
    }
}
