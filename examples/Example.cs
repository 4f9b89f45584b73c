/*
 * Finds devices by the given name, connects to the first one with the PIN, sends the UTF-8 message
 * and prints each call's result, error text and reply.
 */
#:project ../src/GarriVio_CSharp/GarriVio_CSharp.csproj
// A calling program; arguments: NAME PIN MESSAGE
using System.Text;
using GarriVio;

ComBT bt = new ComBT();
string name = args[0], found = "", err = "";
if (bt.ExistDevice() == 0)
{
    Console.WriteLine("No Bluetooth radio.");
    return;
}
Console.WriteLine("getDevice: " + bt.getDevice(ref found, ref name, ref err) + " " + found + err);
string[] match = found.Split("/*/");
if (match.Length < 3)
{
    Console.WriteLine("No device named " + name + ".");
    return;
}
Console.WriteLine("connectDev: " + bt.connectDev(match[2], args[1], ref err) + " " + err);
byte[] message = Encoding.UTF8.GetBytes(args[2]), buffer = new byte[256];
int nRead = 0;
Console.WriteLine("writeMsg: " + bt.writeMsg(ref message, ref err) + " " + err);
// Gives the device time to answer before reading.
Thread.Sleep(200);
Console.WriteLine("readMsg: " + bt.readMsg(ref buffer, ref nRead, ref err) + " " + Encoding.UTF8.GetString(buffer, 0, nRead) + err);
Console.WriteLine("disconnecDev: " + bt.disconnecDev(ref err) + " " + err);
