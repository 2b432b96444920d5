/*
 * Callback signature that receives the MessageItem which timed out.
 */
using Crestron.SimplSharp;

namespace Janus.MessageHandler
{
    internal delegate void MessageTimedOutDelegate(MessageItem msg);
}
