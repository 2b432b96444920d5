/*
 * The request that the HTTP comms interfaces send and that their responses and errors name. No
 * HTTP transport is used by the drivers, so it carries nothing yet.
 */
namespace Janus.Comms
{
    public class HTTPReq
    {
    }
}
