/*
 * Framing states: single message, block start, block end, inside a block, or none.
 */
using Crestron.SimplSharp;

namespace Janus.MessageHandler
{
    internal enum BlockTagsType
    {
        SINGLE,
        BLOCKSTART,
        BLOCKEND,
        INBLOCK,
        NONE
    }
}
