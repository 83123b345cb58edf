// Stand-in for the rotator hardware: runs one simulated Pyxis rotator (SimulatedRotator) and serves it.
//   --model G1|G3|LE        the model (default G3)
//   --tcp                   listen on 127.0.0.1 on the G3 port, and answer G3 discovery sent to 127.0.0.1
//   --serial PATH           make a pseudo-terminal and link it at PATH (e.g. /dev/ttyUSB9) as a serial port
//   --serial-number NUMBER  the LE's serial number (default 10001)
//   --rate DEGREES          slew rate in degrees per second (default 60)
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Jalrobex.Pyxis;

namespace RotatorSimulator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name, string defaultValue)
            {
                int at = Array.IndexOf(args, name);
                return at >= 0 && at + 1 < args.Length ? args[at + 1] : defaultValue;
            }

            var rotator = new SimulatedRotator(Option("--model", "G3"), Option("--serial-number", "10001"),
                double.Parse(Option("--rate", "60"), CultureInfo.InvariantCulture));
            string served = "";
            if (Array.IndexOf(args, "--tcp") >= 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, Protocol.TcpPort);
                listener.Start();
                var discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, Protocol.DiscoveryPort));
                Start(() => AnswerDiscovery(discovery, rotator));
                Start(() =>
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        Start(() => Serve(client.GetStream(), rotator));
                    }
                });
                served += " tcp 127.0.0.1:" + Protocol.TcpPort;
            }
            string link = Option("--serial", null);
            if (link != null)
            {
                var pty = new PseudoTerminal(link);
                Start(() => pty.Serve(rotator));
                AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(link);
                served += " serial " + link;
            }
            Console.WriteLine("Simulated " + rotator.Model + " ready:" + served);
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Start(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        private static void AnswerDiscovery(UdpClient discovery, SimulatedRotator rotator)
        {
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                if (Encoding.ASCII.GetString(discovery.Receive(ref sender)).Trim() != Protocol.DiscoveryRequest)
                    continue;
                var answer = Encoding.ASCII.GetBytes(Protocol.Model + ": " + rotator.Model);
                discovery.Send(answer, answer.Length, sender);
            }
        }

        private static void Serve(Stream stream, SimulatedRotator rotator)
        {
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            {
                try
                {
                    string request;
                    while ((request = reader.ReadLine()) != null)
                    {
                        var reply = Encoding.ASCII.GetBytes(rotator.Answer(request.Trim()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                    // The driver went away.
                }
            }
        }
    }
}
