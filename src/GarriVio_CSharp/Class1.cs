/*
 * Wraps a Bluetooth serial-port link to an external device behind methods that report success as 1
 * and failure as 0, with error text passed back through ref strings. getDevice runs discovery and
 * keeps the client and the discovered devices in fields. connectDev then looks up a device in that
 * list by address, pairs with a PIN and opens a stream that writeMsg and readMsg use. Calls must
 * therefore follow the order discovery, connect, then read or write; disconnecDev drops the
 * client, so discovery must run again before reconnecting.
 */
using System;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using System.Net.Sockets;

namespace GarriVio
{
    public class ComBT
    {
        private BluetoothClient cli;
        private BluetoothDeviceInfo[] peers;
        private Guid serviceClass;
        private BluetoothAddress addr;
        private NetworkStream aStream;
        private BluetoothWin32Authentication authenticator;

        public ComBT()
        {

        }
        /// <summary>
        /// Returns 0 when constructing a BluetoothClient throws, which this uses as the test for a
        /// usable Bluetooth stack.
        /// </summary>
        public Int64 ExistDevice()
        {
            try
            {
                new BluetoothClient();
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        public Int64 getDevice(ref String retNameDetected, ref String nameTofind, ref String errFunc)
        {
            cli = new BluetoothClient();
            retNameDetected = "";
            errFunc = "";
            try
            {
                // Replaces any earlier discovery result, so the indices written below refer to
                // this list only.
                peers = cli.DiscoverDevices();

                if (peers.Length == 0)
                {
                    return 1;
                }

                for (int i = 0; i < peers.Length; i++)
                {
                    if (peers[i].DeviceName.IndexOf(nameTofind) > -1)
                    {
                        retNameDetected += i + "/*/" + peers[i].DeviceName + "/*/" + peers[i].DeviceAddress.ToString() + "/*/";
                    }
                }

                return 1;
            }
            catch (Exception e)
            {
                retNameDetected = "";
                // Reports only the exception's hash code and source, not its message.
                errFunc = "GetHashCode:" + Convert.ToString(e.GetHashCode()) + " Source:" + e.Source;
                return 0;
            }
        }
        public Int64 connectDev(String addrDev, String codeAuthen, ref String errFunc)
        {
            errFunc = "";
            try
            {
                int i = 0;
                // The loop ends with i equal to peers.Length when no address matches. If peers is
                // null because discovery never ran, the exception handler returns 0.
                for (i = 0; i < peers.Length; i++)
                {
                    if (addrDev == peers[i].DeviceAddress.ToString())
                    {
                        break;
                    }
                }
                if (i < peers.Length)
                {
                    addr = peers[i].DeviceAddress;
                    // The authenticator is created before Connect so it can answer the pairing
                    // request with codeAuthen, and it is disposed once the connection attempt
                    // returns.
                    authenticator = new BluetoothWin32Authentication(addr, codeAuthen);
                    serviceClass = InTheHand.Net.Bluetooth.BluetoothService.SerialPort;
                    cli.Connect(addr, serviceClass);
                    authenticator.Dispose();
                    aStream = cli.GetStream();
                    // A 50 ms timeout keeps readMsg from blocking; a read that times out throws
                    // and is reported as 0.
                    aStream.ReadTimeout = 50;
                    return cli.Connected ? 1 : 0;

                }
                else
                {
                    errFunc = "Device not found!";
                    return 0;
                }

            }
            catch (Exception e)
            {
                errFunc = "GetHashCode:" + Convert.ToString(e.GetHashCode()) + " Source:" + e.Source;
                return 0;

            }
        }
        public Int64 disconnecDev(ref String errFunc)
        {
            errFunc = "";
            try
            {
                cli.Close();
                cli.Dispose();
                // After this, connectDev fails until getDevice creates a new client.
                cli = null;
                return 1;

            }
            catch (Exception e)
            {
                errFunc = "GetHashCode:" + Convert.ToString(e.GetHashCode()) + " Source:" + e.Source;
                return 0;

            }
        }
        public Int64 writeMsg(ref Byte[] msgWrite, ref String errFunc)
        {
            try
            {

                aStream.Write(msgWrite, 0, msgWrite.Length);
                return 1;

            }
            catch (Exception e)
            {
                errFunc = "GetHashCode:" + Convert.ToString(e.GetHashCode()) + " Source:" + e.Source;
                return 0;

            }
        }
        public Int64 readMsg(ref Byte[] msgRead, ref int nRead, ref String errFunc)
        {
            try
            {

                // nRead holds at most msgRead.Length bytes; the rest of the buffer is left
                // unchanged.
                nRead = aStream.Read(msgRead, 0, msgRead.Length);
                return 1;

            }
            catch (Exception e)
            {
                errFunc = "GetHashCode:" + Convert.ToString(e.GetHashCode()) + " Source:" + e.Source;
                return 0;

            }
        }

    }
}
