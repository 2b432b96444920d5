using System.Linq;
using Crestron.SimplSharp;

namespace Janus.Comms
{
    /// <summary>
    /// Receives a string from an IP device.
    /// </summary>
    internal delegate void StringParamDelegate(SimplSharpString str);

}
