/*
 * Tests ComBT against fake devices set in BT_DEVICES, each a TCP listener that the stub reaches on
 * localhost. Connect registers an echo listener as the only device and connects to it. The facts
 * check radio detection, name matching, an unknown address, an echoed read and a repeated
 * disconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarriVio;
using Xunit;

// BT_DEVICES is process-wide: the tests stay in this one class, which runs them one at a time.
public class ComBTTests
{
    // Connects to the one device in range, a loopback listener that echoes what it gets.
    private static ComBT Connect()
    {
        // Port 0 lets the system choose a free port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            NetworkStream device = listener.AcceptTcpClient().GetStream();
            // Sends every byte it reads back to the client until the client closes.
            device.CopyTo(device);
        }) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("BT_DEVICES", "Echo|00:11:22:33:44:55|" + ((IPEndPoint)listener.LocalEndpoint).Port);
        ComBT bt = new ComBT();
        string found = "", name = "Echo", err = "";
        bt.getDevice(ref found, ref name, ref err);
        Assert.Equal(1, bt.connectDev("001122334455", "1234", ref err));
        return bt;
    }

    [Fact]
    public void ExistDeviceNeedsARadio()
    {
        // Without the variable the stub throws, so there is no radio; an empty variable gives a
        // radio with no devices.
        Environment.SetEnvironmentVariable("BT_DEVICES", null);
        Assert.Equal(0, new ComBT().ExistDevice());
        Environment.SetEnvironmentVariable("BT_DEVICES", "");
        Assert.Equal(1, new ComBT().ExistDevice());
    }

    [Fact]
    public void GetDeviceListsTheDevicesWhoseNameHoldsTheText()
    {
        // Scale B's address ab parses as 0xAB and prints as 0000000000AB. The leading numbers are
        // each match's position in the full list, so Printer's 1 is skipped.
        Environment.SetEnvironmentVariable("BT_DEVICES", "Scale A|00:11:22:33:44:55|1;Printer|0000000000AB|2;Scale B|ab|3");
        string found = "", name = "Scale", err = "";
        Assert.Equal(1, new ComBT().getDevice(ref found, ref name, ref err));
        Assert.Equal("0/*/Scale A/*/001122334455/*/2/*/Scale B/*/0000000000AB/*/", found);
    }

    [Fact]
    public void ConnectDevRefusesAnAddressNotDiscovered()
    {
        string err = "";
        Assert.Equal(0, Connect().connectDev("FFFFFFFFFFFF", "1234", ref err));
        Assert.Equal("Device not found!", err);
    }

    [Fact]
    public void ReadMsgGetsWhatTheDeviceSent()
    {
        ComBT bt = Connect();
        byte[] sent = Encoding.ASCII.GetBytes("hello"), buffer = new byte[16];
        int nRead = 0;
        string err = "";
        // Nothing has been echoed yet, so this read is expected to fail with error text.
        Assert.Equal(0, bt.readMsg(ref buffer, ref nRead, ref err));
        Assert.NotEqual("", err);
        Assert.Equal(1, bt.writeMsg(ref sent, ref err));
        Thread.Sleep(200);
        Assert.Equal(1, bt.readMsg(ref buffer, ref nRead, ref err));
        Assert.Equal("hello", Encoding.ASCII.GetString(buffer, 0, nRead));
    }

    [Fact]
    public void DisconnecDevClosesOnce()
    {
        ComBT bt = Connect();
        string err = "";
        Assert.Equal(1, bt.disconnecDev(ref err));
        Assert.Equal(0, bt.disconnecDev(ref err));
    }
}
