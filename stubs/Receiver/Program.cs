/*
 * Runs the receiver stand-in (not the real unit): listens on TCP (address and port from the
 * command line, default 127.0.0.1 50000), answers every request frame and prints each request and
 * reply in hex. A frame typed as hex bytes on the console (e.g. "21 01 00 01 F0 0D") is answered
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Receiver
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 50000;
            var unit = new ReceiverStandIn();
            var listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("Receiver stand-in listening on " + address + ":" + port);
            new Thread(() => Accept(listener, unit)) { IsBackground = true }.Start();
            var typed = new List<byte>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    var bytes = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
                    Console.WriteLine("RX " + ReceiverStandIn.Hex(bytes));
                    Console.WriteLine("TX " + ReceiverStandIn.Hex(unit.Feed(typed, bytes)));
                }
                catch (FormatException)
                {
                    Console.WriteLine("Type a frame as hex bytes, e.g. 21 01 00 01 F0 0D");
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Accept(TcpListener listener, ReceiverStandIn unit)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("Client connected from " + client.Client.RemoteEndPoint);
                new Thread(() => Serve(client, unit)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, ReceiverStandIn unit)
        {
            var pending = new List<byte>();
            var buffer = new byte[1024];
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] request = buffer.Take(read).ToArray();
                        byte[] reply = unit.Feed(pending, request);
                        Console.WriteLine("RX " + ReceiverStandIn.Hex(request));
                        if (reply.Length == 0) continue;
                        Console.WriteLine("TX " + ReceiverStandIn.Hex(reply));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (System.IO.IOException) { }
            }
            Console.WriteLine("Client disconnected");
        }
    }
}
