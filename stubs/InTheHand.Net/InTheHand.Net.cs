// Stand-in for InTheHand.Net (32feet.NET), with the members GarriVio calls. The devices in range are read from
// BT_DEVICES (name|address|port;...), each a listener on that TCP port of this machine; without it, no radio.
using System;
using System.Linq;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly long value;

        internal BluetoothAddress(string text)
        {
            value = Convert.ToInt64(text.Replace(":", ""), 16);
        }

        public override string ToString()
        {
            return value.ToString("X12");
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    // Nothing here can check a PIN.
    public class BluetoothWin32Authentication
    {
        /// <summary>
        /// Both arguments are ignored here, whereas 32feet answers that device's PIN requests with
        /// pin.
        /// </summary>
        public BluetoothWin32Authentication(BluetoothAddress address, string pin)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal int Port;
        public string DeviceName { get; internal set; }
        public BluetoothAddress DeviceAddress { get; internal set; }
    }

    public class BluetoothClient
    {
        private readonly BluetoothDeviceInfo[] devices;
        private TcpClient connection;

        public BluetoothClient()
        {
            string setting = Environment.GetEnvironmentVariable("BT_DEVICES");
            if (setting == null)
            {
                throw new PlatformNotSupportedException("No Bluetooth radio");
            }
            devices = setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(device => device.Split('|'))
                .Select(parts => new BluetoothDeviceInfo { DeviceName = parts[0], DeviceAddress = new BluetoothAddress(parts[1]), Port = int.Parse(parts[2]) })
                .ToArray();
        }

        public bool Connected
        {
            get { return connection.Connected; }
        }

        /// <summary>
        /// Gives the BT_DEVICES list from construction rather than running an inquiry.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return devices;
        }

        /// <summary>
        /// service is ignored here; 32feet uses it to find the device's RFCOMM channel.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            connection = new TcpClient("localhost", devices.First(d => d.DeviceAddress.ToString() == address.ToString()).Port);
        }

        public NetworkStream GetStream()
        {
            return connection.GetStream();
        }

        public void Close()
        {
            connection?.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
