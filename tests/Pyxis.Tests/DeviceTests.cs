/*
 * Tests the device manager and the rotator drivers directly, without the hub, against a simulated
 * device or a bare TCP listener. The drivers are checked over Ethernet, serial and LE connections
 * for discovery, connecting, moving, syncing, settings and restoring settings after a restart.
 * Other tests cover shared clients, errors and timeouts when no device answers, replies split
 * across reads, and connecting while another thread scans. Most tests configure instance 0 through
 * UpdateRotatorTypeAndConnection before taking its rotator from GetRotator.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;
using Jalrobex.Pyxis;
using Pyxis.DeviceManager;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// Waits through both moving and homing for at most 15 seconds and then returns without
    /// failing. The asserts that follow catch a device that never stopped.
    /// </summary>
    public static void WaitWhileMoving(IPyxis rotator)
    {
        var clock = Stopwatch.StartNew();
        while ((rotator.IsMoving || rotator.IsHoming) && clock.ElapsedMilliseconds < 15000)
            Thread.Sleep(50);
    }

    private static void ConnectMoveAndSync(IPyxis rotator)
    {
        rotator.Connected = true;
        WaitWhileMoving(rotator);
        // Syncing to the mechanical position makes the offset zero, so the move to 100 below can
        // be checked against MechanicalPosition itself.
        rotator.Sync(rotator.MechanicalPosition);
        Assert.Equal(rotator.MechanicalPosition, rotator.Position, 1);
        rotator.MoveAbsolute(100);
        Assert.True(rotator.IsMoving);
        WaitWhileMoving(rotator);
        Assert.Equal(100, rotator.MechanicalPosition, 1);
        // Syncing at mechanical 100 to a position of 30 stores an offset of −70, which the restart
        // test expects to read back.
        rotator.Sync(30);
        Assert.Equal(30, rotator.Position, 1);
    }

    [Fact]
    public void G3OverEthernetIsFoundConnectedMovedSyncedAndSet()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            Assert.Contains(IPAddress.Loopback, G3Discovery.FoundPyxisG3s);
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
            var rotator = (Jalrobex.Pyxis.G3.Rotator)PyxisManager.GetRotator(0);
            ConnectMoveAndSync(rotator);
            rotator.LEDBrightness = 80;
            Assert.Equal(80, rotator.LEDBrightness);
            rotator.Connected = false;
            // Reading the position of a disconnected device must throw rather than return a stale
            // value.
            Assert.Throws<NotConnectedException>(() => rotator.Position);

            // A new start of the program restores the connection and the sync offset from the settings file.
            var restarted = new AssemblyLoadContext("restart", true).LoadFromAssemblyPath(typeof(PyxisManager).Assembly.Location);
            var restored = (IPyxis)restarted.GetType(typeof(PyxisManager).FullName).GetMethod("GetRotator").Invoke(null, new object[] { 0 });
            Assert.Equal(ConnectionTypes.Ethernet, restored.ConnectionMode);
            Assert.Equal("127.0.0.1", restored.ConnectionString);
            restored.Connected = true;
            // The restored offset of −70 on the simulator's mechanical 100 gives the 30 that was
            // synced earlier.
            Assert.Equal(30, restored.Position, 1);
            restored.Connected = false;
        }
    }

    [Fact]
    public void TheDeviceStaysConnectedUntilTheLastClientLeaves()
    {
        using (new Simulator("--model G3 --tcp"))
        {
            // Instance 1 is used here, so its clients and connection are separate from the
            // instance 0 the other tests configure.
            PyxisManager.UpdateRotatorTypeAndConnection(1, ConnectionTypes.Ethernet, "127.0.0.1");
            var manager = PyxisManager.GetConnectionManager(1);
            Guid first = manager.GetNewClientId(), second = manager.GetNewClientId();
            manager.ConnectClient(first);
            manager.ConnectClient(second);
            manager.DisconnectClient(first);
            // The first client leaving must not drop the device while the second client is still
            // connected.
            Assert.False(manager.IsClientConnected(first));
            Assert.True(manager.IsClientConnected(second));
            manager.DisconnectClient(second);
            Assert.False(manager.Pyxis.Connected);
        }
    }

    [Fact]
    public void AnAddressWithoutADeviceGivesAnErrorNotAHang()
    {
        PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
        // Nothing is listening yet, so connecting fails at once with a SocketException.
        Assert.Throws<SocketException>(() => PyxisManager.GetRotator(0).Connected = true);
        // A listener that accepts connections but never answers stands in for a wrong device on
        // the address. The connect must then time out in under 5 seconds and leave the rotator
        // disconnected.
        var silent = new TcpListener(IPAddress.Loopback, Protocol.TcpPort);
        silent.Start();
        try
        {
            var clock = Stopwatch.StartNew();
            Assert.Throws<TimeoutException>(() => PyxisManager.GetRotator(0).Connected = true);
            Assert.True(clock.ElapsedMilliseconds < 5000);
            Assert.False(PyxisManager.GetRotator(0).Connected);
        }
        finally
        {
            silent.Stop();
        }
    }

    [Fact]
    public void AnAnswerSplitAcrossReadsIsJoinedAndAHangUpDisconnects()
    {
        var device = new TcpListener(IPAddress.Loopback, Protocol.TcpPort);
        device.Start();
        try
        {
            // A thread of its own: the pool's threads deliver what the channel receives.
            var answer = new Thread(() =>
            {
                using (var client = device.AcceptTcpClient())
                {
                    // NoDelay makes the "Mod" fragment go out at once instead of being merged with
                    // the rest, so the reply really arrives in two reads.
                    client.NoDelay = true;
                    var stream = client.GetStream();
                    // Reads the one request line the driver sends on connect before replying.
                    new StreamReader(stream).ReadLine();
                    stream.Write(Encoding.ASCII.GetBytes("Mod"));
                    Thread.Sleep(200);
                    stream.Write(Encoding.ASCII.GetBytes("el: PyxisG3\nOK\n"));
                    // Leaving the using block closes the socket after this pause. The driver must
                    // then notice the hang-up and mark itself disconnected within the 5 seconds
                    // polled below.
                    Thread.Sleep(200);
                }
            });
            answer.Start();
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
            var rotator = PyxisManager.GetRotator(0);
            rotator.Connected = true;
            answer.Join();
            var clock = Stopwatch.StartNew();
            while (rotator.Connected && clock.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
            Assert.False(rotator.Connected);
        }
        finally
        {
            device.Stop();
        }
    }

    [Theory]
    [InlineData("G1", typeof(Jalrobex.Pyxis.G1.Rotator))]
    [InlineData("G3", typeof(Jalrobex.Pyxis.G3.Rotator))]
    public void SerialGivesTheModelThatAnswersOnThePort(string model, Type driver)
    {
        using (new Simulator("--model " + model + " --serial " + Simulator.Port))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Serial, Simulator.Port);
            // The driver type is chosen by the model that answers on the port, not by the
            // connection type alone.
            Assert.IsType(driver, PyxisManager.GetRotator(0));
            ConnectMoveAndSync(PyxisManager.GetRotator(0));
            PyxisManager.GetRotator(0).Connected = false;
        }
    }

    [Fact]
    public void G1OverSerialKeepsItsStepTime()
    {
        using (new Simulator("--model G1 --serial " + Simulator.Port))
        {
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Serial, Simulator.Port);
            var rotator = (Jalrobex.Pyxis.G1.Rotator)PyxisManager.GetRotator(0);
            rotator.Connected = true;
            Assert.Equal(Jalrobex.Pyxis.G1.DeviceTypes.PYXISG1_2INCH, rotator.DeviceType);
            // The G1 reports a step time of 6 by default. The set value of 9 must be read back
            // from the device.
            Assert.Equal(6, rotator.StepTime);
            rotator.StepTime = 9;
            Assert.Equal(9, rotator.StepTime);
            rotator.Connected = false;
        }
    }

    [Fact]
    public void SerialConnectsWhileTheLEListIsReadOnAnotherThread()
    {
        using (new Simulator("--model G1 --serial " + Simulator.Port))
        {
            // The flag is read and written through Volatile, so the scanning thread sees the stop
            // signal without a lock.
            bool reading = true;
            // This thread keeps reading the LE serial-number list, probing the serial ports while
            // the loop below connects to the G1 on one of them.
            var scan = new Thread(() => { while (Volatile.Read(ref reading)) _ = Jalrobex.Pyxis.LE.Rotators.SerialNumbers; });
            scan.Start();
            try
            {
                // Three rounds of connect and disconnect give the scan time to overlap with a
                // connect.
                for (int i = 0; i < 3; i++)
                {
                    PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Serial, Simulator.Port);
                    PyxisManager.GetRotator(0).Connected = true;
                    Assert.Equal(PyxisModels.PyxisG1, PyxisManager.GetRotator(0).Model);
                    PyxisManager.GetRotator(0).Connected = false;
                }
            }
            finally
            {
                Volatile.Write(ref reading, false);
                scan.Join();
            }
        }
    }

    [Fact]
    public void LEIsFoundBySerialNumberOnTheSerialPorts()
    {
        using (new Simulator("--model LE --serial " + Simulator.Port + " --serial-number 4242"))
        {
            Assert.Contains("4242", Jalrobex.Pyxis.LE.Rotators.SerialNumbers);
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.PyxisLE, "4242");
            var rotator = (Jalrobex.Pyxis.LE.Rotator)PyxisManager.GetRotator(0);
            ConnectMoveAndSync(rotator);
            Assert.Equal("4242", rotator.SerialNumber);
            // ZeroOffset counts in LE steps of 360 / 5760 degrees. Setting it to 160 adds 160 ×
            // 0.0625 = 10 degrees, so mechanical 100 reads 110.
            Assert.Equal(0, rotator.ZeroOffset);
            rotator.ZeroOffset = 160;
            Assert.Equal(100 + 160 * 360f / 5760, rotator.MechanicalPosition, 1);
            rotator.Connected = false;

            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.PyxisLE, "9999");
            // A serial number that no device answers to is refused when connecting.
            Assert.Throws<InvalidConnectionStringException>(() => PyxisManager.GetRotator(0).Connected = true);
        }
        // After the simulator has been disposed, configuring a serial connection on its port is
        // refused as soon as the connection is set.
        Assert.Throws<InvalidConnectionStringException>(() => PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Serial, Simulator.Port));
    }
}
