// Stand-in for a serial cable: a Linux pseudo-terminal whose far end is linked where a serial port would be,
// so SerialPort opens it like one. The simulator keeps the near end open, so drivers can close and reopen it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RotatorSimulator
{
    public class PseudoTerminal
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buffer, int count);
        [DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buffer, int count);

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        private readonly int master;

        public PseudoTerminal(string link)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal: error " + Marshal.GetLastWin32Error());
            File.Delete(link);
            File.CreateSymbolicLink(link, Marshal.PtrToStringAnsi(ptsname(master)));
        }

        public void Serve(SimulatedRotator rotator)
        {
            var buffer = new byte[256];
            var line = new StringBuilder();
            while (true)
            {
                int count = read(master, buffer, buffer.Length);
                if (count <= 0)
                {
                    // No driver has the port open.
                    Thread.Sleep(20);
                    continue;
                }
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
                {
                    if (c != '\n' && c != '\r')
                        line.Append(c);
                    else if (line.Length > 0)
                    {
                        var reply = Encoding.ASCII.GetBytes(rotator.Answer(line.ToString()));
                        write(master, reply, reply.Length);
                        line.Clear();
                    }
                }
            }
        }
    }
}
