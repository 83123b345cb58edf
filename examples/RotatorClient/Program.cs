// An ASCOM client's part, done as COM would do it: creates the hub's driver object, connects, moves, reads and
// lets go. It drives instance 0, the one the hub window sets up; its connection comes from that instance's
// settings file. Usage: RotatorClient.exe <position in degrees> [relative move in degrees, default 10]
using System;
using System.Globalization;
using System.Threading;
using ASCOM.CalsaTec.Instance;

public static class Program
{
    public static void Main(string[] args)
    {
        float position = float.Parse(args[0], CultureInfo.InvariantCulture);
        float delta = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 10;
        var rotator = new Rotator(0);
        rotator.Connected = true;
        Console.WriteLine("Connected to " + rotator.Name + ", a " + rotator.Action("GetModel", ""));
        rotator.MoveAbsolute(position);
        while (rotator.IsMoving)
            Thread.Sleep(100);
        Console.WriteLine("Position: " + rotator.Position.ToString("0.00", CultureInfo.InvariantCulture));
        rotator.Move(delta);
        Thread.Sleep(100);
        rotator.Halt();
        Console.WriteLine("Halted at: " + rotator.Position.ToString("0.00", CultureInfo.InvariantCulture));
        rotator.Connected = false;
        rotator.Dispose();
    }
}
