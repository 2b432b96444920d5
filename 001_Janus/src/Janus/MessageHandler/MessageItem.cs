/*
 * One queued request: the frame to send, the tag its reply is delivered with, how it sits in the
 * queue, how long to wait for the reply, how often to resend, and its priority (higher goes first).
 */
namespace Janus.MessageHandler
{
    internal class MessageItem
    {
        public MessageItem(string cmd, string tag, BlockTagsType blockTag, int timeoutMs, int retries, int priority)
        {
            Command = cmd;
            Tag = tag;
            BlockTag = blockTag;
            TimeoutMs = timeoutMs;
            Retries = retries;
            Priority = priority;
        }

        public string Command { get; private set; }

        public string Tag { get; private set; }

        public BlockTagsType BlockTag { get; private set; }

        public int TimeoutMs { get; private set; }

        public int Retries { get; private set; }

        public int Priority { get; private set; }

        /// <summary>
        /// Times the frame has been sent.
        /// </summary>
        public int Attempts { get; set; }
    }
}
