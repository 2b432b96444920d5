/*
 * Callback signature a timer invokes, passing the AsyncTimer that fired it.
 */
using System.Threading;
using Crestron.SimplSharp;

namespace Janus.Timer
{
    internal delegate void TimerCallback(AsyncTimer firedBy);

}
