using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>
/// Runs the simulated rotator from stubs/ as its own process for a test. Discovery in tests goes to this machine.
/// </summary>
public sealed class Simulator : IDisposable
{
    /// <summary>
    /// The serial port the simulator links its pseudo-terminal at; tests/run makes it visible to .NET's SerialPort.
    /// </summary>
    public const string Port = "/dev/ttyUSB9";

    private readonly Process process;

    static Simulator()
    {
        Environment.SetEnvironmentVariable("PYXIS_DISCOVERY_ADDRESS", "127.0.0.1");
    }

    public Simulator(string arguments)
    {
        process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Program + "\" " + arguments) { RedirectStandardOutput = true, UseShellExecute = false });
        string line = process.StandardOutput.ReadLine();
        if (line == null || !line.Contains("ready"))
            throw new InvalidOperationException("The simulator did not start: " + line);
    }

    private static string Program
    {
        get
        {
            string folder = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
                folder = Path.GetDirectoryName(folder);
            return Directory.GetFiles(Path.Combine(folder, "stubs", "RotatorSimulator", "bin"), "RotatorSimulator.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();
        }
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
